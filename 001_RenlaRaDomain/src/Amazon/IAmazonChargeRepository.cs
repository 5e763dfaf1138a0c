/*
 * Declares storage for AmazonCharge records and the orders under them; the WithOrders reads are
 * the ones named for the Orders collection. Add, Update and Delete return no task, unlike the
 * query methods.
 */
namespace RenlaRa.Domain.Amazon;

public interface IAmazonChargeRepository
{
    Task<AmazonCharge?> GetByIdAsync(AmazonChargeId id, CancellationToken ct = default);
    Task<AmazonCharge?> GetByIdWithOrdersAsync(AmazonChargeId id, CancellationToken ct = default);
    Task<AmazonCharge?> GetByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default);
    /// <summary>
    /// Takes a partial identifier and returns a single charge or null, even if several stored
    /// identifiers share that prefix.
    /// </summary>
    Task<AmazonCharge?> GetByChargeIdentifierStartsWithAsync(string partialId, CancellationToken ct = default);
    Task<AmazonCharge?> GetByChargeIdentifierWithOrdersAsync(string chargeIdentifier, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonCharge>> GetUnmatchedAsync(CancellationToken ct = default);
    Task<IReadOnlyList<AmazonCharge>> GetByDateRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default);
    /// <summary>
    /// Amount and tolerance are decimals; AmazonCharge.DateCharged is stored as an MMDDYYYY string,
    /// while this range is passed as DateOnly values.
    /// </summary>
    Task<IReadOnlyList<AmazonCharge>> GetByAmountAndDateRangeWithOrdersAsync(decimal amount, decimal amountTolerance, DateOnly startDate, DateOnly endDate, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonCharge>> GetAllWithOrdersAsync(int limit = 1000, CancellationToken ct = default);
    Task<bool> ExistsByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default);
    Task<DateTime?> GetLastSyncTimeAsync(CancellationToken ct = default);
    Task<decimal> GetTotalAmountAsync(CancellationToken ct = default);
    Task<(int, int)> GetMatchCountsAsync(CancellationToken ct = default);
    void Add(AmazonCharge charge);
    void Update(AmazonCharge charge);
    void Delete(AmazonCharge charge);
}
