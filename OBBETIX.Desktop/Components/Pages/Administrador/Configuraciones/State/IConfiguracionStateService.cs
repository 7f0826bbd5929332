using OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.Models;

namespace OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.State;

/// <summary>
/// Servicio de estado para la configuración.
/// Maneja el estado de la UI, no las entidades persistentes.
/// </summary>
public interface IConfiguracionStateService
{
    /// <summary>Pestaña actualmente activa.</summary>
    ConfiguracionTab ActiveTab { get; }
    
    /// <summary>Indica si hay cambios sin guardar.</summary>
    bool HasUnsavedChanges { get; }
    
    /// <summary>Notifica cuando cambia la pestaña activa.</summary>
    event Action? OnTabChanged;
    
    /// <summary>Notifica cuando cambia el indicador de cambios sin guardar.</summary>
    event Action<bool>? OnUnsavedChangesChanged;
    
    /// <summary>Cambia la pestaña activa.</summary>
    void SetActiveTab(ConfiguracionTab tab);
    
    /// <summary>Marca que hay cambios sin guardar.</summary>
    void SetUnsavedChanges(bool hasChanges);
}
