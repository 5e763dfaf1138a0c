/*
 * Holds the input for creating a transaction as a record whose properties are all init-only, with
 * the date and amount plus optional category, business, split, transfer, import, bank-sync and tag
 * data.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.DTOs;

public record CreateTransactionRequest
{
    public Guid AccountId { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    public string? Payee { get; init; }
    public Guid? CategoryId { get; init; }
    public string? Memo { get; init; }
    public string? CheckNumber { get; init; }
    public string? Reference { get; init; }
    /// <summary>
    /// Defaults to Personal when the caller sets no business type.
    /// </summary>
    public BusinessType BusinessType { get; init; } = BusinessType.Personal;
    public Guid? BusinessId { get; init; }
    public decimal? BusinessPortion { get; init; }
    public List<CreateSplitRequest>? Splits { get; init; }
    /// <summary>
    /// Defaults to true, so a caller must set it to false explicitly.
    /// </summary>
    public bool AutoCategorize { get; init; } = true;
    public TransactionStatus? Status { get; init; }

    // Transfer fields
    public Guid? TransferAccountId { get; init; }

    // Import tracking fields
    public string? ImportId { get; init; }
    public string? ImportSource { get; init; }

    // Bank-sync fields
    public Guid? LinkedAccountId { get; init; }
    public string? ExternalTransactionId { get; init; }
    public string? PlaidCategory { get; init; }
    /// <summary>
    /// Plain bool rather than nullable, so it reads false when not supplied.
    /// </summary>
    public bool IsBankPending { get; init; }

    // Tags
    public IReadOnlyList<string>? TagNames { get; init; }
}
