namespace RenlaRa.Desktop.ViewModels.Amazon;

/// <summary>
/// Steps of the Amazon connector, in the order it passes through them (AmazonConnectorViewModel
/// compares them by order: every phase after Initial shows the file cards).
/// </summary>
public enum ConnectorPhase
{
    Initial,
    Watching,
    File1Captured,
    WatchingForFile2,
    Importing,
    Complete
}

/// <summary>
/// Kind of Amazon report a downloaded CSV holds, told from its header.
/// </summary>
public enum AmazonCsvFileType
{
    Unknown,
    Orders,
    Reconciliation
}

/// <summary>
/// Steps of the Amazon matching assistant.
/// </summary>
public enum AmazonAssistantPhase
{
    Intro,
    AutoMatching,
    UserDecisions,
    Summary
}

/// <summary>
/// Match-status filter of the Amazon orders list; All shows every order.
/// </summary>
public enum AmazonMatchStatusFilter
{
    All,
    Pending,
    Matched,
    SplitCreated,
    NeedsReview,
    Dismissed
}

/// <summary>
/// How the Amazon orders list is grouped; None shows a flat list.
/// </summary>
public enum AmazonGroupMode
{
    None,
    OrderId,
    Day,
    Week,
    Month,
    Item
}
