/*
 * Toast notification contract. Callers post either a ready AppToastNotification or a message
 * through Show or the per-severity shortcuts. Listeners read ActiveNotifications and subscribe to
 * OnChange, and notifications are removed one at a time by id or all at once.
 */
using OBBETIX.Desktop.Models.Notifications;

namespace OBBETIX.Desktop.Services.Notifications;

public interface IAppNotificationService
{
    event Action? OnChange;

    IReadOnlyList<AppToastNotification> ActiveNotifications { get; }

    void Notify(AppToastNotification notification);

    void Show(
        string message,
        NotificationSeverity severity = NotificationSeverity.Normal,
        string? title = null,
        int durationMs = 5000,
        string? actionLabel = null,
        Action? onAction = null);

    void Info(string message, string? title = null, int durationMs = 5000, string? actionLabel = null, Action? onAction = null);
    /// <summary>
    /// NotificationSeverity has no member named Success.
    /// </summary>
    void Success(string message, string? title = null, int durationMs = 5000, string? actionLabel = null, Action? onAction = null);
    void Warning(string message, string? title = null, int durationMs = 6000, string? actionLabel = null, Action? onAction = null);
    /// <summary>
    /// Critical defaults to a duration of 0, unlike the 5000 and 6000 milliseconds of the other
    /// shortcuts.
    /// </summary>
    void Critical(string message, string? title = null, int durationMs = 0, string? actionLabel = null, Action? onAction = null);

    void Dismiss(Guid id);
    void ClearAll();
}
