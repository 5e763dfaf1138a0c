/*
 * Immutable record describing a marketplace seller account; every property is init-only except
 * IsActive, which is derived from Status instead of being stored.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public record MarketplaceAccountDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = default!;
    public MarketplacePlatform Platform { get; init; }
    public string SellerId { get; init; } = default!;
    public string? StoreUrl { get; init; }
    public Guid ClearingAccountId { get; init; }
    public Guid? DefaultSalesAccountId { get; init; }
    public string CurrencyCode { get; init; } = default!;
    public bool IsMarketplaceFacilitator { get; init; }
    public MarketplaceAccountStatus Status { get; init; }
    /// <summary>
    /// Evaluated on each read, so it always matches Status; every status other than Active yields
    /// false.
    /// </summary>
    public bool IsActive => Status == MarketplaceAccountStatus.Active;
    public SyncStatus SyncStatus { get; init; }
    public DateTime? LastSyncAt { get; init; }
    public DateTime CreatedAt { get; init; }
}
