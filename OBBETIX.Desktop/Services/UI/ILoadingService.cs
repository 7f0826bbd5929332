/*
 * Describes a shared loading indicator whose title, message and optional progress are set through
 * Show, Update and Hide, with OnChange telling listeners to refresh.
 */
namespace OBBETIX.Desktop.Services.UI;

public interface ILoadingService
{
    bool IsLoading { get; }
    bool IsAppInitialized { get; set; }
    string Title { get; }
    string Message { get; }
    int? Progress { get; }

    void Show(string message = "Cargando el sistema...", string? title = null, int? progress = null);
    void Update(string message, int? progress = null);
    void Hide();

    event Action? OnChange;
}
