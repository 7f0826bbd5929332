/*
 * Shows one fiscal book passed in through the Tabla parameter: first a responsive grid of four
 * summary cards with the book's currency-formatted totals, then a MudTable with one row per entry
 * in Tabla.Renglones and a centered message when there are no entries. When Tabla is null, the
 * component renders nothing at all. Tabla is the only input, and there is no local state or event
 * handling. The render tree is built from nested RenderFragment lambdas that MudBlazor components
 * invoke when they render their own content, so the Tabla values are read at that moment rather
 * than when BuildRenderTree starts. Each builder call carries a fixed, file-unique sequence number
 * that the renderer uses to match frames between renders.
 */
#pragma warning disable 1591
namespace ZenvaRa.Impuestos.UI.Components
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Web.Virtualization;
    using global::Microsoft.JSInterop;
    using global::MudBlazor;
    using global::ZenvaRa.Impuestos.UI;
    using global::ZenvaRa.Impuestos.UI.Components;
    using global::ZenvaRa.Impuestos.Shared.Dtos;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// A display-only Blazor component with no lifecycle overrides. Its output depends only on the
    /// Tabla parameter, so a parent re-render that passes a new or changed LibroFiscalDto is what
    /// refreshes the cards and rows.
    /// </summary>
    public class RenderLibro : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole view in one pass: the summary grid first, then the table as its
        /// sibling. Each Open call is paired with a Close on the same builder, and every nested
        /// ChildContent lambda is only a deferred fragment. For example, the Tabla.TotalIva text is
        /// produced when the fourth MudCard renders its content, not when this method reaches that
        /// attribute.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Everything below dereferences Tabla, both directly and inside the deferred
            // fragments. Without this guard, a parent that has not yet supplied a book would cause
            // a NullReferenceException on the first render. With a null value the component
            // contributes no frames, and it shows nothing until a non-null book arrives.
            if (Tabla != null)
            {
                // The grid holds the four summary cards. It is closed before the table opens, so
                // the table appears below it as a sibling and is not a grid item.
                __builder.OpenComponent<global::MudBlazor.MudGrid>(0);
                // Spacing sets the gap between the grid items. It is passed through a typed check
                // so the literal must convert to int.
                __builder.AddAttribute(1, "Spacing", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (4,13)-(4,14) 25 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
2

#line default
#line hidden
#nullable disable
                ));
                // The bottom-margin utility class keeps a gap between the cards and the table that
                // follows.
                __builder.AddAttribute(2, "Class", "mb-4");
                // The grid's ChildContent is a fragment that MudGrid invokes. It emits four
                // MudItem children, one per total, with whitespace markup between them that
                // mirrors the spacing in the markup.
                __builder.AddAttribute(3, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    // The breakpoint values are column spans out of a 12-column row. xs 12 gives
                    // 12/12 = 1 card per row on the smallest screens, sm 6 gives 12/6 = 2 per row,
                    // and md 3 gives 12/3 = 4 per row, so from medium width up all four totals fit
                    // on one line. The other three items use the same spans so the layout stays
                    // even.
                    __builder2.OpenComponent<global::MudBlazor.MudItem>(4);
                    __builder2.AddAttribute(5, "xs", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (5,16)-(5,18) 27 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
12

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(6, "sm", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (5,19)-(5,20) 27 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
 6

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(7, "md", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (5,21)-(5,22) 27 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
3

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // Each card pairs a low elevation with a 4px left border in its own accent
                        // color. The colors differ only in the Style string, so changing a card's
                        // accent means editing just that literal.
                        __builder3.OpenComponent<global::MudBlazor.MudCard>(9);
                        __builder3.AddAttribute(10, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (6,21)-(6,22) 28 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
1

#line default
#line hidden
#nullable disable
                        ));
                        __builder3.AddAttribute(11, "Style", "border-left: 4px solid #1976d2;");
                        __builder3.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            // MudCardContent supplies the card's inner padding. The label and the
                            // value are placed inside it as two stacked MudText blocks.
                            __builder4.OpenComponent<global::MudBlazor.MudCardContent>(13);
                            __builder4.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                // The small caption-style line is the static label. The larger h6
                                // text below it carries the value.
                                __builder5.OpenComponent<global::MudBlazor.MudText>(15);
                                __builder5.AddAttribute(16, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (8,20)-(8,34) 31 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.caption

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    // The label is passed through AddContent, so it is emitted as
                                    // escaped text rather than parsed as markup.
                                    __builder6.AddContent(18, "Total Operaciones");
                                }
                                ));
                                // Closes the caption MudText before the value text is opened. If
                                // it were left open, the value would nest inside the label.
                                __builder5.CloseComponent();
                                // This markup frame is only the newline and indentation between
                                // the two texts. In HTML it collapses to at most one space and
                                // does not change what the card shows.
                                __builder5.AddMarkupContent(19, "\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudText>(20);
                                __builder5.AddAttribute(21, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (9,20)-(9,32) 32 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.h6

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    // The "C2" format gives the current culture's currency pattern
                                    // with exactly two decimals. For example, 1234.5 becomes
                                    // "$1,234.50" under an en-US culture, while other cultures
                                    // change the symbol and separators. The symbol therefore
                                    // follows the culture the app runs under, not the data.
                                    __builder6.AddContent(23, 
#line (9,37)-(9,66) 32 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Tabla.TotalVentasOCompras.ToString("C2")

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                // The value text and then the content, the card and the item are
                                // closed from the innermost outward. The pairing must mirror the
                                // Open calls exactly, or later siblings would end up nested inside
                                // this card.
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(24, "\n        ");
                    // Second card: same spans, elevation and layout as the first, but with a
                    // neutral left border and the exempt total.
                    __builder2.OpenComponent<global::MudBlazor.MudItem>(25);
                    __builder2.AddAttribute(26, "xs", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (12,16)-(12,18) 36 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
12

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(27, "sm", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (12,19)-(12,20) 36 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
 6

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(28, "md", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (12,21)-(12,22) 36 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
3

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(29, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudCard>(30);
                        __builder3.AddAttribute(31, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (13,21)-(13,22) 37 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
1

#line default
#line hidden
#nullable disable
                        ));
                        __builder3.AddAttribute(32, "Style", "border-left: 4px solid #757575;");
                        __builder3.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudCardContent>(34);
                            __builder4.AddAttribute(35, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<global::MudBlazor.MudText>(36);
                                __builder5.AddAttribute(37, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (15,20)-(15,34) 40 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.caption

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(38, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(39, "Monto Exento");
                                }
                                ));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(40, "\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudText>(41);
                                __builder5.AddAttribute(42, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (16,20)-(16,32) 41 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.h6

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(43, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    // Shows TotalExento with the same two-decimal,
                                    // culture-dependent currency format as the other cards.
                                    __builder6.AddContent(44, 
#line (16,37)-(16,67) 41 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Tabla.TotalExento.ToString("C2")

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(45, "\n        ");
                    // Third card, showing the taxable base total with its own accent border.
                    __builder2.OpenComponent<global::MudBlazor.MudItem>(46);
                    __builder2.AddAttribute(47, "xs", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (19,16)-(19,18) 45 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
12

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(48, "sm", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (19,19)-(19,20) 45 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
 6

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(49, "md", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (19,21)-(19,22) 45 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
3

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(50, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudCard>(51);
                        __builder3.AddAttribute(52, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (20,21)-(20,22) 46 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
1

#line default
#line hidden
#nullable disable
                        ));
                        __builder3.AddAttribute(53, "Style", "border-left: 4px solid #ed6c02;");
                        __builder3.AddAttribute(54, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudCardContent>(55);
                            __builder4.AddAttribute(56, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<global::MudBlazor.MudText>(57);
                                __builder5.AddAttribute(58, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (22,20)-(22,34) 49 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.caption

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(59, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(60, "Base Imponible Gravada");
                                }
                                ));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(61, "\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudText>(62);
                                __builder5.AddAttribute(63, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (23,20)-(23,32) 50 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.h6

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(64, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    // Shows TotalBaseImponible, formatted as currency with two
                                    // decimals like the other totals.
                                    __builder6.AddContent(65, 
#line (23,37)-(23,73) 50 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Tabla.TotalBaseImponible.ToString("C2")

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(66, "\n        ");
                    // Fourth and last card, which shows the tax total. After it closes, the grid
                    // content fragment ends.
                    __builder2.OpenComponent<global::MudBlazor.MudItem>(67);
                    __builder2.AddAttribute(68, "xs", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (26,16)-(26,18) 54 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
12

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(69, "sm", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (26,19)-(26,20) 54 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
 6

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(70, "md", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (26,21)-(26,22) 54 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
3

#line default
#line hidden
#nullable disable
                    ));
                    __builder2.AddAttribute(71, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<global::MudBlazor.MudCard>(72);
                        __builder3.AddAttribute(73, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (27,21)-(27,22) 55 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
1

#line default
#line hidden
#nullable disable
                        ));
                        __builder3.AddAttribute(74, "Style", "border-left: 4px solid #2e7d32;");
                        __builder3.AddAttribute(75, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<global::MudBlazor.MudCardContent>(76);
                            __builder4.AddAttribute(77, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<global::MudBlazor.MudText>(78);
                                __builder5.AddAttribute(79, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (29,20)-(29,34) 58 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.caption

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(80, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(81, "Total IVA Fiscal");
                                }
                                ));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(82, "\n                    ");
                                __builder5.OpenComponent<global::MudBlazor.MudText>(83);
                                __builder5.AddAttribute(84, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(
#line (30,20)-(30,32) 59 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Typo.h6

#line default
#line hidden
#nullable disable
                                ));
                                __builder5.AddAttribute(85, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) =>
                                {
                                    // Shows TotalIva in "C2" format. The cards display the Tabla
                                    // totals exactly as supplied and never sum the rows, so if the
                                    // rows and totals disagree, both views show their own numbers.
                                    __builder6.AddContent(86, 
#line (30,37)-(30,60) 59 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Tabla.TotalIva.ToString("C2")

#line default
#line hidden
#nullable disable
                                    );
                                }
                                ));
                                __builder5.CloseComponent();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                // Closes MudGrid so the table that follows is its sibling in the component's
                // output.
                __builder.CloseComponent();
                // The table is typed to RenglonLibroFiscalDto. That type argument fixes the type
                // of context in RowTemplate below, where each cell reads row properties directly.
                __builder.OpenComponent<global::MudBlazor.MudTable<global::ZenvaRa.Impuestos.Shared.Dtos.RenglonLibroFiscalDto>>(87);
                // Tabla.Renglones is handed to the table without copying or filtering. The rows
                // appear in the order this sequence yields them, and no sorting is applied here.
                __builder.AddAttribute(88, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::ZenvaRa.Impuestos.Shared.Dtos.RenglonLibroFiscalDto>>(
#line (36,19)-(36,26) 65 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Tabla.Renglones

#line default
#line hidden
#nullable disable
                ));
                // Dense tightens the row padding so more of the twelve columns fit on screen.
                __builder.AddAttribute(89, "Dense", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
#line (37,19)-(37,23) 65 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
true

#line default
#line hidden
#nullable disable
                ));
                // Hover highlights the row under the pointer, which helps a reader follow one
                // entry across the wide row.
                __builder.AddAttribute(90, "Hover", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
#line (38,20)-(38,24) 65 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
true

#line default
#line hidden
#nullable disable
                ));
                // Striped alternates the row backgrounds for the same reason as Hover.
                __builder.AddAttribute(91, "Striped", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
#line (39,21)-(39,25) 65 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
true

#line default
#line hidden
#nullable disable
                ));
                // Elevation 1 matches the summary cards above so the table and cards look like one
                // panel.
                __builder.AddAttribute(92, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(
#line (40,23)-(40,24) 65 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
1

#line default
#line hidden
#nullable disable
                ));
                // The header has twelve MudTh cells. Their order must match the twelve MudTd cells
                // in RowTemplate position by position: adding, removing or reordering a column in
                // one place without the other shifts every heading after it onto the wrong data.
                __builder.AddAttribute(93, "HeaderContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(94);
                    __builder2.AddAttribute(95, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // This heading is added as raw markup rather than escaped text. The
                        // literal contains no tags, so both forms show the same characters.
                        __builder3.AddMarkupContent(96, "N°");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(97, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(98);
                    __builder2.AddAttribute(99, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(100, "Fecha");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(101, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(102);
                    __builder2.AddAttribute(103, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(104, "RIF");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(105, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(106);
                    __builder2.AddAttribute(107, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // The header reads "Nombre / Razón Social", while the matching cell's
                        // DataLabel is the shorter "Razón Social". The two strings are
                        // independent, so editing one does not change the other.
                        __builder3.AddMarkupContent(108, "Nombre / Razón Social");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(109, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(110);
                    __builder2.AddAttribute(111, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(112, "Factura");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(113, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(114);
                    __builder2.AddAttribute(115, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(116, "Control");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(117, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(118);
                    // Every monetary and rate heading from here on is right-aligned to line up
                    // with its right-aligned cells. Keep each header style in step with its
                    // column's cell style.
                    __builder2.AddAttribute(119, "Style", "text-align: right;");
                    __builder2.AddAttribute(120, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(121, "Total");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(122, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(123);
                    __builder2.AddAttribute(124, "Style", "text-align: right;");
                    __builder2.AddAttribute(125, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(126, "Exento");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(127, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(128);
                    __builder2.AddAttribute(129, "Style", "text-align: right;");
                    __builder2.AddAttribute(130, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(131, "Base Imponible");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(132, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(133);
                    __builder2.AddAttribute(134, "Style", "text-align: right;");
                    __builder2.AddAttribute(135, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(136, "%");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(137, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(138);
                    __builder2.AddAttribute(139, "Style", "text-align: right;");
                    __builder2.AddAttribute(140, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(141, "Impuesto IVA");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(142, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTh>(143);
                    __builder2.AddAttribute(144, "Style", "text-align: right;");
                    __builder2.AddAttribute(145, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(146, "IVA Retenido");
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                // RowTemplate is a RenderFragment that takes a row. MudTable invokes it once per
                // item from Items and passes the current RenglonLibroFiscalDto as context, so
                // every cell reads only that one entry.
                __builder.AddAttribute(147, "RowTemplate", (global::Microsoft.AspNetCore.Components.RenderFragment<global::ZenvaRa.Impuestos.Shared.Dtos.RenglonLibroFiscalDto>)((context) => (__builder2) =>
                {
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(148);
                    // DataLabel gives each cell the caption MudTable uses when it lays rows out as
                    // stacked label/value pairs on narrow screens. The caption is separate from
                    // the MudTh heading text.
                    __builder2.AddAttribute(149, "DataLabel", "N°");
                    __builder2.AddAttribute(150, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // NumeroOperacion is written as it comes, with no formatting applied.
                        __builder3.AddContent(151, 
context.NumeroOperacion

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(152, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(153);
                    __builder2.AddAttribute(154, "DataLabel", "Fecha");
                    __builder2.AddAttribute(155, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // ToShortDateString uses the current culture's short date pattern and
                        // drops the time part, so day/month order depends on the culture.
                        __builder3.AddContent(156, 
context.FechaDocumento.ToShortDateString()

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(157, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(158);
                    __builder2.AddAttribute(159, "DataLabel", "RIF");
                    __builder2.AddAttribute(160, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // RifTercero is shown as given, without validation or reformatting.
                        __builder3.AddContent(161, 
context.RifTercero

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(162, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(163);
                    __builder2.AddAttribute(164, "DataLabel", "Razón Social");
                    __builder2.AddAttribute(165, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // The name is wrapped in a plain b element, not a component, so it uses
                        // OpenElement and CloseElement rather than the component calls.
                        __builder3.OpenElement(166, "b");
                        __builder3.AddContent(167, 
context.NombreTercero

#line default
#line hidden
#nullable disable
                        );
                        __builder3.CloseElement();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(168, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(169);
                    __builder2.AddAttribute(170, "DataLabel", "Factura");
                    __builder2.AddAttribute(171, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // NumeroFactura and NumeroControl in the next cell are shown as given.
                        __builder3.AddContent(172, 
context.NumeroFactura

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(173, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(174);
                    __builder2.AddAttribute(175, "DataLabel", "Control");
                    __builder2.AddAttribute(176, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(177, 
context.NumeroControl

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(178, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(179);
                    __builder2.AddAttribute(180, "DataLabel", "Total");
                    // Right-aligned to sit under its right-aligned header, which keeps the decimal
                    // positions of the "C2" values in line down the column.
                    __builder2.AddAttribute(181, "Style", "text-align: right;");
                    __builder2.AddAttribute(182, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // TotalDocumento is formatted in the same culture-dependent currency style
                        // as the card totals.
                        __builder3.AddContent(183, 
context.TotalDocumento.ToString("C2")

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(184, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(185);
                    __builder2.AddAttribute(186, "DataLabel", "Exento");
                    __builder2.AddAttribute(187, "Style", "text-align: right;");
                    __builder2.AddAttribute(188, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // MontoExento is formatted with two decimals like the other amounts.
                        __builder3.AddContent(189, 
context.MontoExento.ToString("C2")

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(190, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(191);
                    __builder2.AddAttribute(192, "DataLabel", "Base Imponible");
                    __builder2.AddAttribute(193, "Style", "text-align: right;");
                    __builder2.AddAttribute(194, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // BaseImponible is shown with the same currency format.
                        __builder3.AddContent(195, 
context.BaseImponible.ToString("C2")

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(196, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(197);
                    __builder2.AddAttribute(198, "DataLabel", "%");
                    __builder2.AddAttribute(199, "Style", "text-align: right;");
                    __builder2.AddAttribute(200, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // "N0" prints the rate with no decimals and group separators, and it does
                        // not scale the value, unlike the "P" format. The value must already be in
                        // percent units: 16 shows as "16%", 8.75 rounds to "9%", and a fraction
                        // such as 0.16 would show as "0%".
                        __builder3.AddContent(201, 
context.PorcentajeAlicuota.ToString("N0")

#line default
#line hidden
#nullable disable
                        );
                        // The percent sign is a separate text frame after the number, so it is not
                        // affected by how the number is formatted.
                        __builder3.AddContent(202, "%");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(203, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(204);
                    __builder2.AddAttribute(205, "DataLabel", "IVA");
                    __builder2.AddAttribute(206, "Style", "text-align: right;");
                    __builder2.AddAttribute(207, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // The row's tax amount is bold so it stands out as the main figure in the
                        // line.
                        __builder3.OpenElement(208, "b");
                        __builder3.AddContent(209, 
context.MontoIva.ToString("C2")

#line default
#line hidden
#nullable disable
                        );
                        __builder3.CloseElement();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(210, "\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudTd>(211);
                    __builder2.AddAttribute(212, "DataLabel", "Retenido");
                    // The withheld amount uses the same accent color string as the first summary
                    // card's border, so the two are styled independently and must both be edited
                    // to change that accent.
                    __builder2.AddAttribute(213, "Style", "text-align: right; color: #1976d2;");
                    __builder2.AddAttribute(214, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // IvaRetenido is formatted in "C2". No summary card shows a withheld
                        // total, so this figure appears only per row.
                        __builder3.AddContent(215, 
context.IvaRetenido.ToString("C2")

#line default
#line hidden
#nullable disable
                        );
                    }
                    ));
                    __builder2.CloseComponent();
                }
                )
                );
                // MudTable shows NoRecordsContent instead of rows when Items yields no entries. A
                // book with an empty Renglones sequence therefore still shows the four cards and
                // the table header, with this message in the body.
                __builder.AddAttribute(216, "NoRecordsContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<global::MudBlazor.MudText>(217);
                    __builder2.AddAttribute(218, "Align", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Align>(
#line (82,28)-(82,38) 115 "ZenvaRa.Impuestos.UI\Components\RenderLibro.razor"
Align.Center

#line default
#line hidden
#nullable disable
                    ));
                    // The vertical padding class gives the empty-state message some height inside
                    // the table body.
                    __builder2.AddAttribute(219, "Class", "py-4");
                    __builder2.AddAttribute(220, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // The message goes in as markup content. It is plain text with no tags, so
                        // it shows exactly as written.
                        __builder3.AddMarkupContent(221, "No hay operaciones registradas para este período fiscal.");
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                // Closes the MudTable opened after the grid. Nothing else is rendered after it.
                __builder.CloseComponent();
            }
        }
        #pragma warning restore 1998

        /// <summary>
        /// Set by the parent component through Blazor parameter binding, which is why it is public
        /// with a setter. It stays null until the parent assigns it, and while it is null the null
        /// check in BuildRenderTree keeps the component's output empty.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.Parameter]
        public global::ZenvaRa.Impuestos.Shared.Dtos.LibroFiscalDto Tabla { get; set; }
    }
}
#pragma warning restore 1591
