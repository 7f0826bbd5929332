/*
 * Keeps an in-memory list of toast notifications, capped at five, and raises OnChange after every
 * change so a UI can re-read ActiveNotifications. Notify appends under _lock and evicts the oldest
 * entries first. Entries with a positive DurationMs get a background delay that calls Dismiss when
 * it elapses. Each pending timer's CancellationTokenSource lives in _dismissTokens, keyed by
 * notification Id, and Dismiss, ClearAll, eviction and Dispose cancel through it. Show and its
 * severity helpers only build the notification with default titles and durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBBETIX.Desktop.Models.Notifications;
using System.Collections.Concurrent;

namespace OBBETIX.Desktop.Services.Notifications;

public class AppNotificationService : IAppNotificationService, IDisposable
{
    private const int MaxSimultaneousToasts = 5;
    private readonly List<AppToastNotification> _notifications = new();
    /// <summary>
    /// Holds only notifications that still have a running auto-dismiss timer.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _dismissTokens = new();
    /// <summary>
    /// Guards _notifications; _dismissTokens is concurrent and needs no lock.
    /// </summary>
    private readonly object _lock = new();

    public event Action? OnChange;

    public IReadOnlyList<AppToastNotification> ActiveNotifications
    {
        get
        {
            lock (_lock)
            {
                // Returns a copy, so callers can enumerate it while other threads add or dismiss
                // entries.
                return _notifications.ToList();
            }
        }
    }

    public void Notify(AppToastNotification notification)
    {
        if (notification == null) return;

        lock (_lock)
        {
            // Trim old notifications if we exceed the limit (FIFO)
            while (_notifications.Count >= MaxSimultaneousToasts)
            {
                // With five shown, one is removed before adding, so the count stays at five. The
                // evicted entry's timer is cancelled as well.
                var oldest = _notifications.First();
                _notifications.RemoveAt(0);
                CancelTimer(oldest.Id);
            }

            _notifications.Add(notification);
        }

        // OnChange is raised outside the lock, so handlers can read ActiveNotifications without
        // deadlocking.
        NotifyStateChanged();

        // Configure auto-dismiss if DurationMs > 0
        if (notification.DurationMs > 0)
        {
            var cts = new CancellationTokenSource();
            // Registered before the task starts, so Dismiss or ClearAll can cancel the timer at
            // once.
            _dismissTokens[notification.Id] = cts;

            _ = Task.Run(async () =>
            {
                try
                {
                    // With the default 5000 ms, the toast is removed after five seconds unless
                    // cancelled first.
                    await Task.Delay(notification.DurationMs, cts.Token);
                    if (!cts.Token.IsCancellationRequested)
                    {
                        Dismiss(notification.Id);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Timer cancelled normally (user closed or cleared all)
                }
                finally
                {
                    // The entry is removed whichever way the delay ends; if CancelTimer already
                    // removed it, nothing happens.
                    _dismissTokens.TryRemove(notification.Id, out _);
                }
            });
        }
    }

    /// <summary>
    /// A blank title is replaced by a default text chosen from the severity.
    /// </summary>
    public void Show(string message, NotificationSeverity severity = NotificationSeverity.Normal, string? title = null, int durationMs = 5000, string? actionLabel = null, Action? onAction = null)
    {
        var titleKey = !string.IsNullOrWhiteSpace(title) ? title : severity switch
        {
            NotificationSeverity.Info => "Información",
            NotificationSeverity.Normal => "Operación Exitosa",
            NotificationSeverity.Warning => "Alerta del Sistema",
            NotificationSeverity.Critical => "Atención Crítica",
            _ => "Notificación"
        };

        var notification = new AppToastNotification
        {
            Title = titleKey,
            Message = message,
            Severity = severity,
            DurationMs = durationMs,
            ActionLabel = actionLabel,
            ActionCallback = onAction
        };
        Notify(notification);
    }

    public void Info(string message, string? title = null, int durationMs = 5000, string? actionLabel = null, Action? onAction = null)
        => Show(message, NotificationSeverity.Info, title, durationMs, actionLabel, onAction);

    public void Success(string message, string? title = null, int durationMs = 5000, string? actionLabel = null, Action? onAction = null)
        => Show(message, NotificationSeverity.Normal, title, durationMs, actionLabel, onAction);

    public void Warning(string message, string? title = null, int durationMs = 6000, string? actionLabel = null, Action? onAction = null)
        => Show(message, NotificationSeverity.Warning, title, durationMs, actionLabel, onAction);

    /// <summary>
    /// Critical defaults to 0 ms, so no timer starts and the toast stays until dismissed or
    /// evicted.
    /// </summary>
    public void Critical(string message, string? title = null, int durationMs = 0, string? actionLabel = null, Action? onAction = null)
        => Show(message, NotificationSeverity.Critical, title, durationMs, actionLabel, onAction);

    /// <summary>
    /// OnChange is raised even when the id is not in the list.
    /// </summary>
    public void Dismiss(Guid id)
    {
        CancelTimer(id);

        lock (_lock)
        {
            var notif = _notifications.FirstOrDefault(n => n.Id == id);
            if (notif != null)
            {
                _notifications.Remove(notif);
            }
        }

        NotifyStateChanged();
    }

    public void ClearAll()
    {
        lock (_lock)
        {
            foreach (var notif in _notifications)
            {
                CancelTimer(notif.Id);
            }
            _notifications.Clear();
        }

        NotifyStateChanged();
    }

    private void CancelTimer(Guid id)
    {
        // TryRemove lets only one caller cancel and dispose a given source.
        if (_dismissTokens.TryRemove(id, out var cts))
        {
            cts.Cancel();
            cts.Dispose();
        }
    }

    private void NotifyStateChanged()
    {
        OnChange?.Invoke();
    }

    /// <summary>
    /// Cancels pending timers only; the notification list and OnChange subscribers are left as they
    /// are.
    /// </summary>
    public void Dispose()
    {
        foreach (var cts in _dismissTokens.Values)
        {
            try { cts.Cancel(); cts.Dispose(); } catch { }
        }
        _dismissTokens.Clear();
    }
}
