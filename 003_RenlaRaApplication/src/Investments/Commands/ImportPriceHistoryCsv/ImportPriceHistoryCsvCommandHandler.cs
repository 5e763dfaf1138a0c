/*
 * Loads a security, reads the CSV text with CsvHelper, and turns each usable row into a
 * PriceHistory entry priced in the currency of the security's last price, or USD when it has none.
 * Headers are matched without regard to case or surrounding spaces. A row is skipped when its date
 * or close is missing or unreadable, when the close is not positive, or when the date is already
 * stored or appeared earlier in the file. New entries are added in one batch and saved once. The
 * result reports counts and a summary, or an error when the security, the header or the rows are
 * missing.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.ImportPriceHistoryCsv;

/// <summary>
/// Result of importing price history from CSV.
/// </summary>
public record ImportPriceHistoryCsvResult
{
    public int ImportedCount { get; init; }
    public int SkippedCount { get; init; }
    public string Summary { get; init; } = string.Empty;
    public string? Error { get; init; }

    /// <summary>
    /// Success means no error was reported.
    /// </summary>
    public bool Success => Error is null;
}

/// <summary>
/// Imports daily prices from a Yahoo Finance style CSV (Date, Open, High, Low, Close[, Adj Close],
/// Volume). Dates already stored for the security are skipped, as are rows without a date or a
/// close price.
/// </summary>
public class ImportPriceHistoryCsvCommandHandler
    : IRequestHandler<ImportPriceHistoryCsvCommand, ImportPriceHistoryCsvResult>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ImportPriceHistoryCsvCommandHandler> _logger;

    public ImportPriceHistoryCsvCommandHandler(
        ISecurityRepository securityRepository,
        IPriceHistoryRepository priceHistoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<ImportPriceHistoryCsvCommandHandler> logger)
    {
        _securityRepository = securityRepository;
        _priceHistoryRepository = priceHistoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ImportPriceHistoryCsvResult> Handle(
        ImportPriceHistoryCsvCommand request,
        CancellationToken cancellationToken)
    {
        // A missing security returns an error result rather than throwing.
        var security = await _securityRepository.GetByIdAsync(request.SecurityId, cancellationToken);
        if (security is null)
        {
            return new ImportPriceHistoryCsvResult
            {
                Error = $"Security with ID '{request.SecurityId.Value}' not found.",
                Summary = "Security not found"
            };
        }

        // PrepareHeaderForMatch lets GetField("date") find a header written 'Date' or ' DATE '.
        // The null handlers keep CsvHelper from throwing on missing fields, bad quotes or header
        // mismatches.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            PrepareHeaderForMatch = args => args.Header.Trim().ToLowerInvariant(),
            MissingFieldFound = null,
            BadDataFound = null,
            HeaderValidated = null
        };

        using var reader = new StringReader(request.CsvContent);
        using var csv = new CsvReader(reader, config);

        // Read loads the first record and ReadHeader treats it as the header, so empty text fails
        // here.
        if (!csv.Read() || !csv.ReadHeader() || csv.HeaderRecord is null)
        {
            return new ImportPriceHistoryCsvResult { Error = "The CSV file is empty.", Summary = "Nothing imported" };
        }

        // Headers are normalized the same way as in PrepareHeaderForMatch, so these Contains
        // checks agree with what GetField will find.
        var headers = csv.HeaderRecord.Select(h => h.Trim().ToLowerInvariant()).ToHashSet();
        if (!headers.Contains("date") || !headers.Contains("close"))
        {
            return new ImportPriceHistoryCsvResult
            {
                Error = "The CSV file needs at least a Date and a Close column.",
                Summary = "Nothing imported"
            };
        }

        // Every stored date for the security goes into this set, which also collects the dates
        // added during this import.
        var existingDates = (await _priceHistoryRepository.GetBySecurityAsync(
                security.Id, cancellationToken: cancellationToken))
            .Select(ph => DateOnly.FromDateTime(ph.PriceDate))
            .ToHashSet();

        var currency = security.LastPrice?.Currency ?? Currency.USD;
        var newEntries = new List<PriceHistory>();
        var skippedCount = 0;

        while (csv.Read())
        {
            var date = ParseDate(csv.GetField("date"));
            var close = ParseDecimal(csv.GetField("close"));
            // A close of zero or below counts as skipped.
            if (date is null || close is null || close <= 0)
            {
                skippedCount++;
                continue;
            }

            // Dates already stored, or repeated within the file, are skipped rather than
            // overwritten.
            if (!existingDates.Add(date.Value))
            {
                skippedCount++;
                continue;
            }

            // Optional columns are read only when the header has them; an unreadable value becomes
            // null.
            var open = headers.Contains("open") ? ParseDecimal(csv.GetField("open")) : null;
            var high = headers.Contains("high") ? ParseDecimal(csv.GetField("high")) : null;
            var low = headers.Contains("low") ? ParseDecimal(csv.GetField("low")) : null;
            var volume = headers.Contains("volume") ? ParseLong(csv.GetField("volume")) : null;
            var priceDate = date.Value.ToDateTime(TimeOnly.MinValue);

            // A full OHLC entry is made only when open, high and low all parsed; otherwise only
            // the close is stored, and the volume is not kept.
            newEntries.Add(open.HasValue && high.HasValue && low.HasValue
                ? PriceHistory.CreateOHLC(
                    security.Id,
                    priceDate,
                    new Money(open.Value, currency),
                    new Money(high.Value, currency),
                    new Money(low.Value, currency),
                    new Money(close.Value, currency),
                    volume,
                    "CSV Import")
                : PriceHistory.Create(security.Id, priceDate, new Money(close.Value, currency), "CSV Import"));
        }

        // This separates a file with a header but no data rows, which is an error, from one whose
        // rows were all skipped, which succeeds with ImportedCount 0.
        if (newEntries.Count == 0 && skippedCount == 0)
        {
            return new ImportPriceHistoryCsvResult { Error = "The CSV file has no price rows.", Summary = "Nothing imported" };
        }

        // Nothing is written when every row was skipped.
        if (newEntries.Count > 0)
        {
            await _priceHistoryRepository.AddRangeAsync(newEntries, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        // Example: 1 new row and 3 skipped give "Imported 1 price record for {Symbol}, 3 skipped";
        // 2 new rows give "records".
        var summary = $"Imported {newEntries.Count} price record{(newEntries.Count != 1 ? "s" : "")} for {security.Symbol}" +
            (skippedCount > 0 ? $", {skippedCount} skipped" : "");

        _logger.LogInformation("CSV price import for {Symbol}: {Summary}", security.Symbol, summary);

        return new ImportPriceHistoryCsvResult
        {
            ImportedCount = newEntries.Count,
            SkippedCount = skippedCount,
            Summary = summary
        };
    }

    private static DateOnly? ParseDate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Any time part is dropped by DateOnly.FromDateTime.
        return DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? DateOnly.FromDateTime(parsed)
            : null;
    }

    /// <summary>
    /// Exponent notation is allowed, so '1.5E3' gives 1500; thousands separators such as '1,234.5'
    /// also parse.
    /// </summary>
    private static decimal? ParseDecimal(string? value)
    {
        // Yahoo writes "null" for days without a quote; those parse to nothing.
        return decimal.TryParse(value?.Trim(), NumberStyles.Number | NumberStyles.AllowExponent,
            CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : null;
    }

    private static long? ParseLong(string? value)
    {
        var number = ParseDecimal(value);
        // The cast drops the fraction, so '1234.9' gives 1234.
        return number.HasValue ? (long)number.Value : null;
    }
}
