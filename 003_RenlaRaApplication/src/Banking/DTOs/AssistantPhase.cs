namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// The current phase in the categorization assistant workflow.
/// Used by AssistantStateManager to track which UI state should be displayed.
/// </summary>
public enum AssistantPhase
{
    /// <summary>Initial state - no processing yet</summary>
    Intro,

    /// <summary>Running Account + NSI processing automatically</summary>
    AutoProcessing,

    /// <summary>Detecting potential transfer pairs between accounts</summary>
    TransferDetection,

    /// <summary>User reviewing detected transfer pairs</summary>
    TransferReview,

    /// <summary>Individual decision phase - user reviews each transaction</summary>
    Decisions,

    /// <summary>Running AI/cloud processing for remaining items</summary>
    AIProcessing,

    /// <summary>Summary phase - showing completion status and batch actions</summary>
    Summary
}
