using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Service for seeding default fee-to-GL mappings and transaction type mappings.
/// </summary>
public interface IDefaultFeeMappingSeeder
{
    /// <summary>
    /// Seeds default fee mappings and transaction type mappings for a platform.
    /// Called after chart of accounts setup.
    /// </summary>
    /// <param name="platform">Marketplace platform to seed mappings for.</param>
    /// <param name="ct">Cancellation token.</param>
    Task SeedAsync(MarketplacePlatform platform, CancellationToken ct = default);
}
