// Stand-in for MAUI's platform Preferences store (Windows LocalSettings), which the net10.0 build of
// Microsoft.Maui.Essentials does not implement: Preferences.Default throws there. Values are kept in
// LocalApplicationData/<app>/preferencias.json, so they survive a restart as on the desktop.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// Values of any type are stored as JSON here; MAUI's own Preferences accepts only a fixed set of
/// primitive types, string and DateTime, and throws NotSupportedException for the others.
/// </summary>
public sealed class PreferenciasEnArchivo : IPreferences
{
    private readonly string _archivo;
    private readonly object _candado = new();

    private PreferenciasEnArchivo(string archivo) => _archivo = archivo;

    /// <summary>Pone esta implementacion como Preferences.Default (el setter de MAUI es interno).</summary>
    public static void Instalar()
    {
        var app = Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
        var archivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app, "preferencias.json");
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object?[] { new PreferenciasEnArchivo(archivo) });
    }

    public bool ContainsKey(string key, string? sharedName = null) => Leer().ContainsKey(Clave(key, sharedName));

    public void Remove(string key, string? sharedName = null) => Cambiar(d => d.Remove(Clave(key, sharedName)));

    public void Clear(string? sharedName = null) =>
        Cambiar(d => { foreach (var k in d.Keys.Where(k => k.StartsWith(Clave(string.Empty, sharedName))).ToList()) d.Remove(k); });

    public void Set<T>(string key, T value, string? sharedName = null) =>
        Cambiar(d => d[Clave(key, sharedName)] = JsonSerializer.SerializeToElement(value));

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        Leer().TryGetValue(Clave(key, sharedName), out var valor) ? valor.Deserialize<T>() ?? defaultValue : defaultValue;

    private static string Clave(string key, string? sharedName) => $"{sharedName}|{key}";

    private Dictionary<string, JsonElement> Leer()
    {
        lock (_candado)
        {
            return File.Exists(_archivo)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_archivo)) ?? new()
                : new();
        }
    }

    private void Cambiar(Action<Dictionary<string, JsonElement>> cambio)
    {
        lock (_candado)
        {
            var datos = Leer();
            cambio(datos);
            Directory.CreateDirectory(Path.GetDirectoryName(_archivo)!);
            File.WriteAllText(_archivo, JsonSerializer.Serialize(datos));
        }
    }
}
