/*
 * Holds in-memory UI state for the settings page, namely the active tab and an unsaved-changes
 * flag. Each setter raises its event only when the value really changes, so repeated calls with
 * the same value notify nobody.
 */
using OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.Models;

namespace OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.State;

/// <summary>
/// Implementación del servicio de estado.
/// </summary>
public class ConfiguracionStateService : IConfiguracionStateService
{
    /// <summary>
    /// Starts on Empresa, the same tab that FromString falls back to.
    /// </summary>
    public ConfiguracionTab ActiveTab { get; private set; } = ConfiguracionTab.Empresa;
    public bool HasUnsavedChanges { get; private set; } = false;

    public event Action? OnTabChanged;
    public event Action<bool>? OnUnsavedChangesChanged;

    public void SetActiveTab(ConfiguracionTab tab)
    {
        if (ActiveTab != tab)
        {
            ActiveTab = tab;
            OnTabChanged?.Invoke();
        }
    }

    public void SetUnsavedChanges(bool hasChanges)
    {
        if (HasUnsavedChanges != hasChanges)
        {
            HasUnsavedChanges = hasChanges;
            // Passes the new flag value so handlers need not read the property again.
            OnUnsavedChangesChanged?.Invoke(hasChanges);
        }
    }
}
