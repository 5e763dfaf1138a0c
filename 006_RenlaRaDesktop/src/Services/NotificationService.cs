/*
 * Turns severity-specific calls into NotificationMessage objects and announces them through
 * events. It keeps no list of notifications, so subscribers decide how to show, expire and remove
 * them. Dismissal works the same way: it only raises NotificationDismissed with an id for
 * listeners to act on.
 */
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for displaying in-app notifications
/// </summary>
public class NotificationService : INotificationService
{
private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(5);
/// <summary>
/// Errors stay on screen longer by default (8 s instead of 5 s); a duration passed to any helper
/// overrides either default.
/// </summary>
private static readonly TimeSpan ErrorDuration = TimeSpan.FromSeconds(8);

public event EventHandler<NotificationMessage>? NotificationAdded;
public event EventHandler<Guid>? NotificationDismissed;

/// <summary>
/// A null title falls back to the severity name; the four helpers differ only in default title,
/// severity and default duration.
/// </summary>
public void ShowInfo(string message, string? title = null, TimeSpan? duration = null)
{
Show(new NotificationMessage
{
Title = title ?? "Information",
Message = message,
Severity = NotificationSeverity.Info,
Duration = duration ?? DefaultDuration
});
}

public void ShowSuccess(string message, string? title = null, TimeSpan? duration = null)
{
Show(new NotificationMessage
{
Title = title ?? "Success",
Message = message,
Severity = NotificationSeverity.Success,
Duration = duration ?? DefaultDuration
});
}

public void ShowWarning(string message, string? title = null, TimeSpan? duration = null)
{
Show(new NotificationMessage
{
Title = title ?? "Warning",
Message = message,
Severity = NotificationSeverity.Warning,
Duration = duration ?? DefaultDuration
});
}

public void ShowError(string message, string? title = null, TimeSpan? duration = null)
{
Show(new NotificationMessage
{
Title = title ?? "Error",
Message = message,
Severity = NotificationSeverity.Error,
Duration = duration ?? ErrorDuration
});
}

/// <summary>
/// Nothing is queued here, so a notification raised while no handler is attached is simply lost.
/// </summary>
public void Show(NotificationMessage notification)
{
NotificationAdded?.Invoke(this, notification);
}

/// <summary>
/// An unknown id is still broadcast; deciding whether it matches anything is up to the subscribers.
/// </summary>
public void Dismiss(Guid notificationId)
{
NotificationDismissed?.Invoke(this, notificationId);
}

public void DismissAll()
{
NotificationDismissed?.Invoke(this, Guid.Empty); // Empty GUID = dismiss all
}
}
