using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Per-settlement bank-match status for the reconciliation status table.</summary>
public record ReconciliationStatusDto
{
    /// <summary>The marketplace settlement identifier (e.g., Amazon settlement ID).</summary>
    public required string SettlementId { get; init; } = string.Empty;

    /// <summary>The bank account the deposit was received in.</summary>
    public required string AccountName { get; init; } = string.Empty;

    /// <summary>The marketplace platform.</summary>
    public required MarketplacePlatform Platform { get; init; }

    /// <summary>The date of the bank deposit, or null if unmatched.</summary>
    public DateOnly? DepositDate { get; init; }

    /// <summary>The net payout amount to the merchant.</summary>
    public decimal NetPayout { get; init; }

    /// <summary>True when a matching bank transaction has been identified.</summary>
    public bool IsMatched { get; init; }

    /// <summary>The internal settlement ID (GUID) for drill-through navigation.</summary>
    public required Guid SettlementEntityId { get; init; }
}
