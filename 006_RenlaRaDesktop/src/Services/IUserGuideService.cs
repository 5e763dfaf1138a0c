namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for managing the User Guide panel.
/// Provides context-sensitive help based on the current view.
/// </summary>
public interface IUserGuideService
{
    /// <summary>
    /// The currently displayed help topic.
    /// </summary>
    GuideTopic CurrentTopic { get; }

    /// <summary>
    /// Whether the guide panel is currently visible.
    /// </summary>
    bool IsPanelOpen { get; set; }

    /// <summary>
    /// Whether the panel is pinned (docked).
    /// </summary>
    bool IsPinned { get; set; }

    /// <summary>
    /// Fires when the displayed topic changes.
    /// </summary>
    event EventHandler<GuideTopicChangedEventArgs>? TopicChanged;

    /// <summary>
    /// Fires when the panel open/close or pin state changes.
    /// </summary>
    event EventHandler<EventArgs>? PanelStateChanged;

    /// <summary>
    /// Gets the topic for a view model type.
    /// </summary>
    GuideTopic GetTopicForView(Type viewModelType);

    /// <summary>
    /// Gets a topic by ID.
    /// Returns null if not found.
    /// </summary>
    GuideTopic? GetTopicById(string topicId);

    /// <summary>
    /// Gets all available topics.
    /// </summary>
    IReadOnlyList<GuideTopic> GetAllTopics();

    /// <summary>
    /// Searches topics by keyword.
    /// </summary>
    IReadOnlyList<GuideTopic> SearchTopics(string query);

    /// <summary>
    /// Navigates to a specific topic.
    /// </summary>
    void NavigateToTopic(string topicId);

    /// <summary>
    /// Toggles panel visibility.
    /// </summary>
    void TogglePanel();
}
