/*
 * Turns a CSV stream into ParsedTransaction rows, one per data row, each either valid or carrying
 * an error. ParseAsync configures CsvHelper from the options, reads the header when one is
 * expected, and builds a column mapping from header names if none was supplied. It then hands each
 * record to MapRow, which reads cells through Field and ParseAmount. A failure inside a row
 * becomes an invalid row; an exception outside a row appends one invalid row numbered 0 after the
 * rows already read. ExtractMetadataAsync reuses ParseAsync with default options to count the
 * valid rows and find their date range.
 */
using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Parsers;

/// <summary>
/// Reads a bank CSV export with CsvHelper. Columns come from ImportOptionsDto.CsvMapping when
/// given; otherwise they are found by header name (date, amount, description/payee/name,
/// memo/note). Import IDs are left null, so ImportService gives each row its "CSV-" id.
/// </summary>
public class CsvParser : IFileParser
{
    public string[] SupportedExtensions => [".csv"];
    public string ParserName => "CSV";
    public string Description => "Comma Separated Values, a plain text table exported by most banks and spreadsheets.";

    /// <summary>
    /// The comparison ignores case, so '.CSV' is accepted; the extension must include the leading
    /// dot.
    /// </summary>
    public bool CanParse(string extension) =>
        SupportedExtensions.Contains(extension.ToLowerInvariant());

    public async Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        var transactions = new List<ParsedTransaction>();

        try
        {
            using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            var mapping = options.CsvMapping;
            // Setting MissingFieldFound, HeaderValidated and BadDataFound to null stops CsvHelper
            // from throwing on short rows, unmatched headers or stray quotes. Cells are trimmed. A
            // delimiter char from the options becomes a one-character string, and the default is a
            // comma.
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = mapping?.HasHeaderRow ?? true,
                Delimiter = options.Delimiter?.ToString() ?? ",",
                MissingFieldFound = null,
                HeaderValidated = null,
                BadDataFound = null,
                TrimOptions = TrimOptions.Trim
            });

            // Reading the header here is what fills HeaderRecord for the name lookup below; when
            // HasHeaderRow is false, the first row is read as data.
            if (mapping?.HasHeaderRow ?? true)
            {
                await csv.ReadAsync();
                csv.ReadHeader();
            }

            // Without a mapping the columns are found by header name; date and amount must exist.
            if (mapping is null)
            {
                var headers = csv.HeaderRecord ?? [];
                // Find returns the index of the first header that contains any of the names,
                // ignoring case, or -1. For example, 'Posting Date' matches 'date'. With no header
                // row the array is empty, so every column comes back as -1.
                int Find(params string[] names) =>
                    Array.FindIndex(headers, h => names.Any(n => h.Contains(n, StringComparison.OrdinalIgnoreCase)));
                mapping = new CsvColumnMappingDto
                {
                    DateColumn = Find("date"),
                    AmountColumn = Find("amount"),
                    PayeeColumn = Find("description", "payee", "name"),
                    MemoColumn = Find("memo", "note")
                };
                // Payee and memo may be -1; Field turns that into null.
                if (mapping.DateColumn < 0 || mapping.AmountColumn < 0)
                {
                    transactions.Add(ParsedTransaction.Invalid(0, "CSV file has no Date or Amount column"));
                    return transactions;
                }
            }

            // Row numbers count data rows only, so the first row after the header is row 1.
            int rowNumber = 0;
            while (await csv.ReadAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();
                rowNumber++;
                transactions.Add(MapRow(csv, mapping, options.DateFormat, rowNumber));
            }
        }
        catch (Exception ex)
        {
            // The invalid row is appended, so rows parsed before the failure stay in the list.
            transactions.Add(ParsedTransaction.Invalid(0, $"Failed to parse CSV file: {ex.Message}"));
        }

        return transactions;
    }

    public async Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Default options mean a header row, a comma delimiter and columns found by name;
            // invalid rows are left out of both the count and the date range.
            var transactions = (await ParseAsync(stream, new ImportOptionsDto(), cancellationToken))
                .Where(t => t.IsValid)
                .ToList();

            return new ParsedFileMetadata
            {
                TransactionCount = transactions.Count,
                StartDate = transactions.Count > 0 ? transactions.Min(t => t.Date) : null,
                EndDate = transactions.Count > 0 ? transactions.Max(t => t.Date) : null,
                SuggestedAccountName = "CSV Import"
            };
        }
        catch
        {
            // Return empty metadata on failure (don't break the wizard)
            return ParsedFileMetadata.Empty;
        }
    }

    /// <summary>
    /// In separate debit/credit mode AmountColumn holds credits and DebitColumn debits; the amount
    /// is credit minus debit, with an empty cell counting as zero.
    /// </summary>
    private static ParsedTransaction MapRow(CsvReader csv, CsvColumnMappingDto mapping, string? dateFormat, int rowNumber)
    {
        try
        {
            var dateText = Field(csv, mapping.DateColumn);
            // With no format, the invariant-culture TryParse reads slash dates month first; with a
            // format, the text must match that format exactly.
            if (!(string.IsNullOrEmpty(dateFormat)
                    ? DateTime.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    : DateTime.TryParseExact(dateText, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)))
            {
                return ParsedTransaction.Invalid(rowNumber, $"Invalid date: '{dateText}'");
            }

            decimal amount;
            if (mapping.SeparateDebitCredit)
            {
                // Example: an empty credit cell and a debit of '45.00' give 0 - 45 = -45; because
                // of Math.Abs, a debit written as '-45' gives the same result.
                amount = (ParseAmount(Field(csv, mapping.AmountColumn)) ?? 0m)
                         - Math.Abs(ParseAmount(Field(csv, mapping.DebitColumn)) ?? 0m);
            }
            else if (ParseAmount(Field(csv, mapping.AmountColumn)) is { } single)
            {
                amount = single;
            }
            else
            {
                return ParsedTransaction.Invalid(rowNumber, $"Invalid amount: '{Field(csv, mapping.AmountColumn)}'");
            }

            var payee = Field(csv, mapping.PayeeColumn);
            var memo = Field(csv, mapping.MemoColumn);
            // As in the QIF parser, a blank payee falls back to the memo, then to Deposit/Withdrawal.
            var description = !string.IsNullOrEmpty(payee) ? payee : memo;
            if (string.IsNullOrEmpty(description))
                description = amount >= 0 ? "Deposit" : "Withdrawal";

            var checkNumber = Field(csv, mapping.CheckNumberColumn);
            // Tags are split on commas and blank entries dropped, so 'home, , tax' gives two tags;
            // a cell with no tags becomes null below.
            var tags = Field(csv, mapping.TagsColumn)?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // The memo is kept only when a payee was present, since otherwise it has already
            // become the payee. A check number makes the type CHECK whatever the amount's sign.
            return ParsedTransaction.Valid(
                rowNumber: rowNumber,
                date: DateOnly.FromDateTime(date),
                amount: amount,
                payee: description,
                memo: !string.IsNullOrEmpty(payee) && !string.IsNullOrEmpty(memo) ? memo : null,
                checkNumber: string.IsNullOrEmpty(checkNumber) ? null : checkNumber,
                transactionType: !string.IsNullOrEmpty(checkNumber) ? "CHECK" : amount < 0 ? "DEBIT" : "CREDIT",
                categoryPath: Field(csv, mapping.CategoryColumn) is { Length: > 0 } category ? category : null,
                tags: tags is { Length: > 0 } ? tags : null,
                businessType: Field(csv, mapping.BusinessTypeColumn) is { Length: > 0 } businessType ? businessType : null,
                businessPortion: ParseAmount(Field(csv, mapping.BusinessPortionColumn)));
        }
        catch (Exception ex)
        {
            return ParsedTransaction.Invalid(rowNumber, $"Error parsing transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// A null, negative (unmapped) or out-of-range column gives null.
    /// </summary>
    private static string? Field(CsvReader csv, int? column) =>
        column is >= 0 && column < csv.Parser.Count ? csv.GetField(column.Value) : null;

    /// <summary>
    /// Accepts "1,234.56", "-45.99", "$45.99" and "(45.99)"; blank or unreadable text gives null.
    /// </summary>
    private static decimal? ParseAmount(string? text) =>
        decimal.TryParse(text?.Replace("$", ""), NumberStyles.Number | NumberStyles.AllowParentheses,
            CultureInfo.InvariantCulture, out var value) ? value : null;
}
