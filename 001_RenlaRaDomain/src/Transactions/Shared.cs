/*
 * Keeps per-category money totals over fixed periods, and records bulk recategorization runs along
 * with per-transaction snapshots of the category before and after each change. A run is built by
 * Create with provider and count totals, completed once with outcome counts, and can be reverted
 * once, only after it is completed. Each snapshot links back to its run through
 * RecategorizationRunId and to one transaction, storing the previous category, source, method,
 * confidence and splits next to the new values, and MarkReverted flags it as rolled back.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Transactions;

// ==================== CategoryAmountAggregate ====================
public record CategoryAmountAggregate
{
    /// <summary>
    /// Shared all-zero instance; because properties are init-only, callers derive changed totals
    /// with a `with` copy rather than mutating this one.
    /// </summary>
    public static CategoryAmountAggregate Empty { get; } = new();

    /// <summary>
    /// Every count and total starts at zero, so a category with no transactions matches Empty by
    /// record value equality.
    /// </summary>
    public int TransactionCount { get; init; } = 0;
    public decimal AllTime { get; init; } = 0;
    public decimal YearToDate { get; init; } = 0;
    public decimal ThisMonth { get; init; } = 0;
    public decimal LastMonth { get; init; } = 0;
    public decimal ThisQuarter { get; init; } = 0;
    public decimal LastQuarter { get; init; } = 0;
    public decimal Last30Days { get; init; } = 0;
    public decimal Last60Days { get; init; } = 0;
    public decimal Last90Days { get; init; } = 0;
}

// ==================== Recategorization ====================
public record RecategorizationRunId : GuidStronglyTypedId
{
    public RecategorizationRunId(Guid value) : base(value) { }
    /// <summary>
    /// New draws a random Guid, From wraps a given value unchanged, and Empty wraps Guid.Empty.
    /// </summary>
    public static RecategorizationRunId New() => new(Guid.NewGuid());
    public static RecategorizationRunId Empty => new(Guid.Empty);
    public static RecategorizationRunId From(Guid value) => new(value);
}

public record RecategorizationSnapshotId : GuidStronglyTypedId
{
    public RecategorizationSnapshotId(Guid value) : base(value) { }
    /// <summary>
    /// Same id pattern as RecategorizationRunId; the two are separate record types, so one cannot
    /// be passed where the other is expected.
    /// </summary>
    public static RecategorizationSnapshotId New() => new(Guid.NewGuid());
    public static RecategorizationSnapshotId Empty => new(Guid.Empty);
    public static RecategorizationSnapshotId From(Guid value) => new(value);
}

public class RecategorizationRun : AggregateRoot<RecategorizationRunId>
{
    public DateTime StartedAt { get; private set; }
    public DateTime? CompletedAt { get; private set; }
    /// <summary>
    /// Starts empty only for the parameterless constructor; the guarded constructor rejects null or
    /// blank values.
    /// </summary>
    public string ProvidersUsed { get; private set; } = string.Empty;
    public int TotalTransactions { get; private set; }
    public int TotalPayeeGroups { get; private set; }
    public int ChangedCount { get; private set; }
    public int AmazonMatchedCount { get; private set; }
    public int ConflictCount { get; private set; }
    public int UnanimousCount { get; private set; }
    public int MajorityCount { get; private set; }
    public int UserResolvedCount { get; private set; }
    public bool IsReverted { get; private set; }
    public DateTime? RevertedAt { get; private set; }

    /// <summary>
    /// Leaves every property at its default; being private, code outside the class gets a run only
    /// through Create.
    /// </summary>
    private RecategorizationRun() { }

    private RecategorizationRun(
        RecategorizationRunId id,
        string providersUsed,
        int totalTransactions,
        int totalPayeeGroups) : base(id)
    {
        // The guard calls run before any assignment, so bad input leaves no partly built run.
        Guard.NotNullOrWhiteSpace(providersUsed, nameof(providersUsed));
        Guard.Require(totalTransactions >= 0, "Total transactions cannot be negative.");

        // The start time comes from the UTC clock here, not from the caller, so every run is
        // stamped at creation.
        StartedAt = DateTime.UtcNow;
        ProvidersUsed = providersUsed;
        TotalTransactions = totalTransactions;
        TotalPayeeGroups = totalPayeeGroups;
    }

    public static RecategorizationRun Create(string providersUsed, int totalTransactions, int totalPayeeGroups)
    {
        return new RecategorizationRun(RecategorizationRunId.New(), providersUsed, totalTransactions, totalPayeeGroups);
    }

    public void Complete(
        int changedCount,
        int amazonMatchedCount,
        int conflictCount,
        int unanimousCount,
        int majorityCount,
        int userResolvedCount)
    {
        // CompletedAt doubles as the completed flag: a second Complete fails here before any count
        // is overwritten.
        Guard.Require(!CompletedAt.HasValue, "Run is already completed.");
        Guard.Require(changedCount >= 0, "Changed count cannot be negative.");

        CompletedAt = DateTime.UtcNow;
        ChangedCount = changedCount;
        AmazonMatchedCount = amazonMatchedCount;
        ConflictCount = conflictCount;
        UnanimousCount = unanimousCount;
        MajorityCount = majorityCount;
        UserResolvedCount = userResolvedCount;

        // The version is bumped only after all fields are set, once per successful transition.
        IncrementVersion();
    }

    public void Revert()
    {
        // Order matters: Create then Revert fails on this check, and Create, Complete, Revert,
        // Revert fails on the second Revert at the next check.
        Guard.Require(CompletedAt.HasValue, "Cannot revert a run that has not completed.");
        Guard.Require(!IsReverted, "Run has already been reverted.");

        IsReverted = true;
        RevertedAt = DateTime.UtcNow;
        IncrementVersion();
    }

    public bool IsCompleted => CompletedAt.HasValue;
    /// <summary>
    /// Mirrors exactly the two checks in Revert, so testing it first predicts whether Revert will
    /// pass.
    /// </summary>
    public bool CanRevert => IsCompleted && !IsReverted;
}

public class RecategorizationSnapshot : Entity<RecategorizationSnapshotId>
{
    public RecategorizationRunId RunId { get; private set; }
    public TransactionId TransactionId { get; private set; }
    public CategoryId? PreviousCategoryId { get; private set; }
    public CategorySource PreviousCategorySource { get; private set; }
    public string? PreviousCategoryMethod { get; private set; }
    public decimal? PreviousConfidence { get; private set; }
    /// <summary>
    /// HadSplits tells whether the transaction had splits before the change; PreviousSplitsJson
    /// holds those splits as text.
    /// </summary>
    public bool HadSplits { get; private set; }
    public string? PreviousSplitsJson { get; private set; }
    public CategoryId? NewCategoryId { get; private set; }
    public string? NewCategoryMethod { get; private set; }
    public decimal? NewConfidence { get; private set; }
    public string? ConsensusDetails { get; private set; }
    public bool IsAmazonMatch { get; private set; }
    public bool WasReverted { get; private set; }

    private RecategorizationSnapshot() { }

    private RecategorizationSnapshot(
        RecategorizationSnapshotId id,
        RecategorizationRunId runId,
        TransactionId transactionId,
        CategoryId? previousCategoryId,
        CategorySource previousCategorySource,
        string? previousCategoryMethod,
        decimal? previousConfidence,
        bool hadSplits,
        string? previousSplitsJson,
        CategoryId? newCategoryId,
        string? newCategoryMethod,
        decimal? newConfidence,
        string? consensusDetails,
        bool isAmazonMatch) : base(id)
    {
        // Only the run and transaction ids are checked; every previous and new category value may
        // be null.
        Guard.NotNull(runId, nameof(runId));
        Guard.NotNull(transactionId, nameof(transactionId));

        RunId = runId;
        TransactionId = transactionId;
        PreviousCategoryId = previousCategoryId;
        PreviousCategorySource = previousCategorySource;
        PreviousCategoryMethod = previousCategoryMethod;
        PreviousConfidence = previousConfidence;
        HadSplits = hadSplits;
        PreviousSplitsJson = previousSplitsJson;
        NewCategoryId = newCategoryId;
        NewCategoryMethod = newCategoryMethod;
        NewConfidence = newConfidence;
        ConsensusDetails = consensusDetails;
        IsAmazonMatch = isAmazonMatch;
    }

    /// <summary>
    /// Assigns a fresh snapshot id and passes every other argument through as given.
    /// </summary>
    public static RecategorizationSnapshot Create(
        RecategorizationRunId runId,
        TransactionId transactionId,
        CategoryId? previousCategoryId,
        CategorySource previousCategorySource,
        string? previousCategoryMethod,
        decimal? previousConfidence,
        bool hadSplits,
        string? previousSplitsJson,
        CategoryId? newCategoryId,
        string? newCategoryMethod,
        decimal? newConfidence,
        string? consensusDetails,
        bool isAmazonMatch)
    {
        return new RecategorizationSnapshot(
            RecategorizationSnapshotId.New(),
            runId,
            transactionId,
            previousCategoryId,
            previousCategorySource,
            previousCategoryMethod,
            previousConfidence,
            hadSplits,
            previousSplitsJson,
            newCategoryId,
            newCategoryMethod,
            newConfidence,
            consensusDetails,
            isAmazonMatch);
    }

    public void MarkReverted()
    {
        // One-way flag: a second call fails, and the modified timestamp is touched only when the
        // flag actually changes.
        Guard.Require(!WasReverted, "Snapshot has already been reverted.");
        WasReverted = true;
        UpdateModifiedTimestamp();
    }
}
