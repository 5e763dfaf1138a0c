namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for guide topic changes.
/// </summary>
public class GuideTopicChangedEventArgs : EventArgs
{
    /// <summary>
    /// Either topic may be null, for instance when nothing was selected before or the selection is
    /// cleared.
    /// </summary>
    public GuideTopic? OldTopic { get; }
    public GuideTopic? NewTopic { get; }

    public GuideTopicChangedEventArgs(GuideTopic? oldTopic, GuideTopic? newTopic)
    {
        OldTopic = oldTopic;
        NewTopic = newTopic;
    }
}
