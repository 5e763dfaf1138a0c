namespace RenlaRa.Application.Banking.Commands;

using MediatR;

/// <summary>
/// Command to run transfer matching across transactions.
/// </summary>
public record RunTransferMatchingCommand : IRequest<TransferMatchingResult>
{
    /// <summary>
    /// Creates a new run transfer matching command.
    /// </summary>
    /// <param name="AccountIds">Specific account IDs to match (null = all user accounts).</param>
    /// <param name="StartDate">Start date for transaction range.</param>
    /// <param name="EndDate">End date for transaction range.</param>
    /// <param name="AutoConfirmThreshold">Confidence threshold for auto-confirmation (default 90).</param>
    public RunTransferMatchingCommand(
        IReadOnlyList<Guid>? AccountIds = null,
        DateOnly? StartDate = null,
        DateOnly? EndDate = null,
        int AutoConfirmThreshold = 90)
    {
        // The defaults leave the choice of accounts and dates open: null account IDs mean all user
        // accounts, and null dates leave that end of the range unset.
        this.AccountIds = AccountIds;
        this.StartDate = StartDate;
        this.EndDate = EndDate;
        // The threshold is a confidence percentage, so it is compared with confidence values on
        // the same 0–100 scale.
        this.AutoConfirmThreshold = AutoConfirmThreshold;
    }

    /// <summary>
    /// Gets the specific account IDs to match (null = all user accounts).
    /// </summary>
    public IReadOnlyList<Guid>? AccountIds { get; init; }

    /// <summary>
    /// Gets the start date for transaction range.
    /// </summary>
    public DateOnly? StartDate { get; init; }

    /// <summary>
    /// Gets the end date for transaction range.
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Gets the confidence threshold for auto-confirmation (default 90).
    /// </summary>
    public int AutoConfirmThreshold { get; init; } = 90;

    /// <summary>
    /// Deconstructs the command into its values.
    /// </summary>
    public void Deconstruct(
        out IReadOnlyList<Guid>? AccountIds,
        out DateOnly? StartDate,
        out DateOnly? EndDate,
        out int AutoConfirmThreshold)
    {
        // Written by hand to mirror the positional constructor, so that the command can be
        // deconstructed in the same order as its parameters.
        AccountIds = this.AccountIds;
        StartDate = this.StartDate;
        EndDate = this.EndDate;
        AutoConfirmThreshold = this.AutoConfirmThreshold;
    }
}

/// <summary>
/// Result of transfer matching operation.
/// </summary>
public record TransferMatchingResult
{
    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static TransferMatchingResult Ok(int analyzed, int matched, int autoConfirmed, int pending) =>
        new() { Success = true, TransactionsAnalyzed = analyzed, MatchesFound = matched, AutoConfirmed = autoConfirmed, PendingReview = pending };

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static TransferMatchingResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };

    /// <summary>
    /// Gets whether the operation succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets the number of transactions analyzed.
    /// </summary>
    public int TransactionsAnalyzed { get; init; }

    /// <summary>
    /// Gets the number of potential matches found.
    /// </summary>
    public int MatchesFound { get; init; }

    /// <summary>
    /// Gets the number of pairs auto-confirmed (high confidence).
    /// </summary>
    public int AutoConfirmed { get; init; }

    /// <summary>
    /// Gets the number of pairs pending review (low confidence).
    /// </summary>
    public int PendingReview { get; init; }

    /// <summary>
    /// Gets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
