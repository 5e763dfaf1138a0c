/*
 * Immutable record that carries one transaction's data, including its splits, suggestion,
 * bank-sync matching and transfer-pairing values, as init-only properties. It also derives expense
 * or income flags from the sign of Amount.
 */
namespace RenlaRa.Application.Transactions.DTOs;

/// <summary>
/// Record equality compares the backing fields, so two instances sharing the same Splits reference
/// compare equal, while equal but separate lists do not.
/// </summary>
public record TransactionDto
{
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    public string AccountName { get; init; }
    public DateOnly Date { get; init; }
    public DateOnly? PostDate { get; init; }
    public decimal Amount { get; init; }
    public string CurrencyCode { get; init; }
    public string? PayeeDisplayName { get; init; }
    public string? PayeeOriginalName { get; init; }
    public Guid? PayeeId { get; init; }
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public string? CategoryFullPath { get; init; }
    public string? Memo { get; init; }
    public string? CheckNumber { get; init; }
    public string? Reference { get; init; }
    public string Status { get; init; }
    public string? BusinessType { get; init; }
    public decimal? BusinessPortion { get; init; }
    public Guid? BusinessId { get; init; }
    public bool IsSplit { get; init; }
    public IReadOnlyList<TransactionSplitDto> Splits { get; init; }
    public AISuggestionDto? AISuggestion { get; init; }
    public string? ImportSource { get; init; }
    public DateTime? ImportedAt { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
    // ── Sync reconciliation fields ──
    public Guid? LinkedAccountId { get; init; }
    public string? ExternalTransactionId { get; init; }
    public string? PlaidCategory { get; init; }
    public bool IsBankPending { get; init; }
    public DateTime? ProcessedAt { get; init; }
    public int? MatchConfidencePercent { get; init; }
    public string? MatchType { get; init; }
    public string? MatchReason { get; init; }
    public Guid? MatchedToTransactionId { get; init; }
    // ── Transfer linking fields ──
    public bool IsTransfer { get; init; }
    public Guid? TransferPairId { get; init; }
    public string? TransferAccountName { get; init; }

    /// <summary>
    /// The sign of Amount decides the direction: -12.50 gives IsExpense true, 30.00 gives IsIncome
    /// true, and zero makes both false. These computed properties have no backing fields, so they
    /// take no part in record equality.
    /// </summary>
    public bool IsExpense => Amount < 0;
    public bool IsIncome => Amount > 0;
}
