/*
 * Severity levels for toast notifications, valued 0 to 3 in declaration order.
 */
namespace OBBETIX.Desktop.Models.Notifications;

public enum NotificationSeverity
{
    Info,
    Normal,
    Warning,
    Critical
}
