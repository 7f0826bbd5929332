using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using ZenvaRa.UI.Shared.Themes;

namespace ZenvaRa.UI.Shared.Components;

/// <summary>
/// Wrapper de MudBlazor que aplica el tema actual del ThemeService global de ZenvaRa
/// y registra los proveedores de popovers, diálogos y snackbars antes del contenido.
/// </summary>
public class ZenvaRaThemeProvider : ComponentBase, IDisposable
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Inject]
    private IThemeService ThemeService { get; set; } = default!;

    protected override void OnInitialized()
    {
        ThemeService.OnThemeChanged += HandleThemeChangedAsync;
    }

    /// <summary>
    /// The service may raise this event off the renderer's synchronization context, so the
    /// re-render is marshalled through InvokeAsync.
    /// </summary>
    private async Task HandleThemeChangedAsync()
    {
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // The service's event holds a reference to this handler, so without unsubscribing it would
        // keep re-rendering a disposed component.
        ThemeService.OnThemeChanged -= HandleThemeChangedAsync;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        // The theme is read on every render, so the re-render after OnThemeChanged applies the new
        // theme.
        builder.AddComponentParameter(1, "Theme", ThemeService.CurrentMudTheme);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(2);
        builder.CloseComponent();

        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(4);
        builder.CloseComponent();

        builder.AddContent(5, ChildContent);
    }
}
