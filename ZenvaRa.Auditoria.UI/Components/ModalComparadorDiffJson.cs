/*
 * Dialog that shows a one-line audit log heading, the previous and new JSON values in two columns,
 * the justification when there is one, and a close button. The render tree is built by hand with
 * fixed sequence numbers at each call site. Each JSON value is reindented when it parses and shown
 * as given when it does not.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Auditoria.Shared.DTOs;

namespace ZenvaRa.Auditoria.UI.Components;

/// <summary>
/// Muestra lado a lado los valores anteriores y nuevos (JSON) de un registro de bitácora.
/// </summary>
public class ModalComparadorDiffJson : ComponentBase
{
    /// <summary>
    /// Provided by the dialog service when the component is shown as a dialog; the close button
    /// calls Close on it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Must be set, since BuildRenderTree reads its fields without a null check.
    /// </summary>
    [Parameter] public AuditLogDto Log { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants; the renderer matches elements across renders by
        // them, so each source position keeps its own number.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "Typo", Typo.body2);
            content.AddAttribute(4, "Class", "mb-2");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(texto =>
            {
                texto.AddContent(6, $"#{Log.IdLog} · {Log.ModuloOrigen} · {Log.TipoAccion} · {Log.EntidadAfectada} / {Log.ClavePrimariaEntidad}");
            }));
            content.CloseComponent();

            content.OpenComponent<MudGrid>(7);
            content.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
            {
                RenderColumna(grid, "Valores Anteriores", Log.ValoresAnterioresJson);
                RenderColumna(grid, "Valores Nuevos", Log.ValoresNuevosJson);
            }));
            content.CloseComponent();

            // The justification line is rendered only when the log has non-blank text for it.
            if (!string.IsNullOrWhiteSpace(Log.MotivoJustificacion))
            {
                content.OpenComponent<MudText>(9);
                content.AddAttribute(10, "Typo", Typo.body2);
                content.AddAttribute(11, "Class", "mt-2");
                content.AddAttribute(12, "ChildContent", (RenderFragment)(texto => texto.AddContent(13, "Motivo: " + Log.MotivoJustificacion)));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(14, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(15);
            // Closes the dialog without a result value.
            actions.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(17, "ChildContent", (RenderFragment)(button => button.AddContent(18, "Cerrar")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static void RenderColumna(RenderTreeBuilder builder, string titulo, string? json)
    {
        builder.OpenComponent<MudItem>(20);
        // xs 12 gives each column the full width on small screens, so they stack; md 6 places them
        // side by side from the md breakpoint.
        builder.AddAttribute(21, "xs", 12);
        builder.AddAttribute(22, "md", 6);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudText>(24);
            item.AddAttribute(25, "Typo", Typo.subtitle2);
            item.AddAttribute(26, "ChildContent", (RenderFragment)(texto => texto.AddContent(27, titulo)));
            item.CloseComponent();

            // The pre element keeps the indentation; pre-wrap wraps long lines, and max-height
            // 60vh with overflow lets long documents scroll inside the dialog.
            item.OpenElement(28, "pre");
            item.AddAttribute(29, "style", "font-family: monospace; font-size: 0.75rem; white-space: pre-wrap; max-height: 60vh; overflow: auto;");
            item.AddContent(30, FormatearJson(json));
            item.CloseElement();
        }));
        builder.CloseComponent();
    }

    private static string FormatearJson(string? json)
    {
        // Null or blank JSON shows a placeholder text instead of an empty box.
        if (string.IsNullOrWhiteSpace(json)) return "(sin datos)";
        try
        {
            // Parsing and serializing the root with WriteIndented reformats the text, so {"a":1}
            // becomes a multi-line indented object; text that is not valid JSON throws
            // JsonException and is shown unchanged.
            using var documento = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(documento.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        catch (JsonException)
        {
            return json;
        }
    }
}
