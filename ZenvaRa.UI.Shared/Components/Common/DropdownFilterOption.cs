using Microsoft.AspNetCore.Components;

namespace ZenvaRa.UI.Shared.Components.Common;

/// <summary>
/// Opción para un AppDropdownFilter.
/// </summary>
/// <typeparam name="T">Tipo de valor de la opción</typeparam>
public class DropdownFilterOption<T>
{
    /// <summary>Texto visible de la opción.</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Valor de la opción.</summary>
    public T Value { get; set; }

    /// <summary>Icono opcional (clase Material Icons).</summary>
    public string? Icon { get; set; }

    /// <summary>
    /// A parameterless constructor for object initializers and deserialization; here Value keeps
    /// the default of T.
    /// </summary>
    public DropdownFilterOption() { }

    /// <summary>
    /// Takes the value before the text, which is the reverse of the order in which the properties
    /// are declared.
    /// </summary>
    public DropdownFilterOption(T value, string text, string? icon = null)
    {
        Value = value;
        Text = text;
        Icon = icon;
    }
}
