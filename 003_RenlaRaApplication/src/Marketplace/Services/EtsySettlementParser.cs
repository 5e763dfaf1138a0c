/*
 * Reads an Etsy Payments CSV export into a ParsedSettlement. CanParseAsync accepts a
 * comma-separated header that contains the required columns. ParseAsync reads each non-deposit row
 * into an EtsyRow, then expands the rows into settlement lines by type, splitting sales and
 * refunds into a gross line and a fee line. The settlement total is the sum of the file's Net
 * column; the period and ID are derived from the row dates and the line count, and no payout
 * identifier or deposit date is read.
 */
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class EtsySettlementParser : IMarketplaceSettlementParser
{
    /// <summary>
    /// Only CanParseAsync checks these; Fees and Taxes, Title and Info are not required for a file
    /// to be accepted.
    /// </summary>
    private static readonly string[] RequiredColumns =
    [
        "Date", "Type", "Currency", "Amount", "Net"
    ];

    public MarketplacePlatform Platform => MarketplacePlatform.Etsy;
    public string[] SupportedExtensions => [".csv"];
    public string ParserName => "Etsy Payments";

    private class EtsyRow
    {
        public DateOnly Date { get; init; }
        public string Type { get; init; } = "";
        public string? Title { get; init; }
        public string? Info { get; init; }
        public string Currency { get; init; } = "USD";
        public decimal Amount { get; init; }
        public decimal FeesAndTaxes { get; init; }
        public decimal Net { get; init; }
        public int RowNumber { get; init; }
    }

    public async Task<bool> CanParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        var headerLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(headerLine)) return false;

        // Etsy uses comma separator
        if (headerLine.Contains('\t')) return false;

        var columns = SettlementParserHelpers.ParseCsvLine(headerLine);
        // Each name must match a trimmed header cell, ignoring case; order and extra columns do
        // not matter.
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

        var rows = new List<EtsyRow>();
        int rowNumber = 1;
        string? line;

        while ((line = await reader.ReadLineAsync(ct)) != null)
        {
            rowNumber++;
            if (string.IsNullOrWhiteSpace(line)) continue;

            var fields = SettlementParserHelpers.ParseCsvLine(line);
            // Type is read first so that deposit rows can be dropped before their other fields are
            // parsed.
            var type = SettlementParserHelpers.GetField(fields, columnIndex, "Type") ?? "";

            // Skip deposit rows (they are payouts, not settlement lines)
            if (type.Equals("deposit", StringComparison.OrdinalIgnoreCase)) continue;

            var row = new EtsyRow
            {
                Date = SettlementParserHelpers.ParseDate(SettlementParserHelpers.GetField(fields, columnIndex, "Date")),
                Type = type,
                Title = SettlementParserHelpers.GetField(fields, columnIndex, "Title"),
                Info = SettlementParserHelpers.GetField(fields, columnIndex, "Info"),
                Currency = SettlementParserHelpers.GetField(fields, columnIndex, "Currency") ?? "USD",
                Amount = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Amount")),
                FeesAndTaxes = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Fees and Taxes")),
                Net = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Net")),
                RowNumber = rowNumber
            };
            rows.Add(row);
        }

        if (rows.Count == 0)
            throw new InvalidOperationException("No data rows found in settlement file.");

        // The currency of the first kept row is applied to every line, even if later rows name
        // another.
        var currency = rows.First().Currency;
        var periodStart = rows.Min(r => r.Date);
        var periodEnd = rows.Max(r => r.Date);
        // The total uses the file's Net column, while sale and refund lines below use Amount and
        // Fees and Taxes; the lines add up to this total only when each such row's Net equals
        // Amount plus Fees and Taxes.
        var printedTotal = rows.Sum(r => r.Net);

        var lines = new List<ParsedSettlementLine>();
        // Each row yields one line, or two for a sale or refund with non-zero Fees and Taxes; type
        // matching ignores case, but TransactionType keeps the file's casing.
        foreach (var row in rows)
        {
            // Sale rows: create principal + fee lines
            switch (row.Type.ToLowerInvariant())
            {
                // A sale with Amount 20.00 and Fees and Taxes -2.50 yields a Principal line of
                // 20.00 and a Marketplace Fee line of -2.50, both sharing the row's RowNumber and
                // order ID.
                case "sale":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type,
                        AmountDescription: "Principal",
                        Amount: row.Amount,
                        CurrencyCode: currency, OrderId: ExtractOrderId(row.Info), Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    // A zero fee amount adds no line, so a fee-free sale produces only the
                    // Principal line.
                    if (row.FeesAndTaxes != 0)
                        lines.Add(new ParsedSettlementLine(
                            PostingDate: row.Date, TransactionType: row.Type,
                            AmountDescription: "Marketplace Fee",
                            Amount: row.FeesAndTaxes,
                            CurrencyCode: currency, OrderId: ExtractOrderId(row.Info), Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;

                // Refunds mirror sales: Amount becomes the Refund line, and any non-zero Fees and
                // Taxes becomes a Fee Reversal line, with signs kept as in the file.
                case "refund":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type, AmountDescription: "Refund",
                        Amount: row.Amount, CurrencyCode: currency,
                        OrderId: ExtractOrderId(row.Info), Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    if (row.FeesAndTaxes != 0)
                        lines.Add(new ParsedSettlementLine(
                            PostingDate: row.Date, TransactionType: row.Type, AmountDescription: "Fee Reversal",
                            Amount: row.FeesAndTaxes, CurrencyCode: currency,
                            OrderId: ExtractOrderId(row.Info), Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;

                // Fee, tax and listing rows each post their Net amount as a single line with no
                // order ID, labelled by Title or a fixed fallback.
                case "fee":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type, AmountDescription: row.Title ?? "Fee",
                        Amount: row.Net, CurrencyCode: currency,
                        OrderId: null, Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;

                case "tax":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type, AmountDescription: row.Title ?? "Tax",
                        Amount: row.Net, CurrencyCode: currency,
                        OrderId: null, Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;

                case "listing":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type, AmountDescription: row.Title ?? "Listing Fee",
                        Amount: row.Net, CurrencyCode: currency,
                        OrderId: null, Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;

                // Unrecognised types also post Net, labelled by Title or else the type itself, and
                // keep Info as the order ID.
                default:
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.Date, TransactionType: row.Type, AmountDescription: row.Title ?? row.Type,
                        Amount: row.Net, CurrencyCode: currency,
                        OrderId: ExtractOrderId(row.Info), Sku: null, Marketplace: null, RowNumber: row.RowNumber));
                    break;
            }
        }

        // The ID is built from the date range and the number of generated lines, not rows, so two
        // files with the same range and line count get the same ID; no deposit date is set.
        var settlementId = $"ETSY-{periodStart:yyyy-MM-dd}-{periodEnd:yyyy-MM-dd}-{lines.Count}lines";

        return new ParsedSettlement(
            ExternalSettlementId: settlementId,
            PeriodStart: periodStart,
            PeriodEnd: periodEnd,
            DepositDate: null,
            NetPayoutAmount: printedTotal,
            CurrencyCode: currency,
            Lines: lines.AsReadOnly()
        );
    }

    /// <summary>
    /// Returns Info unchanged, or null when it is blank.
    /// </summary>
    private static string? ExtractOrderId(string? info)
    {
        if (string.IsNullOrWhiteSpace(info)) return null;
        // Etsy info field typically contains the order ID or payment ID
        return info;
    }
}
