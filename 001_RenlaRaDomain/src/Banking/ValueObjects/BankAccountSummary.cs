using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking.ValueObjects;

/// <summary>
/// What the banking screen shows for one account: its balance, the downloaded transactions
/// waiting for review and how the account stands with its bank connection.
/// </summary>
public sealed record BankAccountSummary : ValueObject
{
    private BankAccountSummary() { }

    public AccountId AccountId { get; private init; } = null!;
    public string Name { get; private init; } = string.Empty;
    public Money Balance { get; private init; } = Money.Zero();
    public int PendingCount { get; private init; }
    public Money PendingAmount { get; private init; } = Money.Zero();
    /// <summary>Transactions still waiting for a category.</summary>
    public int UncategorizedCount { get; private init; }
    public DateOnly? LastReconciledDate { get; private init; }
    /// <summary>Null here; the banking screen takes the sync time from the linked bank account.</summary>
    public DateTime? LastSyncedAt { get; private init; }
    public BankSyncStatus SyncStatus { get; private init; }

    public bool HasPendingTransactions => PendingCount > 0;

    public static BankAccountSummary Create(
        AccountId accountId,
        string accountName,
        Money balance,
        int pendingTransactionCount,
        Money pendingTransactionAmount,
        int forReviewCount,
        DateOnly? lastReconciledDate,
        BankSyncStatus syncStatus) => new()
    {
        AccountId = accountId,
        Name = accountName,
        Balance = balance,
        PendingCount = pendingTransactionCount,
        PendingAmount = pendingTransactionAmount,
        UncategorizedCount = forReviewCount,
        LastReconciledDate = lastReconciledDate,
        SyncStatus = syncStatus
    };
}
