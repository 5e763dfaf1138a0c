/*
 * Turns an Amazon reconciliation CSV export into charge DTOs, one per Payment Reference ID, each
 * carrying the Order IDs it paid for. Parse reads the header, maps each data row through CsvHelper
 * into AmazonReconciliationCsvRow, and drops rows lacking either ID. It strips Excel formula
 * wrapping, then groups the surviving rows into charges. Dates come from the first row of each
 * group, tried against a fixed list of formats. The result also reports row counts and the
 * earliest and latest charge dates.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Amazon.Services;

public class AmazonReconciliationCsvParser
{
    /// <summary>
    /// Formats are tried in this order, so month-first wins on ambiguous dates: "03/04/2024"
    /// matches "MM/dd/yyyy" and becomes 4 March is never reached, giving 2024-03-04.
    /// </summary>
    private static readonly string[] DateFormats = new[]
    {
        "yyyy-MM-dd",
        "MM/dd/yyyy",
        "M/d/yyyy",
        "dd/MM/yyyy",
        "d/M/yyyy",
        "MMM d, yyyy",
        "MMMM d, yyyy",
        "d MMM yyyy",
        "d MMMM yyyy"
    };

    private readonly ILogger<AmazonReconciliationCsvParser> _logger;

    public AmazonReconciliationCsvParser(ILogger<AmazonReconciliationCsvParser> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Whole-file errors come back as a Failed result rather than an exception. A row that throws
    /// during mapping is logged and counted as skipped, and parsing continues.
    /// </summary>
    public ReconciliationParseResult Parse(string csvContent)
    {
        if (string.IsNullOrWhiteSpace(csvContent))
        {
            return ReconciliationParseResult.Failed("CSV content is empty.");
        }

        try
        {
            using var reader = new StringReader(csvContent);
            using var csv = new CsvReader(reader, GetCsvConfiguration());

            var rows = new List<AmazonReconciliationCsvRow>();
            var rowNumber = 1; // Start at 1 for header
            var errors = new List<string>();

            // Read header first
            csv.Read();
            csv.ReadHeader();

            if (csv.HeaderRecord != null)
            {
                _logger.LogDebug("Reconciliation CSV Headers: {Headers}",
                    string.Join(", ", csv.HeaderRecord));
            }

            while (csv.Read())
            {
                // Counts every data row read, kept or not, so that RowsSkipped can be derived from
                // it later.
                rowNumber++;
                try
                {
                    var record = csv.GetRecord<AmazonReconciliationCsvRow>();
                    if (record != null)
                    {
                        // Skip rows without a valid Payment Reference ID
                        if (string.IsNullOrWhiteSpace(record.PaymentReferenceId))
                        {
                            _logger.LogDebug("Row {RowNumber}: Skipping row with missing Payment Reference ID", rowNumber);
                            continue;
                        }

                        // Skip rows without an Order ID (these are summary/total rows)
                        if (string.IsNullOrWhiteSpace(record.OrderId))
                        {
                            _logger.LogDebug("Row {RowNumber}: Skipping row with missing Order ID", rowNumber);
                            continue;
                        }

                        // Clean Excel formula-wrapped values
                        record.PaymentReferenceId = CleanExcelFormula(record.PaymentReferenceId) ?? record.PaymentReferenceId;
                        record.PaymentIdentifier = CleanExcelFormula(record.PaymentIdentifier);

                        rows.Add(record);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Row {RowNumber}: {Error}", rowNumber, ex.Message);
                    errors.Add($"Row {rowNumber}: {ex.Message}");
                }
            }

            // With no usable rows the result is a success with no charges, zero counts and no date
            // range.
            if (rows.Count == 0)
            {
                return ReconciliationParseResult.Empty();
            }

            // Group rows by Payment Reference ID and convert to DTOs
            var charges = rows
                .GroupBy(r => r.PaymentReferenceId)
                .Select(group => MapToChargeDto(group))
                .ToList();

            // Default dates are excluded so they cannot drag MinDate down to year 1.
            var dates = charges.Select(c => c.ChargeDate).Where(d => d != default).ToList();
            var minDate = dates.Count > 0 ? dates.Min() : (DateOnly?)null;
            var maxDate = dates.Count > 0 ? dates.Max() : (DateOnly?)null;

            _logger.LogInformation(
                "Parsed {RowCount} reconciliation rows into {ChargeCount} charges (Date range: {MinDate} - {MaxDate})",
                rows.Count,
                charges.Count,
                minDate,
                maxDate);

            return new ReconciliationParseResult
            {
                Success = true,
                Charges = charges,
                RowsParsed = rows.Count,
                RowsSkipped = rowNumber - 1 - rows.Count,
                MinDate = minDate,
                MaxDate = maxDate
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse reconciliation CSV");
            return ReconciliationParseResult.Failed($"Failed to parse CSV: {ex.Message}");
        }
    }

    /// <summary>
    /// The StreamReader disposes the stream when it is disposed, so the caller's stream is closed
    /// afterwards. Read errors here are thrown, not turned into a Failed result.
    /// </summary>
    public ReconciliationParseResult Parse(Stream csvStream)
    {
        using var reader = new StreamReader(csvStream);
        var content = reader.ReadToEnd();
        return Parse(content);
    }

    /// <summary>
    /// Headers are trimmed and lowercased before matching, and missing fields, unvalidated headers
    /// and bad data do not raise errors. Absent optional columns therefore simply leave properties
    /// null.
    /// </summary>
    private static CsvConfiguration GetCsvConfiguration()
    {
        return new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            MissingFieldFound = null,
            HeaderValidated = null,
            PrepareHeaderForMatch = args => args.Header.Trim().ToLowerInvariant(),
            BadDataFound = null,
            TrimOptions = TrimOptions.Trim
        };
    }

    /// <summary>
    /// Amount, date, type, card and currency are taken from the first row only. Later rows of the
    /// same charge contribute just their Order IDs, with duplicates removed.
    /// </summary>
    private static AmazonChargeDto MapToChargeDto(IGrouping<string, AmazonReconciliationCsvRow> group)
    {
        // Take the first row for charge-level fields (amount, date, currency)
        var first = group.First();

        // Collect all unique Order IDs associated with this charge
        var orderIds = group.Select(r => r.OrderId).Distinct().ToList();

        return new AmazonChargeDto
        {
            ChargeIdentifier = group.Key,
            ChargeDate = ParseDate(first.TransactionDateStr),
            ChargeAmount = first.PaymentAmount,
            TransactionType = first.TransactionType ?? "Charge",
            CardLast4 = CleanExcelFormula(first.PaymentIdentifier),
            PaymentMethod = first.PaymentInstrumentType,
            Currency = first.Currency,
            OrderIds = orderIds
        };
    }

    /// <summary>
    /// Exact formats are tried first, then invariant-culture parsing, then current-culture parsing.
    /// Blank or unparseable input yields today's date instead of failing, so such a charge is dated
    /// on the day of import.
    /// </summary>
    private static DateOnly ParseDate(string? dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
        {
            return DateOnly.FromDateTime(DateTime.Today);
        }

        dateStr = dateStr.Trim();

        foreach (var format in DateFormats)
        {
            if (DateOnly.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                return result;
            }
        }

        if (DateOnly.TryParse(dateStr, CultureInfo.InvariantCulture, out var invariantParsed))
        {
            return invariantParsed;
        }

        if (DateOnly.TryParse(dateStr, out var parsed))
        {
            return parsed;
        }

        return DateOnly.FromDateTime(DateTime.Today);
    }

    /// <summary>
    /// Unwraps values exported as text formulas so that the inner text is kept. Empty input returns
    /// null, and any other value is returned trimmed.
    /// </summary>
    private static string? CleanExcelFormula(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        value = value.Trim();

        // Pattern: ="value" -> value
        if (value.StartsWith("=\"") && value.EndsWith("\""))
        {
            // Drops the two leading characters and the closing quote: ="1234" has length 7, so
            // Substring(2, 4) gives 1234.
            return value.Substring(2, value.Length - 3);
        }

        // Pattern: ='value' -> value
        if (value.StartsWith("='") && value.EndsWith("'"))
        {
            return value.Substring(2, value.Length - 3);
        }

        return value;
    }
}

/// <summary>
/// The outcome of a parse. On failure only ErrorMessage is set and Charges stays an empty array.
/// </summary>
public record ReconciliationParseResult
{
    public bool Success { get; init; }
    public IReadOnlyList<AmazonChargeDto> Charges { get; init; } = Array.Empty<AmazonChargeDto>();
    public string? ErrorMessage { get; init; }
    public int RowsParsed { get; init; }
    public int RowsSkipped { get; init; }
    public DateOnly? MinDate { get; init; }
    public DateOnly? MaxDate { get; init; }

    public static ReconciliationParseResult Failed(string message) => new()
    {
        Success = false,
        ErrorMessage = message
    };

    public static ReconciliationParseResult Empty() => new()
    {
        Success = true,
        Charges = Array.Empty<AmazonChargeDto>()
    };
}

/// <summary>
/// DTO representing an Amazon charge extracted from a reconciliation report.
/// Each charge may be associated with multiple orders.
/// </summary>
public record AmazonChargeDto
{
    public string ChargeIdentifier { get; init; } = string.Empty;
    public DateOnly ChargeDate { get; init; }
    public decimal ChargeAmount { get; init; }
    public string TransactionType { get; init; } = string.Empty;
    public string? CardLast4 { get; init; }
    public string? PaymentMethod { get; init; }
    public string? Currency { get; init; }
    public List<string> OrderIds { get; init; } = new();
}

public class AmazonReconciliationCsvRow
{
    /// <summary>
    /// Each Name attribute lists header spellings that all map to this property.
    /// </summary>
    [Name("Transaction Date", "transaction date", "TransactionDate")]
    public string? TransactionDateStr { get; set; }

    /// <summary>
    /// Charge ID is accepted as an alternative header for the grouping key.
    /// </summary>
    [Name("Payment Reference ID", "payment reference id", "PaymentReferenceID", "Charge ID", "charge id")]
    public string PaymentReferenceId { get; set; } = string.Empty;

    [Name("Transaction Type", "transaction type", "TransactionType")]
    public string? TransactionType { get; set; }

    /// <summary>
    /// Optional lets the row map without error when this column is absent, leaving the value null.
    /// </summary>
    [Name("Currency", "currency")]
    [Optional]
    public string? Currency { get; set; }

    [Name("Payment Amount", "payment amount", "PaymentAmount")]
    [TypeConverter(typeof(SafeDecimalConverter))]
    public decimal PaymentAmount { get; set; }

    // e.g., "Cards Consolidation", "Credit Card"
    [Name("Payment Instrument Type", "payment instrument type", "PaymentInstrumentType", "Payment Method", "payment method")]
    [Optional]
    public string? PaymentInstrumentType { get; set; }

    // Last 4 of card, may be Excel formula-wrapped
    [Name("Payment Identifier", "payment identifier", "PaymentIdentifier", "Card Last 4")]
    [Optional]
    public string? PaymentIdentifier { get; set; }

    /// <summary>
    /// Rows with an empty Order ID are skipped by Parse.
    /// </summary>
    [Name("Order ID", "order id", "OrderID", "Order Id")]
    public string OrderId { get; set; } = string.Empty;

    [Name("Order Status", "order status", "OrderStatus")]
    [Optional]
    public string? OrderStatus { get; set; }
}
