/*
 * Holds one transaction row as an immutable record, with properties settable only during object
 * initialization. It carries payee, category, status, transfer, import and tag details, plus a
 * nested list of TransactionSplitDto parts. Record equality compares the list properties by
 * reference, not by their contents.
 */
namespace RenlaRa.Application.Transactions.DTOs;

public record TransactionListItemDto
{
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// null! only silences nullable warnings, so this string and the other null! strings stay null
    /// at runtime unless the creator sets them.
    /// </summary>
    public string PayeeDisplayName { get; init; } = null!;
    public string PayeeOriginalName { get; init; } = null!;
    public Guid? CategoryId { get; init; }
    public string CategoryName { get; init; } = null!;
    public string CategoryType { get; init; } = null!;
    public string CategoryUsageType { get; init; } = null!;
    public string CategorySource { get; init; } = null!;
    public string CategoryMethod { get; init; } = null!;
    public decimal? CategoryConfidence { get; init; }
    public string Status { get; init; } = null!;
    public string BusinessType { get; init; } = null!;
    public bool IsSplit { get; init; }
    /// <summary>
    /// Unlike TagIds and TagNames, Splits has no empty default, so it is null unless set.
    /// </summary>
    public IReadOnlyList<TransactionSplitDto> Splits { get; init; } = null!;
    public bool HasAISuggestion { get; init; }
    public decimal? RunningBalance { get; init; }
    public string CheckNumber { get; init; } = null!;
    public string Reference { get; init; } = null!;
    public bool IsTransfer { get; init; }
    public Guid? TransferPairId { get; init; }
    public Guid? TransferAccountId { get; init; }
    public string TransferAccountName { get; init; } = null!;
    public bool HasBrokenTransferLink { get; init; }
    public bool IsImported { get; init; }
    public string ImportSource { get; init; } = null!;
    public string Memo { get; init; } = null!;
    public IReadOnlyList<Guid> TagIds { get; init; } = [];
    public IReadOnlyList<string> TagNames { get; init; } = [];
    public int AttachmentCount { get; init; }
    public DateTime CreatedAt { get; init; }
}
