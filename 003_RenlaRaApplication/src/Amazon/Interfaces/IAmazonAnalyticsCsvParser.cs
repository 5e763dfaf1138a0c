using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Interfaces;

/// <summary>
/// Service for parsing Amazon Retail Order History CSV files.
/// This is the PRIMARY data source for Amazon order import.
/// </summary>
public interface IAmazonAnalyticsCsvParser
{
    /// <summary>
    /// Parses Amazon Retail Order History CSV (49 columns).
    /// Each CSV row = 1 item. Groups rows by OrderId to create Orders with Items.
    /// </summary>
    Task<CsvParseResult> ParseAsync(string csvContent, CancellationToken ct = default);
}
