namespace RenlaRa.Application.RecurringInvoices.Services;

// ScheduledSendResult is declared once, in IScheduledInvoiceSendDispatcher.cs.

/// <summary>
/// Result of a scheduled invoice send attempt.
/// </summary>
public record ScheduledSendOutcome
{
    /// <summary>Whether the invoice was sent, suppressed, or failed.</summary>
    public ScheduledSendResult Result { get; init; }

    /// <summary>Error message when <see cref="Result"/> is <see cref="ScheduledSendResult.Failed"/>.</summary>
    public string? Error { get; init; }

    /// <summary>
    /// Suppressed is not Sent, so callers checking only this flag treat suppressed and failed
    /// alike.
    /// </summary>
    public bool Sent => Result == ScheduledSendResult.Sent;

    public static ScheduledSendOutcome Success() => new() { Result = ScheduledSendResult.Sent };

    public static ScheduledSendOutcome Suppressed() => new() { Result = ScheduledSendResult.Suppressed };

    /// <summary>
    /// Only Failure sets Error; Success and Suppressed leave it null.
    /// </summary>
    public static ScheduledSendOutcome Failure(string error) => new() { Result = ScheduledSendResult.Failed, Error = error };
}
