/*
 * Turns a Shopify Payments transaction CSV into one ParsedSettlement. CanParseAsync checks the
 * header row for the required columns. ParseAsync indexes the header by name, turns each non-blank
 * data row into a ShopifyRow, then expands each row into one or two settlement lines according to
 * its Type. The period comes from all transaction dates and the payout total from the summed Net
 * column, while the payout date and currency come from the first row alone.
 */
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Parses Shopify Payments transaction CSV exports into a normalised <see cref="ParsedSettlement"/>.
/// Columns read: Transaction Date, Type, Order, Amount, Fee, Net, Payout Date, Presentment Currency.
/// </summary>
public class ShopifySettlementParser : IMarketplaceSettlementParser
{
    /// <summary>
    /// A file is accepted only if every one of these names appears in the header. Order and
    /// Presentment Currency are optional because ParseAsync tolerates their absence.
    /// </summary>
    private static readonly string[] RequiredColumns =
        ["Transaction Date", "Type", "Amount", "Fee", "Net", "Payout Date"];

    public MarketplacePlatform Platform => MarketplacePlatform.Shopify;
    public string[] SupportedExtensions => [".csv"];
    public string ParserName => "Shopify Payments";

    public async Task<bool> CanParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        // Only the first line is read, but the reader advances the caller's stream and leaves it
        // open without rewinding it.
        var firstLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(firstLine))
            return false;

        // Must NOT look like a tab-delimited file
        if (firstLine.Contains('\t'))
            return false;

        // Each header cell is trimmed and compared case-insensitively, so a header cell such as "
        // type " still matches Type.
        var columns = firstLine.Split(',');
        return RequiredColumns.All(rc =>
            columns.Any(c => c.Trim().Equals(rc, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<ParsedSettlement> ParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        var headerLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(headerLine))
            throw new InvalidOperationException("Settlement file is empty or has no header row.");

        var headers = SettlementParserHelpers.ParseCsvLine(headerLine);
        var columnIndex = SettlementParserHelpers.BuildColumnIndex(headers);

        var rows = new List<ShopifyRow>();
        var rowNumber = 1;
        while (await reader.ReadLineAsync(ct) is { } line)
        {
            rowNumber++;
            if (string.IsNullOrWhiteSpace(line)) continue;

            var fields = SettlementParserHelpers.ParseCsvLine(line);
            // Bad values do not fail the row. Numbers fall back to 0, dates to DateOnly.MinValue,
            // Type to an empty string, Order to null and currency to USD.
            rows.Add(new ShopifyRow
            {
                TransactionDate = SettlementParserHelpers.ParseDate(SettlementParserHelpers.GetField(fields, columnIndex, "Transaction Date")),
                Type = SettlementParserHelpers.GetField(fields, columnIndex, "Type") ?? "",
                Order = SettlementParserHelpers.GetField(fields, columnIndex, "Order"),
                Amount = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Amount")),
                Fee = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Fee")),
                Net = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(fields, columnIndex, "Net")),
                PayoutDate = SettlementParserHelpers.ParseDate(SettlementParserHelpers.GetField(fields, columnIndex, "Payout Date")),
                PresentmentCurrency = SettlementParserHelpers.GetField(fields, columnIndex, "Presentment Currency") ?? "USD",
                RowNumber = rowNumber
            });
        }

        // This rejects a file that has only a header or only blank lines after it, and it
        // guarantees that First, Min and Max below have data.
        if (rows.Count == 0)
            throw new InvalidOperationException("No data rows found in settlement file.");

        // Later rows' payout dates and currencies are not consulted. Every emitted line uses the
        // first row's currency.
        var firstRow = rows.First();
        var payoutReference = firstRow.PayoutDate.ToString("yyyy-MM-dd");
        var currency = firstRow.PresentmentCurrency;

        // A row whose date failed to parse contributes DateOnly.MinValue and so becomes
        // periodStart.
        var periodStart = rows.Min(r => r.TransactionDate);
        var periodEnd = rows.Max(r => r.TransactionDate);
        // NetPayoutAmount sums the export's Net column directly, not the emitted line amounts.
        var networkAmount = rows.Sum(r => r.Net);

        var lines = new List<ParsedSettlementLine>();
        foreach (var row in rows)
        {
            // Lower-casing makes Charge and CHARGE both match the charge case, while
            // TransactionType still keeps the original casing.
            switch (row.Type.ToLowerInvariant())
            {
                // A charge yields a Principal line for Amount and, when Fee is non-zero, a
                // Processing Fee line carrying Fee with its sign as exported. For example, Amount
                // 50 with Fee 1.75 gives two lines, while Fee 0 gives one.
                case "charge":
                    // Principal amount
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.TransactionDate,
                        TransactionType: row.Type,
                        AmountDescription: "Principal",
                        Amount: row.Amount,
                        CurrencyCode: currency,
                        OrderId: row.Order,
                        Sku: null,
                        Marketplace: null,
                        RowNumber: row.RowNumber));

                    // Processing fee (if non-zero)
                    if (row.Fee != 0)
                    {
                        lines.Add(new ParsedSettlementLine(
                            PostingDate: row.TransactionDate,
                            TransactionType: row.Type,
                            AmountDescription: "Processing Fee",
                            Amount: row.Fee,
                            CurrencyCode: currency,
                            OrderId: row.Order,
                            Sku: null,
                            Marketplace: null,
                            RowNumber: row.RowNumber));
                    }
                    break;

                case "refund":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.TransactionDate,
                        TransactionType: row.Type,
                        AmountDescription: "Refund",
                        Amount: row.Amount,
                        CurrencyCode: currency,
                        OrderId: row.Order,
                        Sku: null,
                        Marketplace: null,
                        RowNumber: row.RowNumber));
                    break;

                // Disputes follow the charge pattern: a Dispute line for Amount, plus a Dispute
                // Fee line only when Fee is non-zero.
                case "dispute":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.TransactionDate,
                        TransactionType: row.Type,
                        AmountDescription: "Dispute",
                        Amount: row.Amount,
                        CurrencyCode: currency,
                        OrderId: row.Order,
                        Sku: null,
                        Marketplace: null,
                        RowNumber: row.RowNumber));

                    if (row.Fee != 0)
                    {
                        lines.Add(new ParsedSettlementLine(
                            PostingDate: row.TransactionDate,
                            TransactionType: row.Type,
                            AmountDescription: "Dispute Fee",
                            Amount: row.Fee,
                            CurrencyCode: currency,
                            OrderId: row.Order,
                            Sku: null,
                            Marketplace: null,
                            RowNumber: row.RowNumber));
                    }
                    break;

                case "adjustment":
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.TransactionDate,
                        TransactionType: row.Type,
                        AmountDescription: "Adjustment",
                        Amount: row.Amount,
                        CurrencyCode: currency,
                        OrderId: row.Order,
                        Sku: null,
                        Marketplace: null,
                        RowNumber: row.RowNumber));
                    break;

                // Any other Type, including an empty one, becomes a single line described by the
                // raw Type text, so unrecognised rows still reach the settlement. As with refunds
                // and adjustments, Fee produces no line here.
                default:
                    lines.Add(new ParsedSettlementLine(
                        PostingDate: row.TransactionDate,
                        TransactionType: row.Type,
                        AmountDescription: row.Type,
                        Amount: row.Amount,
                        CurrencyCode: currency,
                        OrderId: row.Order,
                        Sku: null,
                        Marketplace: null,
                        RowNumber: row.RowNumber));
                    break;
            }
        }

        // The reference joins the first row's payout date with the emitted line count. For
        // example, three charge rows with non-zero fees give six lines and the suffix 6lines.
        var settlementReference = $"SHOPIFY-{payoutReference}-{lines.Count}lines";

        return new ParsedSettlement(
            ExternalSettlementId: settlementReference,
            PeriodStart: periodStart,
            PeriodEnd: periodEnd,
            DepositDate: firstRow.PayoutDate,
            NetPayoutAmount: networkAmount,
            CurrencyCode: currency,
            Lines: lines.AsReadOnly());
    }

    /// <summary>
    /// Holds one CSV row between reading and line expansion, keeping its file line number so each
    /// emitted line can point back to its source.
    /// </summary>
    private class ShopifyRow
    {
        public DateOnly TransactionDate { get; init; }
        public string Type { get; init; } = "";
        public string? Order { get; init; }
        public decimal Amount { get; init; }
        public decimal Fee { get; init; }
        public decimal Net { get; init; }
        public DateOnly PayoutDate { get; init; }
        public string PresentmentCurrency { get; init; } = "USD";
        public int RowNumber { get; init; }
    }
}
