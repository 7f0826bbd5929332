/*
 * Renders a MudBlazor image picker with two modes chosen by AllowMultipleSelection: a single-image
 * card bound to ImagePath, or a gallery bound to ImagePaths. Every upload button runs
 * PickImageAsync, which opens the MAUI file picker and sends each chosen file through
 * ProcessAndSaveFileAsync. That method checks the extension, emptiness and size, stores the file
 * via IFileStorageService and returns a relative path. The path is then raised through the change
 * callbacks. Previews are data URIs held in a per-instance cache keyed by relative path;
 * GetPreviewUrl fills it lazily from disk for paths supplied by the parent. The _isProcessing flag
 * disables the buttons while a pick runs and rejects re-entry.
 */
using OBBETIX.Desktop.Services.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Common;

/// <summary>
/// Rendering is done by hand in BuildRenderTree, so each sequence number passed to the builder must
/// stay constant for its call site; Blazor's diffing matches frames between renders by these
/// numbers.
/// </summary>
public class GlobalImagePicker : ComponentBase
{
    /// <summary>
    /// Inline SVG inner markup passed as Icon and StartIcon values below; IconoTienda is also the
    /// avatar icon when PlaceholderIcon is null.
    /// </summary>
    private const string IconoSubir = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z\"/>";
    private const string IconoEliminar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string IconoTienda = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>";
    private const string IconoAgregarFoto = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 7v2.99s-1.99.01-2 0V7h-3s.01-1.99 0-2h3V2h2v3h3v2h-3zm-3 4V8h-3V5H5c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2v-8h-3zM5 19l3-4 2 3 3-4 4 5H5z\"/>";
    private const string IconoCerrar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string IconoGaleria = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 16V4c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2zm-11-4l2.03 2.71L16 11l4 5H8l3-4zM2 6v14c0 1.1.9 2 2 2h14v-2H4V6H2z\"/>";

    /// <summary>
    /// False binds a single path through ImagePath/ImagePathChanged; true binds the list through
    /// ImagePaths/ImagePathsChanged and enables the per-item add and remove callbacks.
    /// </summary>
    [Parameter] public bool AllowMultipleSelection { get; set; } = false;
    [Parameter] public string? ImagePath { get; set; }
    [Parameter] public EventCallback<string> ImagePathChanged { get; set; }
    /// <summary>
    /// PickImageAsync and RemoveMultipleImage change this list in place and then pass the same list
    /// to ImagePathsChanged, so the parent's own list is modified unless it passed null.
    /// </summary>
    [Parameter] public List<string> ImagePaths { get; set; } = new();
    [Parameter] public EventCallback<List<string>> ImagePathsChanged { get; set; }
    /// <summary>
    /// Multi mode only: OnImageAdded fires once per newly stored path, before the single
    /// ImagePathsChanged call for the batch; OnImageRemoved fires before ImagePathsChanged on
    /// removal.
    /// </summary>
    [Parameter] public EventCallback<string> OnImageAdded { get; set; }
    [Parameter] public EventCallback<string> OnImageRemoved { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public string? PlaceholderIcon { get; set; }
    /// <summary>
    /// Passed to GuardarArchivoAsync as the folder that receives each stored file.
    /// </summary>
    [Parameter] public string FolderName { get; set; } = "General";
    /// <summary>
    /// Converted to bytes in ProcessAndSaveFileAsync; the default of 5 gives 5 * 1024 * 1024 =
    /// 5,242,880 bytes.
    /// </summary>
    [Parameter] public long MaxFileSizeMb { get; set; } = 5;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IFileStorageService FileStorageService { get; set; } = default!;

    /// <summary>
    /// Set for the whole duration of PickImageAsync; while true, every button is rendered disabled
    /// and extra clicks return at once.
    /// </summary>
    private bool _isProcessing = false;
    /// <summary>
    /// Maps relative path to data URI, ignoring case. Entries are added on save and on the first
    /// disk read, and are only removed by the two remove handlers.
    /// </summary>
    private readonly Dictionary<string, string> _previewsCache = new(StringComparer.OrdinalIgnoreCase);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Single mode closes its card and returns early, so the gallery markup below is built only
        // when AllowMultipleSelection is true.
        if (!AllowMultipleSelection)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-image-picker-single-card");

            // The preview appears only when the path resolves to a non-empty URL; a stored path
            // whose file cannot be found falls back to the upload prompt. After a successful disk
            // read, the second GetPreviewUrl call below is served from the cache.
            if (!string.IsNullOrWhiteSpace(ImagePath) && !string.IsNullOrWhiteSpace(GetPreviewUrl(ImagePath)))
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "app-image-picker-preview-box");
                builder.OpenElement(4, "img");
                builder.AddAttribute(5, "src", GetPreviewUrl(ImagePath));
                builder.AddAttribute(6, "class", "app-image-picker-preview-img");
                builder.AddAttribute(7, "alt", "Vista Previa");
                builder.CloseElement();
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(Title))
                {
                    builder.OpenComponent<MudText>(8);
                    builder.AddComponentParameter(9, "Typo", Typo.caption);
                    builder.AddComponentParameter(10, "Class", "app-text-bold d-block mb-1");
                    builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(b => b.AddContent(12, Title)));
                    builder.CloseComponent();
                }

                builder.OpenComponent<MudStack>(13);
                builder.AddComponentParameter(14, "Row", true);
                builder.AddComponentParameter(15, "Spacing", 1);
                builder.AddComponentParameter(16, "Justify", (Justify?)Justify.Center);
                builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudButton>(18);
                    stack.AddComponentParameter(19, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(20, "Color", Color.Primary);
                    stack.AddComponentParameter(21, "Size", Size.Small);
                    stack.AddComponentParameter(22, "StartIcon", IconoSubir);
                    stack.AddComponentParameter(23, "Disabled", _isProcessing);
                    // Picking again replaces ImagePath with the newly stored path.
                    stack.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PickImageAsync));
                    stack.AddComponentParameter(25, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(26, "Cambiar")));
                    stack.CloseComponent();

                    stack.OpenComponent<MudIconButton>(28);
                    stack.AddComponentParameter(29, "Icon", IconoEliminar);
                    stack.AddComponentParameter(30, "Color", Color.Error);
                    stack.AddComponentParameter(31, "Size", Size.Small);
                    stack.AddComponentParameter(32, "Disabled", _isProcessing);
                    stack.AddComponentParameter(33, "Title", "Eliminar imagen");
                    // Clears the binding only; RemoveSingleImage calls no storage method.
                    stack.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveSingleImage));
                    stack.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudAvatar>(35);
                builder.AddComponentParameter(36, "Size", Size.Large);
                builder.AddComponentParameter(37, "Color", Color.Primary);
                builder.AddComponentParameter(38, "Class", "ma-auto mb-2");
                builder.AddComponentParameter(39, "Style", "width: 64px; height: 64px;");
                builder.AddComponentParameter(40, "ChildContent", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MudIcon>(41);
                    // A caller-supplied SVG string takes precedence over the built-in placeholder.
                    avatar.AddComponentParameter(42, "Icon", PlaceholderIcon ?? IconoTienda);
                    avatar.AddComponentParameter(43, "Size", Size.Large);
                    avatar.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudText>(45);
                builder.AddComponentParameter(46, "Typo", Typo.caption);
                builder.AddComponentParameter(47, "Class", "u-text-muted d-block mb-2");
                builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(b => b.AddContent(49, Title ?? "Logo / Imagen")));
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(51);
                builder.AddComponentParameter(52, "Variant", Variant.Filled);
                builder.AddComponentParameter(53, "Color", Color.Primary);
                builder.AddComponentParameter(54, "Size", Size.Small);
                builder.AddComponentParameter(55, "StartIcon", IconoSubir);
                builder.AddComponentParameter(56, "Disabled", _isProcessing);
                builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PickImageAsync));
                // The label switches to the loading text while a pick is running; the button is
                // disabled at the same time.
                builder.AddComponentParameter(58, "ChildContent", (RenderFragment)(b => b.AddContent(59, _isProcessing ? "Cargando..." : "Subir Imagen")));
                builder.CloseComponent();
            }

            builder.CloseElement();
            return;
        }

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "d-flex flex-column gap-2 w-100");

        builder.OpenComponent<MudStack>(62);
        builder.AddComponentParameter(63, "Row", true);
        builder.AddComponentParameter(64, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(65, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenElement(67, "div");
            stack.OpenComponent<MudText>(68);
            stack.AddComponentParameter(69, "Typo", Typo.subtitle2);
            stack.AddComponentParameter(70, "Class", "app-text-bold");
            stack.AddComponentParameter(71, "ChildContent", (RenderFragment)(b => b.AddContent(72, Title ?? "Imágenes del Producto")));
            stack.CloseComponent();

            if (!string.IsNullOrWhiteSpace(Subtitle))
            {
                stack.OpenComponent<MudText>(73);
                stack.AddComponentParameter(74, "Typo", Typo.caption);
                stack.AddComponentParameter(75, "Class", "u-text-muted");
                stack.AddComponentParameter(76, "ChildContent", (RenderFragment)(b => b.AddContent(77, Subtitle)));
                stack.CloseComponent();
            }
            stack.CloseElement();

            stack.OpenComponent<MudButton>(79);
            stack.AddComponentParameter(80, "Variant", Variant.Outlined);
            stack.AddComponentParameter(81, "Color", Color.Primary);
            stack.AddComponentParameter(82, "Size", Size.Small);
            stack.AddComponentParameter(83, "StartIcon", IconoAgregarFoto);
            stack.AddComponentParameter(84, "Disabled", _isProcessing);
            stack.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PickImageAsync));
            stack.AddComponentParameter(86, "ChildContent", (RenderFragment)(b => b.AddContent(87, _isProcessing ? "Cargando..." : "+ Agregar Fotos")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        // A null or empty list shows the dashed empty-state box instead of the grid.
        if (ImagePaths != null && ImagePaths.Any())
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "app-image-picker-gallery-grid");

            foreach (var path in ImagePaths)
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "app-img-thumb-wrapper");
                builder.OpenElement(92, "img");
                // GetPreviewUrl returns an empty string for a path it cannot resolve, which leaves
                // this thumbnail with an empty src.
                builder.AddAttribute(93, "src", GetPreviewUrl(path));
                builder.AddAttribute(94, "class", "app-img-thumb");
                builder.AddAttribute(95, "alt", "Miniatura");
                builder.CloseElement();

                builder.OpenComponent<MudIconButton>(97);
                builder.AddComponentParameter(98, "Icon", IconoCerrar);
                builder.AddComponentParameter(99, "Size", Size.Small);
                builder.AddComponentParameter(100, "Color", Color.Error);
                builder.AddComponentParameter(101, "Class", "app-img-delete-btn");
                builder.AddComponentParameter(102, "Title", "Eliminar foto");
                // Each foreach iteration has its own path variable, so each delete button removes
                // the thumbnail it sits on.
                builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveMultipleImage(path)));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "pa-4 text-center border-dashed rounded u-text-muted");
            builder.AddAttribute(106, "style", "background: rgba(0,0,0,0.01);");

            builder.OpenComponent<MudIcon>(107);
            builder.AddComponentParameter(108, "Icon", IconoGaleria);
            builder.AddComponentParameter(109, "Size", Size.Medium);
            builder.AddComponentParameter(110, "Class", "mb-1");
            builder.CloseComponent();

            builder.OpenComponent<MudText>(112);
            builder.AddComponentParameter(113, "Typo", Typo.caption);
            builder.AddComponentParameter(114, "Class", "d-block");
            builder.AddComponentParameter(115, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(116, "Sin imágenes agregadas aún.")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shared by every upload button in both modes; the mode decides between PickAsync and
    /// PickMultipleAsync and which callbacks are raised.
    /// </summary>
    private async Task PickImageAsync()
    {
        // Guards against a second click arriving before the first pick finishes; without it, two
        // pickers could add files at the same time.
        if (_isProcessing) return;
        _isProcessing = true;

        try
        {
            // The filter uses a different format per platform: extensions on Windows, MIME types
            // on Android, and the public.image type identifier on iOS and Mac Catalyst.
            // ProcessAndSaveFileAsync still checks the extension itself.
            var opcionesArchivo = new PickOptions
            {
                PickerTitle = Title ?? (AllowMultipleSelection ? "Seleccionar imágenes" : "Seleccionar imagen"),
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.WinUI, new[] { ".jpg", ".jpeg", ".png", ".webp" } },
                    { DevicePlatform.Android, new[] { "image/jpeg", "image/png", "image/webp" } },
                    { DevicePlatform.iOS, new[] { "public.image" } },
                    { DevicePlatform.MacCatalyst, new[] { "public.image" } }
                })
            };

            if (!AllowMultipleSelection)
            {
                // A null result means nothing was chosen; the method then does nothing and the
                // finally block re-enables the buttons.
                var resultado = await FilePicker.Default.PickAsync(opcionesArchivo);
                if (resultado != null)
                {
                    var rutaGuardada = await ProcessAndSaveFileAsync(resultado);
                    if (!string.IsNullOrWhiteSpace(rutaGuardada))
                    {
                        // Updating the local value before the callback lets this component show
                        // the new image even if the parent does not rebind.
                        ImagePath = rutaGuardada;
                        await ImagePathChanged.InvokeAsync(ImagePath);
                    }
                }
            }
            else
            {
                var resultados = await FilePicker.Default.PickMultipleAsync(opcionesArchivo);
                if (resultados != null && resultados.Any())
                {
                    // A null list from the parent is replaced here, so the callbacks below always
                    // receive a list.
                    ImagePaths ??= new();

                    foreach (var item in resultados)
                    {
                        if (item is null) continue;
                        var rutaGuardada = await ProcessAndSaveFileAsync(item);
                        // Files rejected by ProcessAndSaveFileAsync return null and are skipped.
                        // List.Contains compares paths ordinally and case-sensitively, unlike the
                        // cache, so a path differing only in case would be added again.
                        if (!string.IsNullOrWhiteSpace(rutaGuardada) && !ImagePaths.Contains(rutaGuardada))
                        {
                            ImagePaths.Add(rutaGuardada);
                            await OnImageAdded.InvokeAsync(rutaGuardada);
                        }
                    }

                    // Raised once per batch, even when every file in it was rejected.
                    await ImagePathsChanged.InvokeAsync(ImagePaths);
                }
            }
        }
        catch (TaskCanceledException)
        {
            // El usuario cerró el picker sin seleccionar nada.
        }
        catch (Exception ex)
        {
            // Any other failure, from reading, storage or a parent callback, is shown as an error
            // toast with the exception message instead of propagating.
            Snackbar.Add($"No se pudo procesar la imagen: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs after success, cancellation or error, so the buttons are always re-enabled and
            // the new state is rendered.
            _isProcessing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the stored relative path, or null after showing a warning. The checks run in this
    /// order: extension, full read into memory, empty file, size limit. Only then is the file saved
    /// and its preview cached.
    /// </summary>
    private async Task<string?> ProcessAndSaveFileAsync(FileResult resultado)
    {
        // Lowercasing makes, for example, "photo.JPG" give ".jpg", which then matches both the
        // allowed list and GetMimeType.
        var extension = Path.GetExtension(resultado.FileName)?.ToLowerInvariant();
        var permitidas = new[] { ".jpg", ".jpeg", ".png", ".webp" };

        if (string.IsNullOrEmpty(extension) || !permitidas.Contains(extension, StringComparer.OrdinalIgnoreCase))
        {
            Snackbar.Add("Formato de imagen no permitido. Utilice archivos JPG, PNG o WEBP.", Severity.Warning);
            return null;
        }

        // Multiplying by long constants keeps the arithmetic in 64 bits even for large
        // MaxFileSizeMb values.
        var maxBytes = MaxFileSizeMb * 1024L * 1024L;
        // The whole file is buffered before the size check, so an oversized file is still read
        // completely before it is rejected.
        using var memoria = new MemoryStream();

        // Primero intenta leer por ruta directa; si no, usa el stream del picker
        if (!string.IsNullOrWhiteSpace(resultado.FullPath) && File.Exists(resultado.FullPath))
        {
            // Opened read-only with read sharing and asynchronous I/O, using an 81,920-byte buffer
            // for the copy.
            await using var disk = new FileStream(
                resultado.FullPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                81920,
                useAsync: true);

            await disk.CopyToAsync(memoria);
        }
        else
        {
            // Used when the picker gives no usable local path; the picker's own stream is copied
            // instead.
            await using var stream = await resultado.OpenReadAsync();
            await stream.CopyToAsync(memoria);
        }

        // A zero-byte file would produce an empty stored file and an empty preview, so it is
        // rejected first.
        if (memoria.Length == 0)
        {
            Snackbar.Add("El archivo seleccionado está vacío.", Severity.Warning);
            return null;
        }

        // The comparison is strictly greater, so a file of exactly 5,242,880 bytes passes the
        // default 5 MB limit.
        if (memoria.Length > maxBytes)
        {
            Snackbar.Add($"La imagen excede el límite permitido de {MaxFileSizeMb} MB.", Severity.Warning);
            return null;
        }

        // CopyToAsync left the position at the end; without this rewind the storage service would
        // read zero bytes.
        memoria.Position = 0;

        var rutaRelativa = await FileStorageService.GuardarArchivoAsync(
            memoria,
            extension,
            FolderName);

        // MemoryStream.ToArray returns the whole buffer regardless of Position, so the preview is
        // complete even after the save has read the stream.
        var base64 = Convert.ToBase64String(memoria.ToArray());
        // Caching under the returned key means later renders use this data URI and do not read the
        // saved file back from disk.
        _previewsCache[rutaRelativa] = $"data:{GetMimeType(extension)};base64,{base64}";

        return rutaRelativa;
    }

    /// <summary>
    /// Clears ImagePath and its cached preview, then reports null to the parent.
    /// </summary>
    private async Task RemoveSingleImage()
    {
        var anterior = ImagePath;
        ImagePath = null;

        if (!string.IsNullOrWhiteSpace(anterior))
            _previewsCache.Remove(anterior);

        await ImagePathChanged.InvokeAsync(null);
    }

    private async Task RemoveMultipleImage(string ruta)
    {
        // With no list there is nothing to remove, and no callback is raised.
        if (ImagePaths is null) return;

        // List.Remove deletes only the first matching entry and returns false when the path is
        // absent; in that case no callbacks fire.
        if (ImagePaths.Remove(ruta))
        {
            _previewsCache.Remove(ruta);
            await OnImageRemoved.InvokeAsync(ruta);
            await ImagePathsChanged.InvokeAsync(ImagePaths);
        }
    }

    /// <summary>
    /// Resolves a path to an img src in this order: cache, then values that are already data or web
    /// URLs, then a disk read through ObtenerRutaAbsoluta, otherwise an empty string. It is called
    /// during rendering, so any disk read here happens synchronously inside BuildRenderTree.
    /// </summary>
    private string GetPreviewUrl(string? rutaRelativa)
    {
        if (string.IsNullOrWhiteSpace(rutaRelativa))
            return string.Empty;

        if (_previewsCache.TryGetValue(rutaRelativa, out var cached) && !string.IsNullOrWhiteSpace(cached))
            return cached;

        // These values are returned unchanged and are not cached.
        if (rutaRelativa.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ||
            rutaRelativa.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            rutaRelativa.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return rutaRelativa;
        }

        // The storage service maps the relative path to a location on disk; a blank or missing
        // result ends with an empty string.
        var rutaAbsoluta = FileStorageService.ObtenerRutaAbsoluta(rutaRelativa);
        if (!string.IsNullOrWhiteSpace(rutaAbsoluta) && File.Exists(rutaAbsoluta))
        {
            try
            {
                var bytes = File.ReadAllBytes(rutaAbsoluta);
                // The MIME type comes from the absolute path's extension; an unlisted extension
                // gives application/octet-stream.
                var mimeType = GetMimeType(Path.GetExtension(rutaAbsoluta));
                var dataUri = $"data:{mimeType};base64,{Convert.ToBase64String(bytes)}";
                // Caching here means each stored file is read and base64-encoded at most once per
                // component instance, unless its entry is removed.
                _previewsCache[rutaRelativa] = dataUri;
                return dataUri;
            }
            catch
            {
                return "file:///" + rutaAbsoluta.Replace('\\', '/');
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The match ignores case through lowercasing, so ".PNG" gives image/png; null or unknown
    /// extensions give application/octet-stream.
    /// </summary>
    private static string GetMimeType(string? extension)
    {
        return (extension ?? string.Empty).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".webp" => "image/webp",
            _ => "application/octet-stream"
        };
    }
}
