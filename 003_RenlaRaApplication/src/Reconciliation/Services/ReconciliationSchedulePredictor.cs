using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// A completed reconciliation for one account: the statement's period end date and
/// when the reconciliation was finished (the version row's ModifiedAt).
/// </summary>
public readonly record struct CompletedReconciliation(DateOnly StatementDate, DateTime? CompletedAt);

/// <summary>
/// Predicted "next" reconciliation schedule.
/// CycleDay is derived from the *logical* statement cycle (the median of the recorded
/// statement-end days, which are already anchored to the cycle and year-independent);
/// AvailabilityBufferDays captures the usual lag between the cycle-end day and the day
/// the PDF actually becomes available (which legitimately varies month to month).
/// </summary>
public readonly record struct ReconciliationPrediction(DateOnly NextDueDate, int CycleDay, int AvailabilityBufferDays);

/// <summary>
/// Pure prediction of the next due date from an account's history of
/// completed reconciliations. Deterministic and side-effect free.
/// </summary>
public static class ReconciliationSchedulePredictor
{
    /// <summary>Buffer used when history is too thin to learn from.</summary>
    public const int DefaultAvailabilityBufferDays = 1;

    /// <summary>
    /// Fewer than this many usable completion lags means the buffer falls back to
    /// DefaultAvailabilityBufferDays.
    /// </summary>
    private const int MinReconsForLearning = 3;
    /// <summary>
    /// Upper bound on the learned buffer, so one slow history cannot push the due date most of a
    /// month past the cycle end.
    /// </summary>
    private const int MaxAvailabilityBufferDays = 25;
    /// <summary>
    /// Lags above this are dropped before learning; a completion two months after the statement is
    /// treated as belonging to another cycle.
    /// </summary>
    private const int MaxRealTimeLagDays = 60;

    /// <summary>
    /// CycleDay = the month-independent "reconciliation day": the median of the recorded
    /// statement-end days (upper median for an even count). Because each version row's
    /// StatementDate is already pinned to the account's logical statement cycle, a few
    /// clamped or shifted days (short months, business-day moves) do not move it.
    ///
    /// AvailabilityBufferDays = how many days after the cycle-end day the statement
    /// actually becomes available, computed from observed
    /// (CompletedAt − StatementDate) lags. If history is thin, a small default is used.
    ///
    /// NextDueDate = (last StatementDate + 1 calendar month) + AvailabilityBufferDays,
    /// after applying the month-end rule for CycleDay in the target month. Clamping is
    /// on CycleDay (the stable reconciliation day), not on the raw (possibly already
    /// Feb-clamped) prior statement date.
    /// </summary>
    public static ReconciliationPrediction Predict(IReadOnlyList<CompletedReconciliation> completed)
    {
        // A null list throws here and an empty list throws below, so the median and the last-date
        // lookup always have at least one element.
        ArgumentNullException.ThrowIfNull(completed);
        if (completed.Count == 0)
        {
            throw new ArgumentException("At least one completed reconciliation is required.", nameof(completed));
        }

        // Sorting by StatementDate makes ordered[^1] the latest statement whatever the input
        // order.
        var ordered = completed.OrderBy(c => c.StatementDate).ToList();

        // The days are sorted on their own so the middle element is the median day, not the day of
        // the middle-dated statement.
        var days = ordered.Select(c => c.StatementDate.Day).OrderBy(d => d).ToList();
        // Count / 2 picks the upper median for an even count: days {15, 28, 30, 31} give index 2,
        // so cycleDay is 30.
        var cycleDay = days[days.Count / 2];
        var buffer = ComputeAvailabilityBufferDays(ordered);

        // Only the latest statement anchors the month; earlier rows feed only the cycle day and
        // the buffer.
        var last = ordered[^1].StatementDate;
        // The cycle advances monthly, so the next statement date falls on the
        // "month after the last statement's" month, capped at that month's length.
        var nextMonth = last.AddMonths(1);
        // Clamping to the target month's length keeps a cycle day of 31 from throwing in a 30-day
        // month or in February.
        var dim = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
        // Example: last 2024-01-31 with cycleDay 31 gives nextMonth 2024-02-29, dim 29, so
        // clampedDay is 29.
        var clampedDay = Math.Min(cycleDay, dim);

        var nextStatementDate = new DateOnly(nextMonth.Year, nextMonth.Month, clampedDay);
        // Example: next statement 2024-02-29 with buffer 3 gives a due date of 2024-03-03.
        var nextDueDate = nextStatementDate.AddDays(buffer);

        return new ReconciliationPrediction(nextDueDate, cycleDay, buffer);
    }

    private static int ComputeAvailabilityBufferDays(IReadOnlyList<CompletedReconciliation> completed)
    {
        // Observed real-world lags (days between when the statement cycle ended and
        // when the reconciliation was completed). Ignore implausible values (negative, or so
        // large the pending baseline must have drifted into a different cycle entirely).
        var lags = completed
            .Where(c => c.CompletedAt.HasValue)
            .Select(c => DateOnly.FromDateTime(c.CompletedAt!.Value).DayNumber - c.StatementDate.DayNumber)
            .Where(lag => lag >= 0 && lag <= MaxRealTimeLagDays)
            .OrderBy(lag => lag)
            .ToList();

        // Only lags that pass the range filter count, so many history rows with null or
        // implausible completion times still use the default.
        if (lags.Count < MinReconsForLearning)
        {
            // Not enough signal to learn a lag; fall back to a small, conservative
            // default so the predicted date is a hair after the cycle-end anchor.
            return DefaultAvailabilityBufferDays;
        }

        // Lower quartile: the lag by which the fastest quarter of reconciliations
        // had completed, so the prediction errs on the early side without being
        // dragged out to the worst-case trailing reconciliation. Clamped to a
        // sane range.
        var quartileIndex = (int)(lags.Count * 0.25);
        // Example: lags {2, 3, 5, 9, 14} give index (int)(5 * 0.25) = 1, so the buffer is 3.
        var buffer = lags[quartileIndex];

        // The lower bound of 1 means a same-day completion history still puts the due date a day
        // after the statement date.
        return Math.Clamp(buffer, 1, MaxAvailabilityBufferDays);
    }
}
