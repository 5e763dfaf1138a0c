/*
 * Init-only record describing one transaction for reconciliation: its dates, payee, amount,
 * category and memo, plus cleared, reconciled and transfer flags.
 */
namespace RenlaRa.Application.Reconciliation.DTOs;

public record ReconciliationTransactionDto
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public DateOnly? ClearedDate { get; init; }
    /// <summary>
    /// Payee, CategoryName and Status have no initializer and stay null unless set at construction.
    /// </summary>
    public string Payee { get; init; }
    public string? PayeeOriginalName { get; init; }
    public decimal Amount { get; init; }
    public string CategoryName { get; init; }
    public string? Memo { get; init; }
    public string? TransactionType { get; init; }
    public string? CheckNumber { get; init; }
    public string Status { get; init; }
    public bool IsCleared { get; init; }
    public bool IsReconciled { get; init; }
    public bool IsTransfer { get; init; }
    /// <summary>
    /// Nullable, and the record does not require it to be set when IsTransfer is true.
    /// </summary>
    public Guid? TransferPairId { get; init; }
}
