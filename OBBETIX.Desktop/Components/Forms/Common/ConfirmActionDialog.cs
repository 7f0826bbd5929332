/*
 * Shows a MudBlazor dialog with a message and two buttons, and reports the user's choice through
 * the cascaded dialog instance. Confirm closes the dialog with an Ok result holding true, and
 * Cancel cancels it. The render tree is built by hand: the outer dialog gets one fragment for the
 * message body and one for the buttons.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Forms.Common
{
    public class ConfirmActionDialog : ComponentBase
    {
        /// <summary>
        /// Null until the dialog host cascades it; Confirm and Cancel both dereference it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter, EditorRequired] public string Message { get; set; } = string.Empty;
        [Parameter] public string ConfirmText { get; set; } = "Eliminar";
        [Parameter] public string CancelText { get; set; } = "Cancelar";

        /// <summary>
        /// Whoever awaits the dialog's result sees a non-canceled result with data true, while
        /// Cancel gives a canceled result.
        /// </summary>
        private void Confirm() => MudDialog.Close(DialogResult.Ok(true));
        private void Cancel() => MudDialog.Cancel();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that rise through both fragments so the renderer
            // can match frames between renders; keep them constant, never computed.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
            builder.AddAttribute(6, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder content)
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.body1);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, Message)));
            content.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder actions)
        {
            actions.OpenComponent<MudButton>(7);
            actions.AddComponentParameter(8, "Variant", Variant.Text);
            actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Cancel)));
            actions.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, CancelText)));
            actions.CloseComponent();

            // Whitespace markup keeps the two buttons apart in the output.
            actions.AddMarkupContent(12, "\r\n        ");

            actions.OpenComponent<MudButton>(13);
            actions.AddComponentParameter(14, "Variant", Variant.Filled);
            // The filled error-coloured style marks Confirm as the destructive action.
            actions.AddComponentParameter(15, "Color", Color.Error);
            actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Confirm)));
            actions.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, ConfirmText)));
            actions.CloseComponent();
        }
    }
}
