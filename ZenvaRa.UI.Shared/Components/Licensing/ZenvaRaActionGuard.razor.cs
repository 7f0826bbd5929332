using Microsoft.AspNetCore.Components;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing
{
    public partial class ZenvaRaActionGuard : ComponentBase, IDisposable
    {
        [Inject]
        private ILicenciaStateService LicenciaState { get; set; } = default!;

        /// <summary>
        /// Rendered in every branch: as is, dimmed under the notice, or inside a disabled fieldset.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;

        /// <summary>
        /// Nombre del sistema a mostrar en el aviso.
        /// </summary>
        [Parameter]
        public string SistemaNombre { get; set; } = "Sistema Ejemplo";

        /// <summary>
        /// URL del ZenvaRa Web. Por defecto la URL de producción.
        /// </summary>
        [Parameter]
        public string ZenvaRaWebUrl { get; set; } = "https://portal.example";

        /// <summary>
        /// Si es <c>true</c> (y el usuario está en solo lectura), en vez de deshabilitar
        /// el ChildContent como si se tratara de un botón, renderiza el contenido
        /// normalmente con un overlay ZenvaRaReadOnlyNotice encima. Úsalo cuando
        /// envuelves toda la ventana/editor donde pueden editarse múltiples campos.
        /// </summary>
        [Parameter]
        public bool FullFormNotice { get; set; } = false;

        protected override void OnInitialized()
        {
            LicenciaState.OnLicenciaStateChanged += HandleStateChanged;
        }

        private void HandleStateChanged()
        {
            // The event may be raised outside the renderer's synchronization context, so the
            // re-render is marshalled through InvokeAsync rather than calling StateHasChanged
            // directly.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Without this, the service keeps a reference to this component and keeps invoking the
            // handler after the component is disposed.
            LicenciaState.OnLicenciaStateChanged -= HandleStateChanged;
        }
    }
}
