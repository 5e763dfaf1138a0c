namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for displaying toast notifications to the user.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Event raised when a notification should be displayed.
    /// </summary>
    event EventHandler<NotificationMessage>? NotificationAdded;

    /// <summary>
    /// Event raised when a notification is dismissed.
    /// </summary>
    event EventHandler<Guid>? NotificationDismissed;

    /// <summary>
    /// Shows an info notification.
    /// </summary>
    /// <param name="message">The message to display.</param>
    /// <param name="title">Optional title.</param>
    /// <param name="duration">How long to show.</param>
    void ShowInfo(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>
    /// Shows a success notification.
    /// </summary>
    void ShowSuccess(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>
    /// Shows a warning notification.
    /// </summary>
    void ShowWarning(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>
    /// Shows an error notification.
    /// </summary>
    void ShowError(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>
    /// Shows a notification with custom settings.
    /// </summary>
    void Show(NotificationMessage notification);

    /// <summary>
    /// Dismisses a notification.
    /// </summary>
    void Dismiss(Guid notificationId);

    /// <summary>
    /// Dismisses all notifications.
    /// </summary>
    void DismissAll();
}
