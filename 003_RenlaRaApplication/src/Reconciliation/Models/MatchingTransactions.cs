namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>A statement line as the matching engine sees it.</summary>
public record MatchingStatementTransaction
{
    /// <summary>Zero-based position in ReconciliationMatchingRequest.StatementTransactions.</summary>
    public int Index { get; init; }
    public DateOnly Date { get; init; }
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    /// <summary>Check or reference number found in the description, if any.</summary>
    public string? ReferenceNumber { get; init; }
}

/// <summary>A register transaction as the matching engine sees it.</summary>
public record MatchingRegisterTransaction
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    public string Payee { get; init; } = string.Empty;
    public string? CheckNumber { get; init; }
    public bool IsCheck { get; init; }
    public bool IsOutstanding { get; init; }
}
