/*
 * Supplies a bare layout that places MudBlazor's theme, popover, dialog and snackbar providers
 * ahead of the page body, which sits in an empty-layout div. It subscribes to
 * ThemeService.OnThemeChanged on initialization and unsubscribes in Dispose. Each theme change
 * saves the theme through JS interop and then re-renders, so the new theme reaches
 * MudThemeProvider.
 */
using OBBETIX.Desktop.Services.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Layout;

public class EmptyLayout : LayoutComponentBase, IDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IThemeService ThemeService { get; set; } = default!;

    protected override void OnInitialized()
    {
        ThemeService.OnThemeChanged += HandleThemeChangedAsync;
    }

    private async Task HandleThemeChangedAsync()
    {
        await ThemeService.SyncToLocalStorageAsync(JSRuntime);
        // InvokeAsync moves the re-render onto the renderer's context, because the event may be
        // raised from outside it.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        ThemeService.OnThemeChanged -= HandleThemeChangedAsync;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", ThemeService.CurrentMudTheme);
        // Keying the provider on the palette key makes Blazor replace the MudThemeProvider
        // instance whenever the key changes, rather than updating the existing one.
        builder.SetKey(ThemeService.CurrentPaletteKey);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");

        builder.OpenComponent<MudPopoverProvider>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        builder.OpenComponent<MudDialogProvider>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");

        builder.OpenComponent<MudSnackbarProvider>(7);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n\r\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "empty-layout");
        builder.AddContent(11, Body);
        builder.CloseElement();
    }
}
