/*
 * Imports daily OHLCV prices for one security from the market data service into price history,
 * skipping dates already stored. The handler loads the security, picks a start date and fetches
 * prices. It then loads the stored dates from that start in one query, builds entries for the
 * dates not yet present, and bulk adds and commits them. Missing securities and failed fetches
 * come back as a result with Error and Summary set rather than as exceptions, and nothing is
 * written in those cases.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;
using MediatR;

namespace RenlaRa.Application.Investments.Commands.FetchHistoricalPrices;

/// <summary>
/// Handler for fetching historical prices and storing them in price_history.
/// </summary>
public class FetchHistoricalPricesCommandHandler
    : IRequestHandler<FetchHistoricalPricesCommand, FetchHistoricalPricesResult>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;
    private readonly IMarketDataService _marketDataService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<FetchHistoricalPricesCommandHandler> _logger;

    public FetchHistoricalPricesCommandHandler(
        ISecurityRepository securityRepository,
        IPriceHistoryRepository priceHistoryRepository,
        IMarketDataService marketDataService,
        IUnitOfWork unitOfWork,
        ILogger<FetchHistoricalPricesCommandHandler> logger)
    {
        _securityRepository = securityRepository;
        _priceHistoryRepository = priceHistoryRepository;
        _marketDataService = marketDataService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<FetchHistoricalPricesResult> Handle(
        FetchHistoricalPricesCommand request,
        CancellationToken cancellationToken)
    {
        // Fetch the security
        var security = await _securityRepository.GetByIdAsync(request.SecurityId, cancellationToken);
        if (security is null)
        {
            return new FetchHistoricalPricesResult
            {
                Error = $"Security with ID '{request.SecurityId.Value}' not found.",
                Summary = "Security not found"
            };
        }

        // Without a FromDate the range starts five years before the current UTC date.
        var fromDate = request.FromDate ?? DateOnly.FromDateTime(DateTime.UtcNow.AddYears(-5));

        _logger.LogInformation(
            "Fetching historical prices for {Symbol} ({SecurityId}) from {FromDate}",
            security.Symbol,
            security.Id.Value,
            fromDate);

        // Fetch from market data service
        var result = await _marketDataService.GetHistoricalPricesAsync(
            security, fromDate, cancellationToken, request.CryptoProvider);

        // On failure no counts are filled in and nothing is stored; a null provider error is
        // replaced by a fixed message.
        if (!result.Success)
        {
            _logger.LogWarning(
                "Failed to fetch historical prices for {Symbol}: {Error}",
                security.Symbol,
                result.Error);

            return new FetchHistoricalPricesResult
            {
                Error = result.Error ?? "No price data returned",
                Summary = $"Failed to fetch prices for {security.Symbol}"
            };
        }

        // Fetch existing dates for this security in a single query to avoid N+1 queries
        var existingDates = (await _priceHistoryRepository.GetBySecurityAsync(
            security.Id, fromDate.ToDateTime(TimeOnly.MinValue), null, cancellationToken))
            .Select(ph => DateOnly.FromDateTime(ph.PriceDate))
            .ToHashSet();

        // Filter and create price history entries using the set for efficient lookups
        var currency = security.LastPrice?.Currency ?? Currency.USD;
        // Crypto securities are tagged with the name of the requested crypto provider, or with the
        // enum's default value name when none was given; every other type gets the fixed Alpha
        // Vantage label. All entries use the currency of the security's last price, falling back
        // to USD.
        var providerName = security.Type == SecurityType.Crypto
            ? request.CryptoProvider.GetValueOrDefault().ToString()
            : "Alpha Vantage";

        var newEntries = new List<PriceHistory>();
        var skippedCount = 0;

        foreach (var pricePoint in result.Prices)
        {
            // Check if we already have this date using the efficient HashSet
            if (existingDates.Contains(pricePoint.Date))
            {
                // A date already in storage counts as skipped and is not overwritten.
                skippedCount++;
                continue;
            }

            // Create new OHLCV entry
            var priceHistory = PriceHistory.CreateOHLC(
                security.Id,
                pricePoint.Date.ToDateTime(TimeOnly.MinValue),
                new Money(pricePoint.Open, currency),
                new Money(pricePoint.High, currency),
                new Money(pricePoint.Low, currency),
                new Money(pricePoint.Close, currency),
                pricePoint.Volume,
                providerName);

            // Each date is stored at midnight via TimeOnly.MinValue, and stored dates are compared
            // by their date part only, so a later run skips this date.
            newEntries.Add(priceHistory);
        }

        // Bulk insert new entries
        if (newEntries.Count > 0)
        {
            // Only a non-empty batch is added and committed, so a fetch where every date already
            // exists writes nothing.
            await _priceHistoryRepository.AddRangeAsync(newEntries, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        // Example: 1 new and 3 existing give "Imported 1 price record for <symbol>, 3 already
        // existed"; 0 new and none skipped give "Imported 0 price records for <symbol>".
        var summary = $"Imported {newEntries.Count} price record{(newEntries.Count != 1 ? "s" : "")} for {security.Symbol}" +
            (skippedCount > 0 ? $", {skippedCount} already existed" : "");

        _logger.LogInformation(
            "Historical price fetch complete for {Symbol}: {Summary}",
            security.Symbol,
            summary);

        return new FetchHistoricalPricesResult
        {
            ImportedCount = newEntries.Count,
            SkippedCount = skippedCount,
            Summary = summary
        };
    }
}
