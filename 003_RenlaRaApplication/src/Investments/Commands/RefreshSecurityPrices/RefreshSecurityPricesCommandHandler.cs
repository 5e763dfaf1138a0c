/*
 * Refreshes stale security prices from a market data service, stores them, and then fills in
 * sparse price history. The handler derives a cutoff from the request's staleness window, asks the
 * security repository which securities need updating, and fetches prices for that list in one
 * call. Each returned price is applied to its matching security with history recording on; if any
 * were applied, the unit of work is saved and every investment account balance is recalculated. It
 * then tries a backfill of up to five years of daily prices for each priced security with fewer
 * than 30 history records.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.RefreshSecurityPrices;

public class RefreshSecurityPricesCommandHandler : IRequestHandler<RefreshSecurityPricesCommand, RefreshSecurityPricesResult>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;
    private readonly IMarketDataService _marketDataService;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RefreshSecurityPricesCommandHandler> _logger;

    public RefreshSecurityPricesCommandHandler(
        ISecurityRepository securityRepository,
        IPriceHistoryRepository priceHistoryRepository,
        IMarketDataService marketDataService,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork,
        ILogger<RefreshSecurityPricesCommandHandler> logger)
    {
        _securityRepository = securityRepository;
        _priceHistoryRepository = priceHistoryRepository;
        _marketDataService = marketDataService;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<RefreshSecurityPricesResult> Handle(RefreshSecurityPricesCommand request, CancellationToken cancellationToken)
    {
        // Example: at 18:00 UTC with StaleAfterHours of 6, the cutoff is 12:00 UTC the same day.
        var cutoffDate = DateTime.UtcNow.AddHours(-request.StaleAfterHours);

        // Get securities that need price updates
        var securities = await _securityRepository.GetSecuritiesNeedingPriceUpdateAsync(cutoffDate, cancellationToken);

        // With nothing to refresh, the market data service is never called and the result carries
        // only a summary, with its counts left at their defaults.
        if (securities.Count == 0)
        {
            return new RefreshSecurityPricesResult
            {
                Summary = "All prices are up to date"
            };
        }

        _logger.LogInformation("Refreshing prices for {Count} securities", securities.Count);

        // Fetch prices from market data service
        var result = await _marketDataService.GetPricesAsync(securities, cancellationToken);

        // Apply price updates
        var updatedCount = 0;
        // Prices are matched back to the loaded securities by id; a returned id not in that list
        // is skipped and not counted, so updatedCount can be lower than the number of prices
        // returned.
        foreach (var (securityId, price) in result.Prices)
        {
            var security = securities.FirstOrDefault(s => s.Id == securityId);
            if (security is not null)
            {
                security.UpdatePrice(price, DateTime.UtcNow, recordHistory: true);
                updatedCount++;
            }
        }

        // Persist changes
        if (updatedCount > 0)
        {
            // Saving and the full balance recalculation run only when at least one price was
            // applied.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // Recalculate investment account balances when prices change
            await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);
        }

        // Auto-backfill: for securities with sparse price history, try to load full history
        foreach (var (securityId, _) in result.Prices)
        {
            // The same id match is repeated here, so a backfill is attempted only for securities
            // that were both requested and priced.
            var security = securities.FirstOrDefault(s => s.Id == securityId);
            if (security is null) continue;

            var existingHistory = await _priceHistoryRepository.GetBySecurityAsync(securityId, cancellationToken: cancellationToken);
            // The threshold is strict: 29 stored records trigger a backfill, 30 do not.
            if (existingHistory.Count < 30)
            {
                _logger.LogInformation(
                    "Auto-backfilling history for {Symbol} (only {Count} records)",
                    security.Symbol, existingHistory.Count);

                // Each security's backfill sits in its own try block, so a failure is logged as a
                // warning and the loop moves on to the next security.
                try
                {
                    // The start date is five years back from the current UTC date.
                    var fromDate = DateOnly.FromDateTime(DateTime.UtcNow.AddYears(-5));
                    var backfillResult = await _marketDataService.GetHistoricalPricesAsync(
                        security, fromDate, cancellationToken);

                    if (backfillResult.Success)
                    {
                        // Existing records are reduced to calendar dates so that a returned day
                        // already stored is not added again; only missing days become new entries.
                        var existingDates = existingHistory.Select(p => DateOnly.FromDateTime(p.PriceDate)).ToHashSet();
                        // Backfilled prices use the currency of the security's last price, or USD
                        // when it has none.
                        var currency = security.LastPrice?.Currency ?? Domain.Common.Currency.USD;

                        var newEntries = backfillResult.Prices
                            .Where(p => !existingDates.Contains(p.Date))
                            .Select(p => PriceHistory.CreateOHLC(
                                securityId,
                                p.Date.ToDateTime(TimeOnly.MinValue),
                                new Domain.Common.Money(p.Open, currency),
                                new Domain.Common.Money(p.High, currency),
                                new Domain.Common.Money(p.Low, currency),
                                new Domain.Common.Money(p.Close, currency),
                                p.Volume,
                                security.Type == SecurityType.Crypto ? "Binance" : "Alpha Vantage"))
                            .ToList();

                        // Each security with new entries gets its own save, so backfills already
                        // saved for earlier securities remain if a later one fails.
                        if (newEntries.Count > 0)
                        {
                            await _priceHistoryRepository.AddRangeAsync(newEntries, cancellationToken);
                            await _unitOfWork.SaveChangesAsync(cancellationToken);
                            _logger.LogInformation(
                                "Auto-backfilled {Count} historical records for {Symbol}",
                                newEntries.Count, security.Symbol);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex,
                        "Auto-backfill failed for {Symbol}, will retry next refresh",
                        security.Symbol);
                }
            }
        }

        _logger.LogInformation("Price refresh complete: {Summary}", result.Summary);

        // Skipped and error counts come from the market data fetch, not from the backfill step,
        // whose failures appear only in the log.
        return new RefreshSecurityPricesResult
        {
            UpdatedCount = updatedCount,
            SkippedCount = result.Skipped.Count,
            ErrorCount = result.Errors.Count,
            Summary = result.Summary
        };
    }
}
