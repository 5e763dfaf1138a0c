/*
 * Parses a tab-separated marketplace settlement report into a ParsedSettlement. CanParseAsync
 * looks only at the header row: it accepts the file when every required column is present and
 * throws for the older layout. ParseAsync builds a name-to-index map from the header and takes the
 * settlement-level fields from the first non-blank data row. It then turns each non-transfer row
 * into a ParsedSettlementLine tagged with its file row number. Both methods advance the caller's
 * stream, so a stream checked by CanParseAsync must be rewound before ParseAsync. Unreadable dates
 * become DateOnly.MinValue rather than errors.
 */
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class AmazonSettlementParser : IMarketplaceSettlementParser
{
    public MarketplacePlatform Platform => MarketplacePlatform.Amazon;
    public string[] SupportedExtensions => [".tsv", ".txt"];
    public string ParserName => "Amazon Settlement V2";

    /// <summary>
    /// Every one of these must appear in the header, matched case-insensitively and in any order,
    /// for CanParseAsync to return true; extra columns are ignored.
    /// </summary>
    private static readonly string[] RequiredColumns =
    [
        "settlement-id", "settlement-start-date", "settlement-end-date",
        "total-amount", "currency", "transaction-type", "amount-description", "amount"
    ];

    /// <summary>
    /// All four of these together with settlement-id mark the older layout, which CanParseAsync
    /// rejects by throwing rather than by returning false.
    /// </summary>
    private static readonly string[] V1IndicatorColumns =
    [
        "price-type", "price-amount", "item-related-fee-type", "item-related-fee-amount"
    ];

    public async Task<bool> CanParseAsync(Stream stream, CancellationToken ct = default)
    {
        // leaveOpen keeps the caller's stream usable after the reader is disposed, but buffered
        // reading still moves the stream position past the header and possibly further.
        using var reader = new StreamReader(stream, leaveOpen: true);
        var headerLine = await reader.ReadLineAsync(ct);

        if (string.IsNullOrWhiteSpace(headerLine)) return false;
        // A header with no tab cannot be this format, so this returns false before any column
        // matching.
        if (!headerLine.Contains('\t')) return false;

        var columns = headerLine.Split('\t');

        var hasV1Indicators = V1IndicatorColumns.All(vc =>
            columns.Any(c => c.Equals(vc, StringComparison.OrdinalIgnoreCase)));
        var hasSettlementId = columns.Any(c =>
            c.Equals("settlement-id", StringComparison.OrdinalIgnoreCase));

        // Throwing instead of returning false lets the caller show the user which export format to
        // download.
        if (hasV1Indicators && hasSettlementId)
        {
            throw new InvalidOperationException(
                "This is an Amazon Settlement V1 file. OtterLedger requires V2 (Flat File V2). " +
                "In Seller Central, go to Reports → Payments → All Statements, " +
                "click a settlement, then download the \"Flat File V2\" format.");
        }

        return RequiredColumns.All(rc =>
            columns.Any(c => c.Equals(rc, StringComparison.OrdinalIgnoreCase)));
    }

    public async Task<ParsedSettlement> ParseAsync(Stream stream, CancellationToken ct = default)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);

        var headerLine = await reader.ReadLineAsync(ct);
        if (string.IsNullOrWhiteSpace(headerLine))
            throw new InvalidOperationException("Settlement file is empty or has no header row.");

        var headerParts = headerLine.Split('\t');
        // Every GetField call below looks fields up by header name through this index, so the
        // file's column order does not matter.
        var columnIndex = SettlementParserHelpers.BuildColumnIndex(headerParts);

        string? settlementId = null;
        var periodStart = DateOnly.MinValue;
        var periodEnd = DateOnly.MinValue;
        DateOnly? depositDate = null;
        var netPayout = 0m;
        // These defaults survive only if the first data row leaves the matching fields blank or
        // unparseable.
        var currency = "USD";
        var lines = new List<ParsedSettlementLine>();
        // The header counts as row 1 and the counter rises before the blank-row check, so numbers
        // match physical file lines; for example, header, blank line, data gives the data row
        // number 3.
        var rowNumber = 1;

        string? row;
        while ((row = await reader.ReadLineAsync(ct)) != null)
        {
            rowNumber++;
            if (string.IsNullOrWhiteSpace(row)) continue;

            var parts = row.Split('\t');

            // Settlement-level values come from the first non-blank row only, even when that row
            // is a Transfer row skipped below; later rows cannot change them.
            if (settlementId == null)
            {
                settlementId = SettlementParserHelpers.GetField(parts, columnIndex, "settlement-id");
                periodStart = ParseSettlementDate(SettlementParserHelpers.GetField(parts, columnIndex, "settlement-start-date"));
                periodEnd = ParseSettlementDate(SettlementParserHelpers.GetField(parts, columnIndex, "settlement-end-date"));
                netPayout = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(parts, columnIndex, "total-amount"));
                currency = SettlementParserHelpers.GetField(parts, columnIndex, "currency") ?? "USD";

                var depositDateStr = SettlementParserHelpers.GetField(parts, columnIndex, "deposit-date");
                if (!string.IsNullOrWhiteSpace(depositDateStr))
                    depositDate = ParseSettlementDate(depositDateStr);
            }

            var transactionType = SettlementParserHelpers.GetField(parts, columnIndex, "transaction-type") ?? "";
            // Transfer and untyped rows add no line, but they still count toward rowNumber.
            if (string.IsNullOrWhiteSpace(transactionType) || transactionType.Equals("Transfer", StringComparison.OrdinalIgnoreCase))
                continue;

            var description = SettlementParserHelpers.GetField(parts, columnIndex, "amount-description") ?? "";
            var amount = SettlementParserHelpers.ParseDecimal(SettlementParserHelpers.GetField(parts, columnIndex, "amount"));
            // posted-date-time takes priority, and posted-date is used only when the first is
            // blank or unparseable.
            var postingDate = ParsePostingDate(
                SettlementParserHelpers.GetField(parts, columnIndex, "posted-date-time"),
                SettlementParserHelpers.GetField(parts, columnIndex, "posted-date"));
            var lineOrderId = SettlementParserHelpers.GetField(parts, columnIndex, "order-id");
            var sku = SettlementParserHelpers.GetField(parts, columnIndex, "sku");
            var marketplace = SettlementParserHelpers.GetField(parts, columnIndex, "marketplace-name");

            // Blank optional fields are stored as null, and every line carries the settlement
            // currency from the first row.
            lines.Add(new ParsedSettlementLine(
                postingDate, transactionType, description, amount, currency,
                string.IsNullOrWhiteSpace(lineOrderId) ? null : lineOrderId,
                string.IsNullOrWhiteSpace(sku) ? null : sku,
                string.IsNullOrWhiteSpace(marketplace) ? null : marketplace,
                rowNumber));
        }

        // This is reached only when every data row was blank; a file whose rows are all transfers
        // still returns a settlement with no lines.
        if (settlementId == null)
            throw new InvalidOperationException("No data rows found in settlement file.");

        return new ParsedSettlement(settlementId, periodStart, periodEnd, depositDate,
            netPayout, currency, lines.AsReadOnly());
    }

    /// <summary>
    /// The value is read as a timestamp assumed to be UTC when it has no offset, then reduced to
    /// its UTC date, so 20:00 at offset -05:00 yields the next day. A plain date is the second
    /// attempt, and MinValue the final fallback.
    /// </summary>
    private static DateOnly ParseSettlementDate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return DateOnly.MinValue;
        if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var dto))
            return DateOnly.FromDateTime(dto.UtcDateTime);
        if (DateOnly.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d))
            return d;
        return DateOnly.MinValue;
    }

    private static DateOnly ParsePostingDate(string? postedDateTime, string? postedDate)
    {
        if (!string.IsNullOrWhiteSpace(postedDateTime))
        {
            // Rewriting " UTC" to "+00:00" and spaces to "T" turns "yyyy-MM-dd HH:mm:ss UTC" into
            // ISO form, e.g. "… 10:15:00 UTC" becomes "…T10:15:00+00:00".
            if (DateTimeOffset.TryParse(postedDateTime.Replace(" UTC", "+00:00").Replace(" ", "T"),
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var dto))
                return DateOnly.FromDateTime(dto.UtcDateTime);

            // This retry uses the untouched text and keeps its clock date without converting to
            // UTC.
            if (DateTime.TryParse(postedDateTime, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var dt))
                return DateOnly.FromDateTime(dt);
        }

        // The short posted-date needs the exact two-digit-year month/day/year form, and anything
        // else falls through to MinValue.
        if (!string.IsNullOrWhiteSpace(postedDate) &&
            DateOnly.TryParseExact(postedDate, "MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var md))
            return md;

        return DateOnly.MinValue;
    }
}
