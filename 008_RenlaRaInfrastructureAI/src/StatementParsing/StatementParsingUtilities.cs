using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.DTOs;
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RenlaRa.Infrastructure.AI.StatementParsing;

/// <summary>
/// Shared utilities for building <see cref="BankStatementParseResult"/> from PDF extraction output,
/// used by both LLM-based and custom-parser-based extraction strategies.
/// </summary>
internal static class StatementParsingUtilities
{
    /// <summary>
    /// Returns <c>true</c> when an extraction result has either transactions or statement balances
    /// (beginning / ending), which makes it worth using even if no transactions were extracted.
    /// </summary>
    internal static bool IsUsableResult(BankStatementParseResult result)
        => result.Success && (result.Transactions.Count > 0 || result.BeginningBalance.HasValue || result.EndingBalance.HasValue);

    /// <summary>
    /// Returns <c>true</c> when an extraction result has either transactions or statement balances
    /// (beginning / ending), which makes it worth using even if no transactions were extracted.
    /// </summary>
    internal static bool IsUsableResult(RenlaRa.Infrastructure.AI.PdfExtraction.PdfExtractionResult result)
        => result.Success && (result.Transactions.Count > 0
            || result.Metadata.BeginningBalance.HasValue
            || result.Metadata.EndingBalance.HasValue);

    /// <summary>
    /// Parses a date string in <c>yyyy-MM-dd</c> format from a JSON property, or returns null.
    /// </summary>
    internal static DateOnly? ParseDate(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var dateProp) || dateProp.ValueKind != JsonValueKind.String)
            return null;
        var dateString = dateProp.GetString();
        if (string.IsNullOrEmpty(dateString)) return null;
        return TryParseDate(dateString, out var date) ? date : null;
    }

    /// <summary>
    /// Attempts to parse a date string in various common formats, including partial dates
    /// like MM/dd or MMM dd that use statement period to determine the year.
    /// </summary>
    internal static bool TryParseDate(string value, out DateOnly date)
    {
        return TryParseDateWithStatementPeriod(value, null, null, out date);
    }

    /// <summary>
    /// Attempts to parse a date string, using statement period to determine year for partial dates.
    /// </summary>
    /// <param name="value">The date string to parse.</param>
    /// <param name="statementStart">Statement period start (used for partial dates).</param>
    /// <param name="statementEnd">Statement period end (used for year inference).</param>
    /// <param name="date">The parsed date result.</param>
    /// <returns>True if parsing succeeded.</returns>
    internal static bool TryParseDateWithStatementPeriod(string value, DateOnly? statementStart, DateOnly? statementEnd, out DateOnly date)
    {
        date = default;
        value = value.Trim();

        // Try common date formats with year
        var formatsWithYear = new[]
        {
            "yyyy-MM-dd", "MM/dd/yyyy", "M/d/yyyy", "MM-dd-yyyy",
            "dd/MM/yyyy", "d/M/yyyy", "yyyy/MM/dd",
            "MMM dd, yyyy", "MMMM dd, yyyy",
            "dd MMM yyyy", "MM/dd/yy", "M/d/yy"
        };

        foreach (var format in formatsWithYear)
        {
            // Order matters: "MM/dd/yyyy" is tried before "dd/MM/yyyy", so an ambiguous
            // "03/04/2024" is read as March 4, and "dd/MM" only wins when the month-first reading
            // fails.
            if (DateOnly.TryParseExact(value, format,
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
            {
                // Adjust 2-digit year if needed
                if (format.EndsWith("/yy") && statementEnd.HasValue && date > statementEnd.Value.AddMonths(1))
                {
                    // A parsed date more than one month past the statement end is taken as a
                    // two-digit year that landed a century late, e.g. "03/15/25" read as 2025
                    // against a 1925 end would move back; only the yy formats get this
                    // shift.
                    date = new DateOnly(date.Year - 100, date.Month, date.Day);
                }
                return true;
            }
        }

        // Try partial dates without year (MM/dd, M/d, MMM dd)
        var formatsWithoutYear = new[] { "MM/dd", "M/d", "dd/MM", "d/M", "MMM dd", "MMM d", "dd MMM", "d MMM" };

        foreach (var format in formatsWithoutYear)
        {
            // Parsing without a year fills in a default year, so a "02/29" input may fail here or
            // later when rebuilt with the inferred year, and that rebuild can throw for non-leap
            // years.
            if (DateOnly.TryParseExact(value, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var partialDate))
            {
                // Determine year based on statement period
                var year = InferYearFromStatementPeriod(partialDate.Month, partialDate.Day, statementStart, statementEnd);
                // new DateOnly throws for February 29 in a non-leap inferred year; callers such as
                // ParseTransaction catch this and drop the row.
                date = new DateOnly(year, partialDate.Month, partialDate.Day);
                return true;
            }
        }

        // Try general parsing as last resort
        if (DateTime.TryParse(value, out var dateTime))
        {
            date = DateOnly.FromDateTime(dateTime);

            // Validate against statement period if available
            if (statementStart.HasValue && statementEnd.HasValue)
            {
                // If date is far outside period, might need adjustment
                if (date > statementEnd.Value.AddMonths(6) || date < statementStart.Value.AddMonths(-6))
                {
                    var year = InferYearFromStatementPeriod(date.Month, date.Day, statementStart, statementEnd);
                    date = new DateOnly(year, date.Month, date.Day);
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Infers the year for a month/day based on statement period.
    /// For statements spanning year boundary (Dec-Jan), determines correct year.
    /// </summary>
    internal static int InferYearFromStatementPeriod(int month, int day, DateOnly? statementStart, DateOnly? statementEnd)
    {
        if (!statementStart.HasValue || !statementEnd.HasValue)
        {
            // Default to current year or year of most recent date
            var today = DateOnly.FromDateTime(DateTime.Today);
            // If the date would lie more than 30 days in the future, the transaction is from last year
            var inferredYear = today.Year;
            // Without a period, a month/day more than 30 days ahead of today goes to last year,
            // e.g. on 2024-01-10 "12/20" gives 2023 while "02/01" gives 2024.
            if (new DateOnly(inferredYear, month, day) > today.AddDays(30))
            {
                inferredYear = today.Year - 1;
            }
            return inferredYear;
        }

        var start = statementStart.Value;
        var end = statementEnd.Value;

        // If transaction month matches start month, use start year
        if (month == start.Month)
        {
            return start.Year;
        }

        // Otherwise use end year
        return end.Year;
    }

    /// <summary>
    /// Parses a decimal amount from a JSON property, handling both numeric and string representations.
    /// </summary>
    internal static decimal? ParseDecimal(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var amountElement))
            return null;

        switch (amountElement.ValueKind)
        {
            case JsonValueKind.Number:
                // GetDecimal throws if the JSON number does not fit a decimal; ParseTransaction's
                // catch turns that into a skipped row.
                return amountElement.GetDecimal();
            case JsonValueKind.String:
                // decimal.TryParse uses the invariant culture, so separators like "1,234.56" are
                // read the same on every machine; currency symbols make it fail and yield null.
                if (decimal.TryParse(amountElement.GetString(), System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out var parsed))
                    return parsed;
                break;
        }

        return null;
    }

    /// <summary>
    /// Parses a string value from a JSON property, returning null for missing or non-string values.
    /// </summary>
    internal static string? ParseString(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var prop) || prop.ValueKind != JsonValueKind.String)
            return null;
        return prop.GetString();
    }

    /// <summary>
    /// Cleans up a payee/merchant name by removing transaction type prefixes and noise.
    /// </summary>
    internal static string CleanPayeeName(string payee)
    {
        // Remove common transaction type prefixes and suffixes
        var patterns = new[] {
            @"^POS\s+", @"^ACH\s+", @"^DEBIT\s+", @"^CREDIT\s+",
            @"^CHECK\s+\d+\s*", @"^CHECKCARD\s+\d+\s+", @"^PURCHASE\s+",
            @"\s+\d{4}$", @"\s+\*+\d+$", @"\s+#\d+$" // Trailing card numbers
        };

        var result = payee;
        // Patterns run in array order on the progressively stripped string, so only one leading
        // prefix is usually removed unless a later pattern matches what remains; "\s+\d{4}$" also
        // strips any trailing four-digit number such as a year or store number.
        foreach (var p in patterns)
        {
            result = Regex.Replace(result, p, "", RegexOptions.IgnoreCase);
        }

        return result.Trim();
    }

    /// <summary>
    /// Parses a transaction from JSON, determining credit/debit from the amount sign.
    /// </summary>
    internal static ParsedTransaction? ParseTransaction(ILogger logger, JsonElement element, int rowNumber,
        DateOnly? statementStart = null, DateOnly? statementEnd = null)
    {
        try
        {
            var dateStr = ParseString(element, "date");
            var description = ParseString(element, "description");
            var amount = ParseDecimal(element, "amount");

            // A row needs both a date and an amount; a missing description alone does not reject
            // it.
            if (string.IsNullOrWhiteSpace(dateStr) || amount == null)
                return null;

            if (!TryParseDateWithStatementPeriod(dateStr, statementStart, statementEnd, out var parsedDate))
            {
                logger.LogDebug("Could not parse date: {Date}", dateStr);
                return null;
            }

            var payee = CleanPayeeName(description ?? "Unknown");

            // Determine transaction type from amount sign
            // Positive amount = credit/deposit (money IN)
            // Negative amount = debit/withdrawal (money OUT)
            var transactionType = amount >= 0 ? "credit" : "debit";

            return ParsedTransaction.Valid(
                rowNumber: rowNumber,
                date: parsedDate,
                amount: amount.Value,
                payee: payee,
                transactionType: transactionType);
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Failed to parse transaction at row {Row}", rowNumber);
            return null;
        }
    }

    /// <summary>
    /// Logs a summary of extracted transactions for debugging and validation.
    /// </summary>
    internal static void LogTransactionSummary(ILogger logger, IReadOnlyList<ParsedTransaction> transactions,
        string providerName, decimal? beginningBalance, decimal? endingBalance)
    {
        var credits = transactions.Where(t => t.Amount > 0).ToList();
        var debits = transactions.Where(t => t.Amount < 0).ToList();
        var checks = transactions.Where(t => !string.IsNullOrEmpty(t.CheckNumber)).ToList();

        var creditTotal = credits.Sum(t => t.Amount ?? 0);
        var debitTotal = debits.Sum(t => t.Amount ?? 0);
        // Debits are negative, so adding the totals gives the net change, e.g. 500 credits plus
        // -320 debits is 180.
        var netChange = creditTotal + debitTotal;

        logger.LogInformation(
            "[{Provider}] Transaction Summary: {TotalCount} total ({CreditCount} credits = {TotalCredits:C}, {DebitCount} debits = {TotalDebits:C})",
            providerName, transactions.Count, credits.Count, creditTotal, debits.Count, debitTotal);

        if (checks.Count > 0)
        {
            var checkNumbers = string.Join(", ", checks.Select(c => $"#{c.CheckNumber}"));
            logger.LogInformation(
                "[{Provider}] Check transactions: {CheckCount} checks ({CheckNumbers})",
                providerName, checks.Count, checkNumbers);
        }

        if (beginningBalance.HasValue && endingBalance.HasValue)
        {
            var calculated = beginningBalance.Value + netChange;
            var difference = Math.Abs(calculated - endingBalance.Value);
            // A one-cent tolerance absorbs rounding, e.g. a begin of 1000 plus 180 against an
            // ending of 1180.01 still passes.
            var isBalanced = difference <= 0.01m;

            if (isBalanced)
            {
                logger.LogInformation(
                    "[{Provider}] Balance validation PASSED: {Beginning:C} + {NetChange:C} = {Calculated:C} (statement: {Actual:C})",
                    providerName, beginningBalance, netChange, calculated, endingBalance);
            }
            else
            {
                logger.LogWarning(
                    "[{Provider}] Balance validation FAILED: {Beginning:C} + {NetChange:C} = {Calculated:C}, but statement shows {Actual:C} (diff: {Diff:C})",
                    providerName, beginningBalance, netChange, calculated, endingBalance, difference);
            }
        }

        // Flag potential duplicates
        var duplicates = transactions
            .GroupBy(t => new { t.Date, t.Amount })
            .Where(g => g.Count() > 1)
            .ToList();

        if (duplicates.Count > 0)
        {
            foreach (var group in duplicates)
            {
                var items = group.ToList();
                logger.LogDebug(
                    "[{Provider}] Potential duplicate group: {Date} {Amount:C} - {Count} transactions: {Payees}",
                    providerName, group.Key.Date, group.Key.Amount, items.Count,
                    string.Join(" | ", items.Select(t => t.Payee)));
            }
        }
    }

    /// <summary>
    /// Writes debug content to a file (only in DEBUG mode).
    /// </summary>
    [Conditional("DEBUG")]
    internal static void DumpDebugFile(ILogger logger, string filename, string content)
    {
        try
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "RenlaRa", "Debug");
            Directory.CreateDirectory(tempDir);
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // The second-resolution timestamp prefix means two dumps of the same filename within
            // one second overwrite each other.
            var filePath = Path.Combine(tempDir, $"{timestamp}_{filename}");
            File.WriteAllText(filePath, content);
            logger.LogDebug("Debug file written: {Path}", filePath);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to write debug file: {Filename}", filename);
        }
    }
}
