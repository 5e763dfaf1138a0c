/*
 * Holds one recurring payment pattern found in an account's transaction history, with its amount,
 * cadence, confidence and the transactions that matched it. Create builds a new pattern in
 * PendingReview. Later detection runs refresh it through UpdateFromDetection, which also promotes
 * Inactive or PendingReview patterns to Active. The user-facing methods move Status among Active,
 * Inactive, Paused, Cancelled and Dismissed, and Dismissed blocks pause, cancel and deactivate.
 * PredictNextDate recomputes NextExpectedDate whenever the last-seen date is set, and the computed
 * properties compare that date with the local date.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Subscriptions;

/// <summary>
/// Strongly-typed identifier for DetectedSubscription aggregate.
/// </summary>
public record DetectedSubscriptionId : GuidStronglyTypedId
{
    public DetectedSubscriptionId(Guid value) : base(value) { }
    public static DetectedSubscriptionId New() => new(Guid.NewGuid());
    public static DetectedSubscriptionId Empty => new(Guid.Empty);
    public static DetectedSubscriptionId From(Guid value) => new(value);
}

/// <summary>
/// Recurring subscription detected from transaction history.
/// </summary>
public class DetectedSubscription : AggregateRoot<DetectedSubscriptionId>
{
    public string PayeeName { get; private set; } = null!;

    /// <summary>Original bank descriptor as it appeared on the statement (e.g., "AMAZON PRIME*123 AMZN.COM/BILLWA"). Preserved before any user rename.</summary>
    public string? RawPayeeName { get; private set; }

    /// <summary>True when the user has manually renamed this subscription's payee.</summary>
    public bool IsPayeeUserEdited { get; private set; }
    public AccountId AccountId { get; private set; } = null!;
    public Money Amount { get; private set; } = null!;
    /// <summary>
    /// Not checked against Amount; Create and UpdateFromDetection only require zero or more, and
    /// UpdateFromDetection resets it to 0 when the argument is omitted.
    /// </summary>
    public decimal AmountVariance { get; private set; }
    public bool IsVariableAmount { get; private set; }
    public ScheduleFrequency Frequency { get; private set; }
    /// <summary>
    /// Required to be positive by the constructor, and used for the next-date prediction only when
    /// Frequency matches none of the named cadences.
    /// </summary>
    public int AverageIntervalDays { get; private set; }
    public DateOnly FirstSeenDate { get; private set; }
    public DateOnly LastSeenDate { get; private set; }
    public DateOnly NextExpectedDate { get; private set; }
    public int OccurrenceCount { get; private set; }
    public decimal ConfidenceScore { get; private set; }
    public SubscriptionStatus Status { get; private set; }
    public CategoryId? CategoryId { get; private set; }
    public bool IsBusiness { get; private set; }
    public DateTime LastDetectionRun { get; private set; }
    /// <summary>
    /// Holds at least two ids once construction or an update completes; UpdateFromDetection
    /// replaces the whole list rather than merging into it.
    /// </summary>
    private readonly List<TransactionId> _matchingTransactionIds = [];
    public IReadOnlyList<TransactionId> MatchingTransactionIds => _matchingTransactionIds.AsReadOnly();

    private DetectedSubscription() { }

    private DetectedSubscription(
        DetectedSubscriptionId id,
        string payeeName,
        AccountId accountId,
        Money amount,
        ScheduleFrequency frequency,
        int averageIntervalDays,
        DateOnly firstSeenDate,
        DateOnly lastSeenDate,
        int occurrenceCount,
        decimal confidenceScore,
        IEnumerable<TransactionId> matchingTransactionIds,
        string? rawPayeeName = null)
        : base(id)
    {
        // These guards sit in the constructor, so every path to a new instance enforces them; the
        // occurrence count and the number of matching ids are checked separately and need not
        // agree.
        Guard.NotNullOrWhiteSpace(payeeName, nameof(payeeName));
        Guard.NotNull(accountId, nameof(accountId));
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(averageIntervalDays > 0, "Average interval must be positive.");
        Guard.Require(occurrenceCount >= 2, "At least 2 occurrences required.");
        Guard.Require(confidenceScore >= 0 && confidenceScore <= 1, "Confidence must be between 0 and 1.");

        PayeeName = payeeName;
        RawPayeeName = rawPayeeName;
        AccountId = accountId;
        Amount = amount;
        Frequency = frequency;
        AverageIntervalDays = averageIntervalDays;
        FirstSeenDate = firstSeenDate;
        LastSeenDate = lastSeenDate;
        // Example: last seen on 31 January with Monthly frequency predicts the last day of
        // February, because AddMonths clamps to the end of a shorter month.
        NextExpectedDate = PredictNextDate(lastSeenDate, frequency, averageIntervalDays);
        OccurrenceCount = occurrenceCount;
        ConfidenceScore = confidenceScore;
        // New detections start in PendingReview and become Active only through
        // ConfirmAsSubscription or a later UpdateFromDetection.
        Status = SubscriptionStatus.PendingReview;
        LastDetectionRun = DateTime.UtcNow;

        // A null sequence becomes an empty list and then fails the two-id check, so null is
        // rejected by the same rule as a short list.
        var ids = matchingTransactionIds?.ToList() ?? [];
        Guard.Require(ids.Count >= 2, "At least 2 matching transactions required.");
        _matchingTransactionIds.AddRange(ids);
    }

    public static DetectedSubscription Create(
        string payeeName,
        AccountId accountId,
        Money amount,
        ScheduleFrequency frequency,
        int averageIntervalDays,
        DateOnly firstSeenDate,
        DateOnly lastSeenDate,
        int occurrenceCount,
        decimal confidenceScore,
        IEnumerable<TransactionId> matchingTransactionIds,
        bool isVariableAmount = false,
        decimal amountVariance = 0m,
        CategoryId? categoryId = null,
        bool isBusiness = false,
        string? rawPayeeName = null)
    {
        Guard.Require(amountVariance >= 0, "Amount variance cannot be negative.");

        // The optional fields are set in an initializer after the constructor's guards have run,
        // which the private setters allow inside the class.
        return new DetectedSubscription(
            DetectedSubscriptionId.New(), payeeName, accountId, amount, frequency,
            averageIntervalDays, firstSeenDate, lastSeenDate, occurrenceCount,
            confidenceScore, matchingTransactionIds, rawPayeeName)
        {
            IsVariableAmount = isVariableAmount,
            AmountVariance = amountVariance,
            CategoryId = categoryId,
            IsBusiness = isBusiness
        };
    }

    public void UpdateFromDetection(
        Money amount,
        DateOnly lastSeenDate,
        int occurrenceCount,
        decimal confidenceScore,
        int averageIntervalDays,
        IEnumerable<TransactionId> matchingTransactionIds,
        decimal amountVariance = 0m,
        CategoryId? categoryId = null,
        bool isBusiness = false)
    {
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(occurrenceCount >= 2, "At least 2 occurrences required.");
        Guard.Require(confidenceScore >= 0 && confidenceScore <= 1, "Confidence must be between 0 and 1.");
        Guard.Require(amountVariance >= 0, "Amount variance cannot be negative.");

        // Frequency is not a parameter, so the existing cadence is kept and only the new interval
        // feeds PredictNextDate.
        Amount = amount;
        LastSeenDate = lastSeenDate;
        NextExpectedDate = PredictNextDate(lastSeenDate, Frequency, averageIntervalDays);
        OccurrenceCount = occurrenceCount;
        ConfidenceScore = confidenceScore;
        AverageIntervalDays = averageIntervalDays;
        AmountVariance = amountVariance;
        // Optional arguments overwrite rather than keep existing values: omitting categoryId or
        // isBusiness resets them to null and false.
        CategoryId = categoryId;
        IsBusiness = isBusiness;
        LastDetectionRun = DateTime.UtcNow;

        _matchingTransactionIds.Clear();
        var ids = matchingTransactionIds?.ToList() ?? [];
        Guard.Require(ids.Count >= 2, "At least 2 matching transactions required.");
        _matchingTransactionIds.AddRange(ids);

        // Only Inactive and PendingReview are promoted; any other status, such as Paused,
        // Cancelled or Dismissed, stays as it is when new matches arrive.
        if (Status == SubscriptionStatus.Inactive || Status == SubscriptionStatus.PendingReview)
        {
            Status = SubscriptionStatus.Active;
        }

        IncrementVersion();
    }

    public void Dismiss()
    {
        if (Status == SubscriptionStatus.Dismissed) return;
        Status = SubscriptionStatus.Dismissed;
        IncrementVersion();
    }

    public void MarkAsPaused()
    {
        // A dismissed subscription cannot be paused. The call returns silently rather than
        // throwing, unlike Deactivate.
        if (Status == SubscriptionStatus.Dismissed) return;
        Status = SubscriptionStatus.Paused;
        IncrementVersion();
    }

    public void MarkAsCancelled()
    {
        if (Status == SubscriptionStatus.Dismissed) return;
        Status = SubscriptionStatus.Cancelled;
        IncrementVersion();
    }

    /// <summary>
    /// Updates only the timestamp and, unlike the other mutators, does not call IncrementVersion.
    /// </summary>
    public void TouchDetectionRun()
    {
        LastDetectionRun = DateTime.UtcNow;
    }

    /// <summary>
    /// Deactivates the subscription. It remains restorable through <see cref="Reactivate"/>.
    /// </summary>
    public void Deactivate()
    {
        if (Status == SubscriptionStatus.Dismissed)
            throw new InvalidOperationException("Cannot deactivate a dismissed subscription.");
        Status = SubscriptionStatus.Inactive;
        IncrementVersion();
    }

    /// <summary>
    /// Reactivates a soft-deactivated subscription.
    /// Can only undo a user-triggered deactivation (restore), not automatic dismissal.
    /// </summary>
    public void Reactivate()
    {
        // Any status other than Inactive throws, so Paused, Cancelled, PendingReview and Active
        // cannot be reactivated.
        if (Status != SubscriptionStatus.Inactive)
            throw new InvalidOperationException("Only inactive subscriptions can be reactivated.");
        Status = SubscriptionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Confirms a pending-review subscription as an active subscription.
    /// Only allowed when Status == PendingReview.
    /// </summary>
    public void ConfirmAsSubscription()
    {
        if (Status != SubscriptionStatus.PendingReview)
            throw new InvalidOperationException("Only pending-review subscriptions can be confirmed.");
        Status = SubscriptionStatus.Active;
        IncrementVersion();
    }

    /// <summary>
    /// Renames the display payee name. Preserves the original bank descriptor in <see cref="RawPayeeName"/>
    /// the first time an edit is made.
    /// </summary>
    public void RenamePayee(string newName)
    {
        Guard.NotNullOrWhiteSpace(newName, nameof(newName));
        // ??= copies the current name only while no raw name exists, so renaming "PAYEE*01" to
        // "Gym" and then to "Fitness" leaves RawPayeeName as "PAYEE*01"; a raw name given at
        // creation is kept likewise.
        RawPayeeName ??= PayeeName;
        PayeeName = newName;
        IsPayeeUserEdited = true;
        IncrementVersion();
    }

    /// <summary>
    /// Compares against the local date from DateTime.Today, while LastDetectionRun is stored in
    /// UTC; statuses other than Active are never overdue.
    /// </summary>
    public bool IsOverdue => Status == SubscriptionStatus.Active && NextExpectedDate < DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// The result is negative once the expected date has passed. With a next date of 10 March,
    /// today being 7 March gives 3 and today being 12 March gives -2.
    /// </summary>
    public int DaysUntilNext => NextExpectedDate.DayNumber - DateOnly.FromDateTime(DateTime.Today).DayNumber;

    /// <summary>
    /// Scales Amount to a per-month figure. Daily uses 30 days, a Weekly 10.00 becomes 10.00 × 52 /
    /// 12 ≈ 43.33, and an Annually 120.00 becomes 10.00. Unrecognised cadences return the amount
    /// unchanged.
    /// </summary>
    public decimal MonthlyEquivalent => Frequency switch
    {
        ScheduleFrequency.Daily => Amount.Amount * 30m,
        ScheduleFrequency.Weekly => Amount.Amount * 52 / 12m,
        ScheduleFrequency.BiWeekly => Amount.Amount * 26 / 12m,
        ScheduleFrequency.Monthly => Amount.Amount,
        ScheduleFrequency.Quarterly => Amount.Amount / 3m,
        ScheduleFrequency.Annually => Amount.Amount / 12m,
        _ => Amount.Amount
    };

    /// <summary>
    /// Named cadences use calendar arithmetic and ignore avgIntervalDays. Any other value adds the
    /// average interval, so 45 days after 1 March gives 15 April.
    /// </summary>
    private static DateOnly PredictNextDate(DateOnly lastSeen, ScheduleFrequency frequency, int avgIntervalDays)
        => frequency switch
        {
            ScheduleFrequency.Daily => lastSeen.AddDays(1),
            ScheduleFrequency.Weekly => lastSeen.AddDays(7),
            ScheduleFrequency.BiWeekly => lastSeen.AddDays(14),
            ScheduleFrequency.Monthly => lastSeen.AddMonths(1),
            ScheduleFrequency.Quarterly => lastSeen.AddMonths(3),
            ScheduleFrequency.Annually => lastSeen.AddYears(1),
            _ => lastSeen.AddDays(avgIntervalDays)
        };
}
