namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Status of an Amazon capture's lifecycle.
/// </summary>
public enum AmazonCaptureStatus
{
    /// <summary>Order captured but not yet matched to a transaction.</summary>
    Captured,

    /// <summary>Successfully matched to a bank transaction.</summary>
    Matched,

    /// <summary>Needs manual review - no clear match found.</summary>
    ManualReview,

    /// <summary>Split has been applied to the transaction.</summary>
    SplitCreated,

    /// <summary>User dismissed this capture (no match expected).</summary>
    Dismissed
}

/// <summary>Extension methods for <see cref="AmazonCaptureStatus"/>.</summary>
public static class AmazonCaptureStatusExtensions
{
    /// <summary>True if the capture has been matched or flagged for manual review.</summary>
    public static bool IsCompleted(this AmazonCaptureStatus status) =>
        status == AmazonCaptureStatus.Matched || status == AmazonCaptureStatus.ManualReview;

    /// <summary>True if the capture requires user action.</summary>
    public static bool RequiresUserAction(this AmazonCaptureStatus status) =>
        status == AmazonCaptureStatus.ManualReview || status == AmazonCaptureStatus.Captured;

    /// <summary>True if the capture can be matched to a transaction.</summary>
    public static bool CanMatch(this AmazonCaptureStatus status) =>
        status == AmazonCaptureStatus.Captured || status == AmazonCaptureStatus.ManualReview;

    /// <summary>True if a split can be created from this capture.</summary>
    public static bool CanCreateSplit(this AmazonCaptureStatus status) =>
        status == AmazonCaptureStatus.Matched;
}
