/*
 * Toast data; each instance gets a new Guid Id, Normal severity and a 5000 ms duration unless set,
 * and the action label and callback are optional.
 */
namespace OBBETIX.Desktop.Models.Notifications;

public class AppToastNotification
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public NotificationSeverity Severity { get; set; } = NotificationSeverity.Normal;
    public int DurationMs { get; set; } = 5000;
    public string? ActionLabel { get; set; }
    public Action? ActionCallback { get; set; }
}
