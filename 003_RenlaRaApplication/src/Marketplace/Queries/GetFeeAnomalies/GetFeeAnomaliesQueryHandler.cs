/*
 * Flags settlements from the last twelve months whose fee-to-sales ratio is unusually high for
 * their platform. It loads settlements with lines and all marketplace accounts, optionally narrows
 * to one platform, and groups settlements by their account's platform. Within each group it
 * computes each settlement's fee ratio, then the mean and population standard deviation. Any ratio
 * above the mean plus two standard deviations is reported as a FeeAnomalyDto, and platforms with
 * fewer than five usable settlements are skipped.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeAnomalies;

public class GetFeeAnomaliesQueryHandler : IRequestHandler<GetFeeAnomaliesQuery, GetFeeAnomaliesResult>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ILogger<GetFeeAnomaliesQueryHandler> _logger;

    public GetFeeAnomaliesQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ILogger<GetFeeAnomaliesQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _logger = logger;
    }

    public async Task<GetFeeAnomaliesResult> Handle(GetFeeAnomaliesQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Fetching fee anomalies, Platform: {Platform}", request.Platform);

        // The window runs from the same day twelve months back up to today, using the server's
        // local date.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var twelveMonthsAgo = today.AddMonths(-12);

        var allSettlements = (await _settlementRepository.GetAllByDateRangeAsync(twelveMonthsAgo, today, includeLines: true, cancellationToken)).ToList();

        var allAccounts = (await _marketplaceAccountRepository.GetAllAsync(cancellationToken)).ToList();
        // ToDictionary throws if two accounts share an id. The lookup both drops settlements with
        // no known account and supplies each settlement's platform.
        var accountLookup = allAccounts.ToDictionary(a => a.Id);

        if (request.Platform.HasValue)
        {
            var platformAccountIds = allAccounts
                .Where(a => a.Platform == request.Platform.Value)
                .Select(a => a.Id)
                .ToHashSet();

            allSettlements = allSettlements.Where(s => platformAccountIds.Contains(s.MarketplaceAccountId)).ToList();
        }

        // Settlements whose account is missing from the lookup are removed before grouping, so the
        // indexer in GroupBy never misses.
        var byPlatform = allSettlements
            .Where(s => accountLookup.ContainsKey(s.MarketplaceAccountId))
            .GroupBy(s => accountLookup[s.MarketplaceAccountId].Platform);

        var anomalies = new List<DTOs.FeeAnomalyDto>();

        foreach (var platformGroup in byPlatform)
        {
            var settlements = platformGroup.ToList();
            if (settlements.Count < 5) continue;

            // Compute fee ratio for each settlement
            var feeRatios = new List<(Settlement Settlement, decimal FeeRatio)>();
            foreach (var settlement in settlements)
            {
                var principal = settlement.Lines
                    .Where(l => l.LineCategory == SettlementLineCategory.Sales)
                    .Sum(l => l.Amount.Amount);

                // Settlements with zero or negative sales are skipped to avoid dividing by zero,
                // so the usable count can fall below five and is checked again after the loop.
                if (principal <= 0) continue;

                // Fees and subscriptions are summed as absolute values, so the ratio is positive
                // whatever their sign. For example, sales of 200 and fees of -30 give (30 / 200) *
                // 100 = 15.
                var fees = settlement.Lines
                    .Where(l => l.LineCategory == SettlementLineCategory.Fee ||
                                l.LineCategory == SettlementLineCategory.Subscription)
                    .Sum(l => Math.Abs(l.Amount.Amount));

                var feeRatio = (fees / principal) * 100m;
                feeRatios.Add((settlement, feeRatio));
            }

            if (feeRatios.Count < 5) continue;

            var mean = feeRatios.Average(r => r.FeeRatio);
            // This is population variance, divided by n rather than n - 1. For example, ratios 10,
            // 10, 10, 10, 20 give mean 12, variance 80 / 5 = 16, standard deviation 4 and
            // threshold 20. A ratio of exactly 20 is not above the threshold, so nothing is
            // flagged.
            var variance = feeRatios.Sum(r => { var d = r.FeeRatio - mean; return d * d; }) / feeRatios.Count;
            // The square root goes through double, so the standard deviation has double precision,
            // not full decimal precision.
            var stdDev = (decimal)Math.Sqrt((double)variance);

            if (stdDev <= 0) continue; // all settlements identical, no anomalies possible

            var threshold = mean + 2 * stdDev;

            foreach (var (settlement, ratio) in feeRatios)
            {
                if (ratio <= threshold) continue;

                // This is how many standard deviations the ratio lies above the mean. It always
                // exceeds 2 here, because only ratios above the threshold reach this line.
                var deviation = stdDev > 0 ? (ratio - mean) / stdDev : 0m;

                // SettlementId takes the platform's external settlement id, not the internal key.
                // Ratio, mean and deviation are rounded to two places only for output.
                anomalies.Add(new DTOs.FeeAnomalyDto
                {
                    SettlementId = settlement.ExternalSettlementId,
                    DepositDate = settlement.DepositDate,
                    FeeRatio = Math.Round(ratio, 2),
                    AverageRatio = Math.Round(mean, 2),
                    Deviation = Math.Round(deviation, 2),
                    Platform = platformGroup.Key
                });
            }
        }

        return new GetFeeAnomaliesResult { Anomalies = anomalies };
    }
}
