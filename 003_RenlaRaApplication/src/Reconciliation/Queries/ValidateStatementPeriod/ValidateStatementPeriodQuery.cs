using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Queries.ValidateStatementPeriod;

/// <summary>
/// Validates whether a statement period is acceptable for reconciliation.
/// Checks for duplicates, skipped periods, and out-of-order dates.
/// </summary>
public record ValidateStatementPeriodQuery(
    Guid AccountId,
    DateOnly StatementDate) : IQuery<StatementValidationResult>;

/// <summary>
/// Result of statement period validation.
/// </summary>
public record StatementValidationResult
{
    /// <summary>
    /// True if this statement date has already been reconciled (completed).
    /// </summary>
    public bool IsDuplicate { get; init; }

    /// <summary>
    /// Date the existing completed reconciliation was finished.
    /// Populated when <see cref="IsDuplicate"/> is true.
    /// </summary>
    public DateTime? DuplicateCompletedAt { get; init; }

    /// <summary>
    /// True if there's a significant gap since the last reconciliation,
    /// suggesting one or more periods were skipped.
    /// </summary>
    public bool IsSkippedPeriod { get; init; }

    /// <summary>
    /// Human-readable warning about the skipped period.
    /// Populated when <see cref="IsSkippedPeriod"/> is true.
    /// </summary>
    public string? SkippedPeriodMessage { get; init; }

    /// <summary>
    /// True if this statement date is before or equal to the last reconciled statement date.
    /// </summary>
    public bool IsOutOfOrder { get; init; }

    /// <summary>
    /// Human-readable warning about the date ordering.
    /// Populated when <see cref="IsOutOfOrder"/> is true.
    /// </summary>
    public string? OutOfOrderMessage { get; init; }

    /// <summary>
    /// The statement date of the last completed reconciliation for this account.
    /// Null if there have been no prior reconciliations.
    /// </summary>
    public DateOnly? LastReconciliationDate { get; init; }

    /// <summary>
    /// True if any non-blocking warnings were detected (skipped period or out of order).
    /// </summary>
    public bool HasWarnings => IsSkippedPeriod || IsOutOfOrder;
}

/// <summary>
/// Handler for statement period validation.
/// </summary>
public class ValidateStatementPeriodQueryHandler
    : IRequestHandler<ValidateStatementPeriodQuery, StatementValidationResult>
{
    private readonly IReconciliationRepository _reconciliationRepository;

    // Expected reconciliation interval is roughly monthly.
    // Gaps larger than this are flagged as potential skipped periods.
    private const int MaxExpectedGapDays = 45; // ~1.5 months

    public ValidateStatementPeriodQueryHandler(IReconciliationRepository reconciliationRepository)
    {
        _reconciliationRepository = reconciliationRepository;
    }

    public async Task<StatementValidationResult> Handle(
        ValidateStatementPeriodQuery query,
        CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(query.AccountId);

        // Check 1: Has this exact statement date already been reconciled?
        var existingCompleted = await _reconciliationRepository.GetCompletedByStatementDateAsync(
            accountId, query.StatementDate, cancellationToken);

        // A completed reconciliation on the same date short-circuits all other checks; the result
        // echoes the requested date as the last reconciliation date.
        if (existingCompleted is not null)
        {
            // Duplicate — no further checks needed
            return new StatementValidationResult
            {
                IsDuplicate = true,
                DuplicateCompletedAt = existingCompleted.CompletedAt,
                LastReconciliationDate = query.StatementDate
            };
        }

        // Check 2: When was the last reconciliation for this account?
        var lastCompleted = await _reconciliationRepository.GetLastCompletedAsync(
            accountId, cancellationToken);

        // First-ever reconciliation — nothing to validate against
        if (lastCompleted is null)
        {
            // No prior completed reconciliation gives an all-default result with no warnings and a
            // null LastReconciliationDate.
            return new StatementValidationResult();
        }

        var lastDate = lastCompleted.StatementDate;
        var newDate = query.StatementDate;
        // Positive when the new statement is later; 0 means the same date as the last completed
        // one.
        var dayGap = newDate.DayNumber - lastDate.DayNumber;

        // Check 3a: Out of order — this statement is before or equal to the last one reconciled
        if (dayGap <= 0)
        {
            return new StatementValidationResult
            {
                IsOutOfOrder = true,
                OutOfOrderMessage =
                    $"This statement date ({newDate:MMM d, yyyy}) is on or before your last reconciled statement ({lastDate:MMM d, yyyy}). " +
                    $"You may have selected an older statement that was already covered.",
                LastReconciliationDate = lastDate
            };
        }

        // Check 3b: Skipped period — the gap is significantly larger than a normal monthly cycle
        if (dayGap > MaxExpectedGapDays)
        {
            // Subtracts the one expected period: 46 days rounds to 2 months, so 1 missed; 75 days
            // gives 2.5, which banker's rounding takes to 2, so 1 missed; 105 gives 3.5, rounding
            // to 4, so 3.
            var monthsMissed = (int)Math.Round(dayGap / 30.0) - 1;
            var monthPhrase = monthsMissed == 1 ? "period" : "periods";

            return new StatementValidationResult
            {
                IsSkippedPeriod = true,
                SkippedPeriodMessage =
                    $"Your last reconciliation covered through {lastDate:MMM d, yyyy}. " +
                    $"This statement is dated {newDate:MMM d, yyyy} — a gap of {dayGap} days " +
                    $"(roughly {monthsMissed} skipped {monthPhrase}). " +
                    $"Make sure you haven't skipped a statement.",
                LastReconciliationDate = lastDate
            };
        }

        // All checks passed — clean validation result
        return new StatementValidationResult
        {
            LastReconciliationDate = lastDate
        };
    }
}
