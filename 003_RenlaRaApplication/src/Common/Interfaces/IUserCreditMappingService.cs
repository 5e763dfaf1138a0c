using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for mapping between global user credentials and platform-specific user codes.
/// </summary>
public interface IUserCreditMappingService
{
    /// <summary>
    /// Gets all credit mappings for the current user.
    /// </summary>
    Task<IReadOnlyList<UserCreditMapping>> GetMappingsAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets the expected credit for a platform from a combined settlement.
    /// </summary>
    /// <param name="platform">Marketplace platform.</param>
    /// <param name="userCode">User code from settlement (e.g., "CPP_A", "Username1").</param>
    /// <returns>Expected credit amount, or null if not mapped.</returns>
    Task<decimal?> GetExpectedCreditAsync(MarketplacePlatform platform, string userCode, CancellationToken ct = default);

    /// <summary>
    /// Validates credit allocations against mapped platform credits.
    /// </summary>
    /// <param name="allocations">User-specified credit allocations.</param>
    /// <returns>Validity and any discrepancies.</returns>
    Task<CreditValidationResult> ValidateAllocationsAsync(
        IReadOnlyList<CreditAllocation> allocations,
        CancellationToken ct = default);

    /// <summary>
    /// Saves or updates a credit mapping.
    /// </summary>
    /// <param name="platform">Marketplace platform.</param>
    /// <param name="userCode">User code from platform.</param>
    /// <param name="creditPercentage">Percentage of total settlement.</param>
    /// <param name="creditAmount">Dollar amount (if fixed amount mode).</param>
    Task<UserCreditMapping> SaveMappingAsync(
        MarketplacePlatform platform,
        string userCode,
        decimal creditPercentage,
        decimal? creditAmount = null,
        CancellationToken ct = default);

    /// <summary>
    /// Deletes a credit mapping.
    /// </summary>
    Task DeleteMappingAsync(Guid mappingId, CancellationToken ct = default);
}

/// <summary>
/// Credit allocation for validation.
/// </summary>
/// <param name="Platform">Marketplace platform.</param>
/// <param name="CreditAmount">User-specified credit amount.</param>
public record CreditAllocation(
    MarketplacePlatform Platform,
    decimal CreditAmount);

/// <summary>
/// Result of credit allocation validation.
/// </summary>
/// <param name="IsValid">Whether allocations are valid.</param>
/// <param name="Discrepancy">Difference between allocated and expected (positive = over-allocated).</param>
/// <param name="Message">Human-readable validation message.</param>
public record CreditValidationResult(
    bool IsValid,
    decimal Discrepancy,
    string? Message = null);
