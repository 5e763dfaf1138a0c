using RenlaRa.Domain.Common;
using RenlaRa.Application.Reconciliation.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for parsing statement files and extracting transactions
/// </summary>
public class StatementParserService : IStatementParserService
{
    /// <summary>
    /// Extracts text content from a statement file
    /// </summary>
    public async Task<string> ExtractTextAsync(string filePath, string contentType, CancellationToken cancellationToken = default)
    {
        // The existence check runs before the content-type dispatch, so every branch throws
        // FileNotFoundException for a missing path.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Statement file not found.", filePath);
        }

        // Determine how to read the file from its content type
        if (contentType.Contains("csv", StringComparison.OrdinalIgnoreCase) ||
            contentType.Contains("text", StringComparison.OrdinalIgnoreCase))
        {
            // "text" also matches content types like "text/html"; any content type containing it
            // is read as plain text.
            return await File.ReadAllTextAsync(filePath, cancellationToken);
        }

        // This is checked after the csv/text test, so a content type containing both "text" and
        // "pdf" is read as plain text.
        if (contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase))
        {
            // Use PdfPig for PDF extraction
            return await Task.Run(() => ExtractTextFromPdf(filePath), cancellationToken);
        }

        // Fallback: try to read as text
        return await File.ReadAllTextAsync(filePath, cancellationToken);
    }

    /// <summary>
    /// Extracts text from PDF using PdfPig library
    /// </summary>
    private static string ExtractTextFromPdf(string filePath)
    {
        var sb = new StringBuilder();

        using (var document = PdfDocument.Open(filePath))
        {
            foreach (var page in document.GetPages())
            {
                var pageText = page.Text;
                // Pages are joined with a blank line between them; page.Text may run words
                // together depending on the PDF layout.
                sb.AppendLine(pageText);
                sb.AppendLine(); // Add spacing between pages
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Extracts text content from a PDF stream (for uploaded PDF files)
    /// </summary>
    public string ExtractTextFromPdfBytes(byte[] pdfBytes)
    {
        var sb = new StringBuilder();

        using (var stream = new MemoryStream(pdfBytes))
        using (var document = PdfDocument.Open(stream))
        {
            foreach (var page in document.GetPages())
            {
                var pageText = page.Text;
                sb.AppendLine(pageText);
                sb.AppendLine(); // Add spacing between pages
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Attempts to parse simple CSV transaction format
    /// Handles two common formats:
    /// 1. Date,Description,Amount (signed: negative=debit, positive=credit)
    /// 2. Date,Description,Debit,Credit (separate columns; one is usually empty)
    /// </summary>
    public Task<List<ParsedStatementTransaction>?> TryParseSimpleCsvAsync(string csvContent, CancellationToken cancellationToken = default)
    {
        try
        {
            // Splitting on '\n' alone leaves '\r' from CRLF files; the Trim removes it.
            var lines = csvContent.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .ToList();

            // The first line is always taken as the header, so one line means no data rows.
            if (lines.Count < 2) // Need header + at least 1 row
                return Task.FromResult<List<ParsedStatementTransaction>?>(null);

            // Try to parse as standard format first (Date, Description, Amount)
            if (TryParseStandardCsv(lines, out var standardTransactions))
            {
                return Task.FromResult<List<ParsedStatementTransaction>?>(standardTransactions);
            }

            // Return null if we couldn't parse as valid CSV
            // The caller will fall back to text/regex parsing for PDFs
            return Task.FromResult<List<ParsedStatementTransaction>?>(null);
        }
        catch
        {
            // If any exception occurs, return null so caller can try other methods
            return Task.FromResult<List<ParsedStatementTransaction>?>(null);
        }
    }

    /// <summary>
    /// Returns true only when at least one row parsed. Rows that are too short, undated, have no
    /// description or have no amount are skipped silently.
    /// </summary>
    private bool TryParseStandardCsv(List<string> lines, out List<ParsedStatementTransaction> transactions)
    {
        transactions = new List<ParsedStatementTransaction>();

        // Parse header to find column indices
        var headerLine = lines[0];

        // Find column indices
        int dateIndex = -1, descIndex = -1, amountIndex = -1, debitIndex = -1, creditIndex = -1;
        var values = ParseCsvLine(headerLine);

        for (int i = 0; i < values.Count; i++)
        {
            var colName = values[i].ToLowerInvariant().Trim();
            // The first matching header wins for date, description and amount, but later debit or
            // credit headers overwrite earlier ones.
            if (colName.Contains("date") && dateIndex < 0)
                dateIndex = i;
            else if ((colName.Contains("description") || colName.Contains("payee") || colName.Contains("memo") || colName.Contains("merchant")) && descIndex < 0)
                descIndex = i;
            else if (colName.Contains("amount") && !colName.Contains("debit") && !colName.Contains("credit") && amountIndex < 0)
                amountIndex = i;
            else if (colName.Contains("debit") || colName.Contains("withdrawal"))
                debitIndex = i;
            else if (colName.Contains("credit") || colName.Contains("deposit"))
                creditIndex = i;
        }

        // Must have at least date and description
        if (dateIndex < 0 || descIndex < 0)
            return false;

        // Need either an amount column, or debit/credit columns
        if (amountIndex < 0 && debitIndex < 0 && creditIndex < 0)
            return false;

        // A first date part above 12 in any row means the file writes its dates day-first.
        var dayFirst = lines.Skip(1).Select(ParseCsvLine).Any(c => c.Count > dateIndex &&
            int.TryParse(c[dateIndex].Trim().Trim('"').Split('/')[0], out var first) && first > 12 && first <= 31);

        // Parse data lines
        for (int i = 1; i < lines.Count; i++)
        {
            var cols = ParseCsvLine(lines[i]);

            // Unset indices are -1, so the maximum only covers columns that were found; shorter
            // rows are dropped.
            if (cols.Count <= Math.Max(dateIndex, Math.Max(descIndex, Math.Max(amountIndex, Math.Max(debitIndex, creditIndex)))))
                continue;

            if (!TryParseDate(cols[dateIndex], dayFirst, out var date))
                continue;

            // ParseCsvLine has already removed the quote characters; this Trim('"') only affects
            // stray quotes left after whitespace.
            var description = cols[descIndex].Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(description))
                continue;

            // Determine amount: either signed amount column, or debit/credit columns
            decimal signedAmount;
            string type;

            if (amountIndex >= 0)
            {
                // Standard format: single amount column
                if (!TryParseAmount(cols[amountIndex], out signedAmount))
                    continue;
                // A zero amount counts as a credit.
                type = signedAmount >= 0 ? "credit" : "debit";
            }
            else
            {
                // Debit/Credit format - get whichever is non-empty
                decimal debitAmt = 0, creditAmt = 0;
                // Parse failures leave the amount at 0, so an empty debit cell falls through to
                // the credit column.
                if (debitIndex >= 0) TryParseAmount(cols[debitIndex], out debitAmt);
                if (creditIndex >= 0) TryParseAmount(cols[creditIndex], out creditAmt);

                // If both columns hold values, the debit wins and the credit is ignored.
                if (debitAmt != 0)
                {
                    // A debit is always stored as negative, whatever sign the file used for it.
                    signedAmount = -Math.Abs(debitAmt);
                    type = "debit";
                }
                else if (creditAmt != 0)
                {
                    signedAmount = Math.Abs(creditAmt);
                    type = "credit";
                }
                else
                {
                    continue;
                }
            }

            transactions.Add(new ParsedStatementTransaction
            {
                Index = transactions.Count,
                Date = date,
                Description = CleanDescription(description),
                Amount = signedAmount,
                Type = type,
                RawLine = lines[i]
            });
        }

        return transactions.Count > 0;
    }

    private List<string> ParseCsvLine(string line)
    {
        var values = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;

        foreach (var c in line)
        {
            // Quotes only toggle the state and are never kept, so an escaped "" inside a field
            // vanishes and the field is not split.
            if (c == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (c == ',' && !inQuotes)
            {
                values.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is always added, so a trailing comma produces an empty final column.
        values.Add(current.ToString());
        return values;
    }

    private bool TryParseDate(string value, bool dayFirst, out DateOnly date)
    {
        date = default;
        value = value.Trim().Trim('"');

        // Try multiple formats: US (M/d/yyyy), ISO (yyyy-MM-dd), UK (dd/MM/yyyy), etc.
        var formats = new[] { "yyyy-MM-dd", "MM/dd/yyyy", "M/d/yyyy", "MM-dd-yyyy", "dd/MM/yyyy", "d/M/yyyy", "yyyy/MM/dd", "MMM dd, yyyy", "MMMM dd, yyyy", "dd MMM yyyy" };
        // A day-first file tries the day-first forms before the month-first ones.
        if (dayFirst)
            formats = formats.OrderBy(f => f.StartsWith('d') ? 0 : 1).ToArray();

        foreach (var format in formats)
        {
            if (DateOnly.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return true;
        }

        // Fallback: try DateTime.TryParse
        if (DateTime.TryParse(value, out var dt))
        {
            date = DateOnly.FromDateTime(dt);
            return true;
        }

        return false;
    }

    private bool TryParseAmount(string value, out decimal amount)
    {
        amount = 0;
        value = value.Trim().Trim('"');

        if (string.IsNullOrWhiteSpace(value))
            return false;

        // Remove currency symbols ($, £, €)
        value = value.Replace("$", "").Replace("£", "").Replace("€", "").Trim();

        // Handle negative amounts in parentheses: (100.00)
        var isNegative = value.StartsWith("(") && value.EndsWith(")");
        if (isNegative)
            value = value.Trim('(', ')');

        // Handle leading negative sign: -100.00
        if (value.StartsWith("-"))
        {
            isNegative = true;
            value = value.TrimStart('-');
        }

        // Remove thousand separators
        value = value.Replace(",", "");

        // NumberStyles.Any also accepts a trailing minus like "100-", which decimal.TryParse
        // applies itself.
        if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
        {
            if (isNegative)
                amount = -amount;
            return true;
        }

        return false;
    }

    private string CleanDescription(string description)
    {
        // Remove common prefixes/suffixes that pollute descriptions
        var patterns = new[]
        {
            @"^POS\s+",           // POS prefix
            @"^ACH\s+",           // ACH prefix
            @"^DEBIT\s+",         // DEBIT prefix
            @"^CREDIT\s+",        // CREDIT prefix
            @"^CHECK\s+\d+\s*",   // CHECK NN
            @"^CHECKCARD\s+\d+\s+", // CHECKCARD NNNN
            @"^PURCHASE\s+",      // PURCHASE
            @"\s+\d{4}$",         // trailing 4-digit number
            @"\s+\*+\d+$",        // trailing *NNNN
        };

        var cleaned = description;
        // The patterns run in order on the result of the previous one, so "POS DEBIT X" loses both
        // prefixes.
        foreach (var pattern in patterns)
        {
            cleaned = Regex.Replace(cleaned, pattern, "", RegexOptions.IgnoreCase);
        }

        return cleaned.Trim();
    }
}
