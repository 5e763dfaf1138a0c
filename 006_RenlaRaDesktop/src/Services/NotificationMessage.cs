namespace RenlaRa.Desktop.Services;

/// <summary>
/// Represents a notification message.
/// </summary>
public class NotificationMessage
{
    /// <summary>
    /// Gets the unique ID for this notification.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the notification title.
    /// </summary>
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Gets or sets the notification message.
    /// </summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Gets or sets the severity level.
    /// </summary>
    public NotificationSeverity Severity { get; init; }

    /// <summary>
    /// Gets or sets how long the notification should be displayed.
    /// </summary>
    public TimeSpan Duration { get; init; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Gets whether this notification should auto-dismiss.
    /// </summary>
    public bool IsAutoDismiss => Duration > TimeSpan.Zero;

    /// <summary>
    /// Gets or sets an optional action URL.
    /// </summary>
    public string? ActionUrl { get; init; }

    /// <summary>
    /// Gets or sets an optional action text.
    /// </summary>
    public string? ActionText { get; init; }

    /// <summary>
    /// Gets the timestamp when this notification was created.
    /// </summary>
    public DateTime CreatedAt { get; } = DateTime.Now;
}
