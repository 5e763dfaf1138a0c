/*
 * Reads an eBay Managed Payments CSV export into a ParsedSettlement. CanParseAsync checks the
 * header row for the required column names. ParseAsync reads each data row into an EbayRow and
 * then maps the rows to settlement lines. Both methods read the header from the stream's current
 * position and leave the stream open without seeking, so a caller using both on one stream must
 * reposition it between calls. The currency, payout date and payout ID for the whole settlement
 * come from the first data row.
 */
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class EbaySettlementParser : IMarketplaceSettlementParser
{
    /// <summary>
    /// Only CanParseAsync uses these, to detect the format; ParseAsync looks up columns by name and
    /// does not check that these exist.
    /// </summary>
    private static readonly string[] RequiredColumns =
    [
        "Transaction date", "Type", "Net amount", "Currency", "Payout date"
    ];

    public MarketplacePlatform Platform => MarketplacePlatform.EBay;
    public string[] SupportedExtensions => [".csv"];
    public string ParserName => "eBay Managed Payments";

    private class EbayRow
    {
        public DateOnly TransactionDate { get; init; }
        public string Type { get; init; } = "";
        public string? OrderNumber { get; init; }
        public string? ItemTitle { get; init; }
        public string? BuyerUsername { get; init; }
        public decimal NetAmount { get; init; }
        public string Currency { get; init; } = "USD";
        public string? Description { get; init; }
        public DateOnly PayoutDate { get; init; }
        public string? PayoutId { get; init; }
        public int RowNumber { get; init; }
    }

    public async Task<bool> CanParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        var headerLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(headerLine)) return false;

        // eBay uses comma separator
        if (headerLine.Contains('\t')) return false;

        // Each required name must match a trimmed header cell, ignoring case; column order and
        // extra columns do not matter.
        var columns = SettlementParserHelpers.ParseCsvLine(headerLine);
        return RequiredColumns.All(rc => columns.Any(c =>
            c.Trim().Equals(rc, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<ParsedSettlement> ParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);

        var headerLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(headerLine))
            throw new InvalidOperationException("Settlement file is empty or has no header row.");

        var headers = SettlementParserHelpers.ParseCsvLine(headerLine);
        var columnIndex = SettlementParserHelpers.BuildColumnIndex(headers);

        var rows = new List<EbayRow>();
        int rowNumber = 1;
        string? line;

        while ((line = await reader.ReadLineAsync(ct)) != null)
        {
            rowNumber++;
            if (string.IsNullOrWhiteSpace(line)) continue;

            var fields = SettlementParserHelpers.ParseCsvLine(line);
            // Optional columns such as Order number or Payout ID stay null when GetField returns
            // null, and a null Currency falls back to USD.
            var row = new EbayRow
            {
                TransactionDate = SettlementParserHelpers.ParseDate(SettlementParserHelpers.GetField(fields, columnIndex, "Transaction date")),
                Type = SettlementParserHelpers.GetField(fields, columnIndex, "Type") ?? "",
                OrderNumber = SettlementParserHelpers.GetField(fields, columnIndex, "Order number"),
                ItemTitle = SettlementParserHelpers.GetField(fields, columnIndex, "Item title"),
                BuyerUsername = SettlementParserHelpers.GetField(fields, columnIndex, "Buyer username"),
                NetAmount = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Net amount")),
                Currency = SettlementParserHelpers.GetField(fields, columnIndex, "Currency") ?? "USD",
                Description = SettlementParserHelpers.GetField(fields, columnIndex, "Description"),
                PayoutDate = SettlementParserHelpers.ParseDate(SettlementParserHelpers.GetField(fields, columnIndex, "Payout date")),
                PayoutId = SettlementParserHelpers.GetField(fields, columnIndex, "Payout ID"),
                RowNumber = rowNumber
            };
            rows.Add(row);
        }

        if (rows.Count == 0)
            throw new InvalidOperationException("No data rows found in settlement file.");

        // Taken from the first row only; every line below is stamped with this currency even if
        // later rows name another.
        var currency = rows.First().Currency;
        var payoutDate = rows.First().PayoutDate;
        // Without a Payout ID, the settlement ID becomes EBAY- followed by the payout date in
        // yyyy-MM-dd form.
        var payoutId = rows.First().PayoutId ?? $"EBAY-{payoutDate:yyyy-MM-dd}";

        var periodStart = rows.Min(r => r.TransactionDate);
        var periodEnd = rows.Max(r => r.TransactionDate);
        // The net payout is the sum of all rows' net amounts; for example, rows of 25.00, -3.10
        // and -1.90 give 20.00.
        var printedTotal = rows.Sum(r => r.NetAmount);

        var lines = new List<ParsedSettlementLine>();
        foreach (var row in rows)
        {
            // One line per row: Description falls back to Type, and Sku and Marketplace are null
            // for every eBay line.
            lines.Add(new ParsedSettlementLine(
                PostingDate: row.TransactionDate,
                TransactionType: row.Type,
                AmountDescription: row.Description ?? row.Type,
                Amount: row.NetAmount,
                CurrencyCode: currency,
                OrderId: row.OrderNumber,
                Sku: null,
                Marketplace: null,
                RowNumber: row.RowNumber
            ));
        }

        return new ParsedSettlement(
            ExternalSettlementId: payoutId,
            PeriodStart: periodStart,
            PeriodEnd: periodEnd,
            DepositDate: payoutDate,
            NetPayoutAmount: printedTotal,
            CurrencyCode: currency,
            Lines: lines.AsReadOnly()
        );
    }
}
