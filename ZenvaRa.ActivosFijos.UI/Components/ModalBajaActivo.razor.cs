/*
 * Renders a MudBlazor dialog, built directly in BuildRenderTree instead of Razor markup, that
 * collects the date, reason, reference number and justification for writing off the asset passed
 * in Activo. BuildRenderTree gives MudDialog three render fragments for title, body and buttons.
 * The body wraps a warning and four inputs in a MudForm whose validity is copied into _isValid.
 * Each input writes back into a private field through its change callback, and Submit packs those
 * fields into a DarDeBajaActivoRequest returned through the cascaded dialog instance, so the
 * component must be hosted where that instance is cascaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.UI.Components
{
    public class ModalBajaActivo : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to MudIcon's Icon parameter in the title, which draws it as the
        /// icon's content.
        /// </summary>
        private const string IconoBaja =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>";

        //Esta variables controla la ventana flotanto Se inyecta automáticamente 
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// Must be set by the caller: the warning reads CodigoPlacaSerial, Descripcion,
        /// MonedaCodigo and ValorNetoEnLibros, and Submit reads IdActivo, so a null value throws
        /// during render or submit.
        /// </summary>
        [Parameter] public ActivoFijoDto Activo { get; set; } = null!;

        /// <summary>
        /// Initial form state: today's date, Obsolescencia as the reason, and an empty
        /// justification, which keeps the confirm button disabled until text is entered.
        /// </summary>
        private DateTime? _fechaBaja = DateTime.Today;
        private MotivoBajaActivo _motivo = MotivoBajaActivo.Obsolescencia;
        private string _justificacion = "";
        private string? _actaSiniestro;

        /// <summary>
        /// Filled by the reference capture in RenderContenido once the MudForm instance exists.
        /// </summary>
        private MudForm _form = null!;
        /// <summary>
        /// Mirrors the MudForm's validity through IsValidChanged; it starts false, so the confirm
        /// button stays disabled and Submit does nothing until the form reports valid.
        /// </summary>
        private bool _isValid;

        private void Cancel() => MudDialog.Cancel();

        private void Submit()
        {
            // Repeats the button's Disabled checks and also requires a date, since the date picker
            // can be cleared to null; if any check fails the click is ignored and the dialog stays
            // open.
            if (_isValid && _fechaBaja.HasValue && !string.IsNullOrWhiteSpace(_justificacion))
            {
                var request = new DarDeBajaActivoRequest(
                    Activo.IdActivo,
                    _fechaBaja.Value,
                    _motivo,
                    _justificacion,
                    _actaSiniestro
                );

                // DialogResult.Ok carries the request as the dialog's data to the code awaiting
                // the dialog's result.
                MudDialog.Close(DialogResult.Ok(request));
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// helpers that restart numbering at 0 are wrapped in regions at their call sites so their
        /// numbers don't clash with the caller's.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // The method groups are cast to RenderFragment because AddComponentParameter takes an
            // object and the delegate type must match the parameter MudDialog declares.
            builder.AddComponentParameter(1, "TitleContent", (RenderFragment)RenderTitulo);
            builder.AddComponentParameter(2, "DialogContent", (RenderFragment)RenderContenido);
            builder.AddComponentParameter(3, "DialogActions", (RenderFragment)RenderAcciones);
            builder.CloseComponent();
        }

        private void RenderTitulo(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudIcon>(4);
                titulo.AddComponentParameter(5, "Icon", IconoBaja);
                titulo.AddComponentParameter(6, "Class", "mr-2");
                titulo.CloseComponent();
                titulo.AddContent(7, " Dar de Baja Activo Fijo (Desincorporación sin Venta) ");
            }));
            builder.CloseComponent();
        }

        private void RenderContenido(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            // IsValid and IsValidChanged together form a hand-written two-way binding: the current
            // value goes down, and the callback stores the new one.
            builder.AddComponentParameter(1, "IsValid", _isValid);
            builder.AddComponentParameter(2, "IsValidChanged",
                EventCallback.Factory.Create<bool>(this, valor => _isValid = valor));
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(formulario =>
            {
                // Each region gives its helper a separate sequence number space, so RenderAviso
                // and RenderCampos can both number from 0 inside the same fragment.
                formulario.OpenRegion(4);
                RenderAviso(formulario);
                formulario.CloseRegion();

                formulario.OpenRegion(5);
                RenderCampos(formulario);
                formulario.CloseRegion();
            }));
            // The captured instance is stored in _form each time this frame is attached to a
            // MudForm.
            builder.AddComponentReferenceCapture(6, referencia => _form = (MudForm)referencia);
            builder.CloseComponent();
        }

        private void RenderAviso(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Warning);
            builder.AddComponentParameter(2, "Class", "mb-3");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(aviso =>
            {
                aviso.AddContent(4, "Se cancelará el activo ");
                aviso.OpenElement(5, "b");
                // Asset values are added as text content, so Blazor encodes them rather than
                // treating them as markup.
                aviso.AddContent(6, Activo.CodigoPlacaSerial);
                aviso.CloseElement();
                aviso.AddContent(7, " (");
                aviso.AddContent(8, Activo.Descripcion);
                aviso.AddContent(9, ") y se reconocerá una ");
                aviso.OpenElement(10, "b");
                aviso.AddContent(11, "Pérdida por Baja de ");
                aviso.AddContent(12, Activo.MonedaCodigo);
                aviso.AddContent(13, " ");
                // "N2" formats with two decimals and group separators in the current culture, e.g.
                // 1234.5 shows as "1,234.50" under en-US.
                aviso.AddContent(14, Activo.ValorNetoEnLibros.ToString("N2"));
                aviso.CloseElement();
                aviso.AddContent(15, " en el Estado de Resultados.");
            }));
            builder.CloseComponent();
        }

        private void RenderCampos(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 2);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grilla =>
            {
                grilla.OpenComponent<MudItem>(3);
                grilla.AddComponentParameter(4, "xs", 12);
                grilla.AddComponentParameter(5, "sm", 6);
                grilla.AddComponentParameter(6, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudDatePicker>(7);
                    celda.AddComponentParameter(8, "Label", "Fecha de Baja");
                    // Required makes the MudForm report invalid while no date is chosen, which
                    // flows into _isValid.
                    celda.AddComponentParameter(9, "Required", true);
                    celda.AddComponentParameter(10, "Variant", Variant.Outlined);
                    celda.AddComponentParameter(11, "Date", _fechaBaja);
                    celda.AddComponentParameter(12, "DateChanged",
                        EventCallback.Factory.Create<DateTime?>(this, valor => _fechaBaja = valor));
                    celda.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(13);
                grilla.AddComponentParameter(14, "xs", 12);
                grilla.AddComponentParameter(15, "sm", 6);
                grilla.AddComponentParameter(16, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudSelect<MotivoBajaActivo>>(17);
                    celda.AddComponentParameter(18, "Label", "Motivo de la Baja");
                    celda.AddComponentParameter(19, "Variant", Variant.Outlined);
                    celda.AddComponentParameter(20, "Value", _motivo);
                    celda.AddComponentParameter(21, "ValueChanged",
                        EventCallback.Factory.Create<MotivoBajaActivo>(this, valor => _motivo = valor));
                    // Only these five MotivoBajaActivo values are offered in the list; each option
                    // goes through AgregarOpcion with its own region number from 23 to 27.
                    celda.AddComponentParameter(22, "ChildContent", (RenderFragment)(opciones =>
                    {
                        AgregarOpcion(opciones, 23, MotivoBajaActivo.Obsolescencia, "Obsolescencia Tecnológica");
                        AgregarOpcion(opciones, 24, MotivoBajaActivo.DanioIrreparable, "Daño Irreparable / Destrucción");
                        AgregarOpcion(opciones, 25, MotivoBajaActivo.Siniestro, "Siniestro / Accidente");
                        AgregarOpcion(opciones, 26, MotivoBajaActivo.Hurto, "Hurto / Robo");
                        AgregarOpcion(opciones, 27, MotivoBajaActivo.Otro, "Otro");
                    }));
                    celda.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(28);
                grilla.AddComponentParameter(29, "xs", 12);
                grilla.AddComponentParameter(30, "ChildContent", (RenderFragment)(celda =>
                {
                    // No Required flag here, so the reference number is optional and
                    // _actaSiniestro can reach the request as null.
                    celda.OpenComponent<MudTextField<string>>(31);
                    celda.AddComponentParameter(32, "Label", "N° Acta de Baja / Denuncia / Informe Técnico");
                    celda.AddComponentParameter(33, "Variant", Variant.Outlined);
                    celda.AddComponentParameter(34, "Value", _actaSiniestro);
                    celda.AddComponentParameter(35, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, valor => _actaSiniestro = valor));
                    celda.CloseComponent();
                }));
                grilla.CloseComponent();

                grilla.OpenComponent<MudItem>(36);
                grilla.AddComponentParameter(37, "xs", 12);
                grilla.AddComponentParameter(38, "ChildContent", (RenderFragment)(celda =>
                {
                    celda.OpenComponent<MudTextField<string>>(39);
                    celda.AddComponentParameter(40, "Label", "Justificación Detallada");
                    // Required marks the form invalid while this is empty; Submit and the button
                    // also reject whitespace-only text through IsNullOrWhiteSpace.
                    celda.AddComponentParameter(41, "Required", true);
                    celda.AddComponentParameter(42, "Lines", 3);
                    celda.AddComponentParameter(43, "Variant", Variant.Outlined);
                    celda.AddComponentParameter(44, "Value", _justificacion);
                    celda.AddComponentParameter(45, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, valor => _justificacion = valor));
                    celda.CloseComponent();
                }));
                grilla.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps one MudSelectItem in a region so every option can reuse sequence numbers 0 to 3;
        /// the caller's distinct region numbers keep the options apart when the list is diffed.
        /// </summary>
        private static void AgregarOpcion(RenderTreeBuilder builder, int region, MotivoBajaActivo valor, string texto)
        {
            builder.OpenRegion(region);
            builder.OpenComponent<MudSelectItem<MotivoBajaActivo>>(0);
            builder.AddComponentParameter(1, "Value", valor);
            // The option label is captured by the lambda and rendered as plain text inside the
            // item.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(3, texto)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            // Cancel closes the dialog as canceled, so the caller receives no request.
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(3, "Cancelar")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Color", Color.Error);
            builder.AddComponentParameter(6, "Variant", Variant.Filled);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            // Recomputed on every render: with a valid form but a justification of "   ", the
            // expression is true and the button stays disabled.
            builder.AddComponentParameter(8, "Disabled", !_isValid || string.IsNullOrWhiteSpace(_justificacion));
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(texto => texto.AddContent(10, "Confirmar Baja")));
            builder.CloseComponent();
        }
    }
}
