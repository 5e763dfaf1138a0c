/*
 * Declares storage for property valuations tied to an account: lookup by id, all valuations of an
 * account, the latest one, a list filtered by valuation method, plus add and delete; no update is
 * declared.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.RealEstate;

public interface IPropertyValuationRepository
{
    /// <summary>
    /// Unlike the invoicing repositories, the lookup by id returns a nullable result.
    /// </summary>
    Task<PropertyValuation?> GetByIdAsync(PropertyValuationId id, CancellationToken ct = default);
    Task<IReadOnlyList<PropertyValuation>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default);
    Task<PropertyValuation?> GetLatestByAccountAsync(AccountId accountId, CancellationToken ct = default);
    Task<IReadOnlyList<PropertyValuation>> GetLatestByMethodAsync(AccountId accountId, ValuationMethod method, CancellationToken ct = default);
    Task AddAsync(PropertyValuation valuation, CancellationToken ct = default);
    Task DeleteAsync(PropertyValuation valuation, CancellationToken ct = default);
}
