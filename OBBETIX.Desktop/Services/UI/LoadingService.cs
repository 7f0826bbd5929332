/*
 * Holds the state of a global loading overlay and raises OnChange after each Show, Update or Hide
 * so subscribers can redraw. Show keeps the previous title when none is given, and Update leaves
 * IsLoading unchanged. Hide clears only the progress, so the last message and title stay.
 */
namespace OBBETIX.Desktop.Services.UI;

public class LoadingService : ILoadingService
{
    public bool IsLoading { get; private set; }
    public bool IsAppInitialized { get; set; }
    public string Title { get; private set; } = "OBBETIX";
    public string Message { get; private set; } = string.Empty;
    public int? Progress { get; private set; }

    public event Action? OnChange;

    public void Show(string message = "Cargando el sistema...", string? title = null, int? progress = null)
    {
        IsLoading = true;
        Message = message;
        if (!string.IsNullOrWhiteSpace(title)) Title = title;
        Progress = progress;
        OnChange?.Invoke();
    }

    public void Update(string message, int? progress = null)
    {
        Message = message;
        Progress = progress;
        OnChange?.Invoke();
    }

    public void Hide()
    {
        IsLoading = false;
        Progress = null;
        OnChange?.Invoke();
    }
}
