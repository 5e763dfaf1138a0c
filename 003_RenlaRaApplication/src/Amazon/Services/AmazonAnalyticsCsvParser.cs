using System.Globalization;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Services;

/// <summary>
/// Parses Amazon Order Analytics CSV exports from Amazon Seller Central business reports.
/// </summary>
public class AmazonAnalyticsCsvParser : IAmazonAnalyticsCsvParser
{
    private readonly ILogger<AmazonAnalyticsCsvParser> _logger;

    // Common Amazon date formats
    private static readonly string[] DateFormats =
    [
        "yyyy-MM-dd",
        "MM/dd/yyyy",
        "M/d/yyyy",
        "dd/MM/yyyy",
        "d/M/yyyy",
        "MMM d, yyyy",
        "MMMM d, yyyy",
        "d MMM yyyy",
        "d MMMM yyyy"
    ];

    public AmazonAnalyticsCsvParser(ILogger<AmazonAnalyticsCsvParser> logger)
    {
        _logger = logger;
    }

    public Task<CsvParseResult> ParseAsync(string csvContent, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(csvContent))
        {
            return Task.FromResult(CsvParseResult.Failed("CSV content is empty."));
        }

        try
        {
            using var reader = new StringReader(csvContent);
            using var csv = new CsvReader(reader, GetCsvConfiguration());

            var rows = new List<AmazonCsvRow>();
            var errors = new List<CsvRowError>();
            // Row numbers count the header as row 1, so the first data row is reported as row 2.
            var rowNumber = 1; // Start at 1 for header

            // Read header
            csv.Read();
            csv.ReadHeader();

            // Log actual header names for debugging
            var headers = csv.HeaderRecord;
            if (headers != null)
            {
                _logger.LogDebug("CSV Headers: {Headers}", string.Join(", ", headers));

                // Log a sample of amount-related headers
                var amountHeaders = headers.Where(h =>
                    h.Contains("total", StringComparison.OrdinalIgnoreCase) ||
                    h.Contains("amount", StringComparison.OrdinalIgnoreCase) ||
                    h.Contains("net", StringComparison.OrdinalIgnoreCase)).ToList();
                _logger.LogDebug("Amount-related headers: {AmountHeaders}", string.Join(", ", amountHeaders));
            }

            while (csv.Read())
            {
                rowNumber++;
                ct.ThrowIfCancellationRequested();

                try
                {
                    var row = csv.GetRecord<AmazonCsvRow>();
                    if (row != null)
                    {
                        // Skip rows with missing required fields
                        if (string.IsNullOrWhiteSpace(row.OrderId))
                        {
                            _logger.LogDebug("Row {RowNumber}: Skipping row with missing Order ID", rowNumber);
                            errors.Add(new CsvRowError(rowNumber, "Order ID", "Missing required Order ID"));
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(row.ProductTitle))
                        {
                            _logger.LogDebug("Row {RowNumber}: Skipping row with missing Product Title", rowNumber);
                            errors.Add(new CsvRowError(rowNumber, "Title", "Missing required Product Title"));
                            continue;
                        }

                        // Log first few rows to debug parsing issues
                        if (rowNumber <= 7 || row.ItemTotal == 0)
                        {
                            _logger.LogDebug(
                                "Row {RowNumber}: OrderId={OrderId}, ItemTotal={ItemTotal}, OrderTotal={OrderTotal}, Title={Title}",
                                rowNumber,
                                row.OrderId,
                                row.ItemTotal,
                                row.Total,
                                row.ProductTitle?.Substring(0, Math.Min(30, row.ProductTitle?.Length ?? 0)));
                        }

                        rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    // Extract just the member name from error messages for cleaner output
                    var errorMessage = ex.Message;
                    if (ex.Message.Contains("MemberName:"))
                    {
                        // When the exception names a member, only that name is reported, e.g.
                        // "Invalid value for 'Quantity'". Otherwise the full message is kept.
                        var match = Regex.Match(ex.Message, @"MemberName:\s*(\w+)");
                        if (match.Success)
                        {
                            errorMessage = $"Invalid value for '{match.Groups[1].Value}'";
                        }
                    }
                    _logger.LogWarning("Row {RowNumber}: {Error}", rowNumber, errorMessage);
                    errors.Add(new CsvRowError(rowNumber, "Row", errorMessage));
                }
            }

            // When every row failed or was skipped as invalid, the result is Empty rather than
            // Succeeded, and the collected row errors are not returned.
            if (rows.Count == 0)
            {
                return Task.FromResult(CsvParseResult.Empty());
            }

            // Track skipped rows
            var skippedCount = 0;

            // Pre-process rows: filter cancelled, parse shipDate, create order groups
            // Using shipment-level grouping (OrderId + ShipmentDate) to support split shipments
            var processedRows = rows
                .Select(r => (
                    Row: r,
                    OrderDate: ParseDate(r.OrderDateStr),
                    EffectiveShipDate: !string.IsNullOrWhiteSpace(r.ShipDateStr)
                        ? ParseDate(r.ShipDateStr)
                        : ParseDate(r.OrderDateStr)))
                .Where(x =>
                {
                    if (x.Row.Status?.Equals("Cancelled", StringComparison.OrdinalIgnoreCase) == true ||
                        x.Row.Status?.Equals("Canceled", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        skippedCount++;
                        return false;
                    }
                    // Rows with a zero item total are dropped here, and this includes rows whose
                    // amount failed to parse, because SafeDecimalConverter turns those into 0.
                    if (x.Row.ItemTotal == 0)
                    {
                        skippedCount++;
                        return false;
                    }
                    return true;
                })
                .ToList();

            // Group by OrderId + ShipDate (shipment-level) to handle split shipments
            var orders = processedRows
                .GroupBy(x => (x.Row.OrderId, ShipDate: x.EffectiveShipDate))
                .Select(group => MapToOrderDto(group))
                .ToList();

            // Validate data quality - count shipments with item total mismatches
            var mismatchCount = 0;
            // This grouping must use the same key as the order grouping above, or mismatch counts
            // will not line up with the orders returned.
            foreach (var group in processedRows.GroupBy(x => (x.Row.OrderId, ShipDate: x.EffectiveShipDate)))
            {
                // A difference from the order total is expected with split shipments, because each
                // shipment row carries the whole order's total.
                var sumItemTotals = group.Sum(x => x.Row.ItemTotal);
                var orderTotal = group.First().Row.Total;

                // A shipment with no order total (zero) is never counted, since there is nothing
                // to compare against. Example: items 10.00 + 5.00 against a total of 15.50 differ
                // by 0.50 and count once.
                if (Math.Abs(sumItemTotals - orderTotal) > 0.01m && orderTotal > 0)
                {
                    mismatchCount++;
                    // Log at debug level since this is expected for split shipments and orders with fees/coupons
                    _logger.LogDebug(
                        "Order {OrderId}: Sum of Item Net Totals ({SumItemTotals:C2}) differs from Order Net Total ({OrderNetTotal:C2}). Difference: {Difference:C2} (expected for split shipments/fees)",
                        group.First().Row.OrderId,
                        sumItemTotals,
                        orderTotal,
                        Math.Abs(sumItemTotals - orderTotal));
                }
            }

            if (mismatchCount > 0)
            {
                _logger.LogInformation(
                    "{MismatchCount} orders have Item Net Total sum different from Order Net Total (expected for split shipments, promotions, fees)",
                    mismatchCount);
            }

            _logger.LogInformation(
                "Parsed {RowCount} CSV rows into {OrderCount} orders ({SkippedCount} skipped, {ErrorCount} errors)",
                rows.Count,
                orders.Count,
                skippedCount,
                errors.Count);

            if (errors.Count > 0)
            {
                _logger.LogWarning("CSV import completed with {ErrorCount} row errors", errors.Count);
            }

            return Task.FromResult(CsvParseResult.Succeeded(orders, rows.Count, skippedCount, errors));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse Amazon CSV");
            return Task.FromResult(CsvParseResult.Failed($"Failed to parse CSV: {ex.Message}"));
        }
    }

    private static CsvConfiguration GetCsvConfiguration()
    {
        return new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            MissingFieldFound = null, // Allow missing fields
            HeaderValidated = null,
            PrepareHeaderForMatch = args => args.Header.Trim().ToLowerInvariant(),
            BadDataFound = null, // Don't throw on bad data
            TrimOptions = TrimOptions.Trim
        };
    }

    /// <summary>
    /// Builds one order per shipment. Order-level fields come from the first row of the group, so
    /// when rows of a split shipment disagree, the first row wins.
    /// </summary>
    private static AmazonOrderDto MapToOrderDto(
        IGrouping<(string OrderId, DateOnly ShipDate), (AmazonCsvRow Row, DateOnly OrderDate, DateOnly EffectiveShipDate)> group)
    {
        var first = group.First();
        var firstRow = first.Row;

        var items = group.Select(x => new AmazonOrderItemDto
        {
            ProductTitle = x.Row.ProductTitle,
            ASIN = x.Row.ASIN,
            Quantity = x.Row.Quantity > 0 ? x.Row.Quantity : 1,
            UnitPrice = x.Row.UnitPrice > 0 ? x.Row.UnitPrice : x.Row.ItemTotal,
            ItemTotal = x.Row.ItemTotal,
            Tax = x.Row.Tax,
            Seller = x.Row.Seller,
            AmazonCategory = x.Row.Category
        }).ToList();

        // Calculate totals from items if not provided directly
        // Use CSV "Order Net Total" as GrandTotal per client requirement
        var calculatedSubTotal = firstRow.OrderSubtotal > 0
            ? firstRow.OrderSubtotal
            : items.Sum(i => i.ItemTotal - i.Tax);

        var shippingTotal = firstRow.ShippingCharge;

        var taxTotal = firstRow.OrderTax > 0
            ? firstRow.OrderTax
            : items.Sum(i => i.Tax);

        // Use CSV OrderNetTotal directly - don't recalculate
        var grandTotal = firstRow.Total > 0
            ? firstRow.Total
            : items.Sum(i => i.ItemTotal) + shippingTotal;

        // Determine payment identifier and card
        // v1.0.4.53: "N/A" is Amazon's placeholder when no identifier is available -- treat as empty so fall through to other sources.
        var paymentIdentifier = CleanExcelFormula(firstRow.PaymentIdentifier);
        // An identifier of "N/A" or "NA" counts as missing, so the last four digits are taken from
        // the payment method text instead.
        var cardLast4 = IsUsableValue(paymentIdentifier)
            ? paymentIdentifier
            : ExtractCardLast4(firstRow.PaymentMethod);

        // Payment amount - actual charge, may differ due to refunds
        var paymentAmount = firstRow.PaymentAmount > 0 ? firstRow.PaymentAmount : grandTotal;

        // Bank charge identifier - this is what appears on bank statements
        var chargeIdentifier = CleanExcelFormula(firstRow.ChargeIdentifier);

        return new AmazonOrderDto
        {
            OrderId = group.Key.OrderId,
            ShipmentId = $"{group.Key.OrderId}|{group.Key.ShipDate:yyyyMMdd}",
            OrderDate = first.OrderDate,
            ShipDate = group.Key.ShipDate,
            PaymentMethod = firstRow.PaymentMethod,
            CardLast4 = cardLast4,
            ChargeIdentifier = chargeIdentifier,
            ShipTo = firstRow.ShipTo,
            Status = firstRow.Status,
            CostCenter = firstRow.CostCenter,
            PurchaseOrderNumber = firstRow.PurchaseOrderNumber,
            Items = items,
            SubTotal = calculatedSubTotal,
            ShippingTotal = shippingTotal,
            TaxTotal = taxTotal,
            GrandTotal = grandTotal,
            PaymentAmount = paymentAmount
        };
    }

    /// <summary>
    /// This never fails. A blank or unrecognised date becomes today's date, so bad dates silently
    /// turn into the import day and can split or merge shipment groups.
    /// </summary>
    private static DateOnly ParseDate(string? dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
        {
            return DateOnly.FromDateTime(DateTime.Today);
        }

        dateStr = dateStr.Trim();

        // Try exact formats first
        foreach (var format in DateFormats)
        {
            // The formats are tried in order, so an ambiguous value like 03/04/2024 matches
            // MM/dd/yyyy (March 4) before dd/MM/yyyy is ever reached.
            if (DateOnly.TryParseExact(dateStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                return result;
            }
        }

        // Fallback to general parsing
        if (DateOnly.TryParse(dateStr, CultureInfo.InvariantCulture, out var parsed))
        {
            return parsed;
        }

        // Try with current culture
        if (DateOnly.TryParse(dateStr, out var parsedLocal))
        {
            return parsedLocal;
        }

        return DateOnly.FromDateTime(DateTime.Today);
    }

    /// <summary>
    /// v1.0.4.53: Amazon's standard export uses 'N/A' when a payment- or charge-identifier is not available.
    /// Treat these as empty rather than using them as values.
    /// </summary>
    private static bool IsUsableValue(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) &&
               !value.Equals("N/A", StringComparison.OrdinalIgnoreCase) &&
               !value.Equals("NA", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Removes Excel formula formatting from Amazon CSV values.
    /// Amazon exports use ="value" format to prevent Excel auto-formatting.
    /// </summary>
    /// <example>
    /// Input: ="1234567890123456"
    /// Output: 1234567890123456
    /// </example>
    private static string? CleanExcelFormula(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        value = value.Trim();

        // Remove Excel formula prefix and quotes: ="value"
        if (value.StartsWith("=\"") && value.EndsWith("\""))
        {
            // For example, ="1234" becomes 1234. A value reduced to whitespace is returned as
            // null.
            value = value[2..^1]; // Remove =" from start and " from end
        }
        // Handle alternate format: ='value' (single quotes)
        else if (value.StartsWith("='") && value.EndsWith("'"))
        {
            value = value[2..^1];
        }

        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static string? ExtractCardLast4(string? paymentMethod)
    {
        if (string.IsNullOrEmpty(paymentMethod))
            return null;

        // Common patterns: "Visa ending in 1234", "****1234", "Card 1234"
        var match = Regex.Match(paymentMethod, @"(\d{4})$");
        if (match.Success)
            return match.Groups[1].Value;

        match = Regex.Match(paymentMethod, @"\*+(\d{4})");
        if (match.Success)
            return match.Groups[1].Value;

        return null;
    }
}

/// <summary>
/// Custom CSV converter for decimal values that may contain invalid data.
/// </summary>
public class SafeDecimalConverter : DecimalConverter
{
    public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
    {
        // Handle empty, null, or invalid values
        if (string.IsNullOrWhiteSpace(text) ||
            text.Equals("N/A", StringComparison.OrdinalIgnoreCase) ||
            text.Equals("NA", StringComparison.OrdinalIgnoreCase) ||
            text.Equals("-", StringComparison.Ordinal))
        {
            return 0m;
        }

        // Remove common formatting characters
        text = text.Trim().Trim('"').Trim('$').Replace(",", "").Trim();

        // Try to parse
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
        {
            return result;
        }

        // Return 0 for unparseable values
        return 0m;
    }
}

/// <summary>
/// Custom CSV converter for integer values that may contain invalid data.
/// </summary>
public class SafeIntConverter : Int32Converter
{
    public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
    {
        // Handle empty, null, or invalid values - default to 1 for quantities
        if (string.IsNullOrWhiteSpace(text) ||
            text.Equals("N/A", StringComparison.OrdinalIgnoreCase) ||
            text.Equals("NA", StringComparison.OrdinalIgnoreCase) ||
            text.Equals("-", StringComparison.Ordinal))
        {
            // Missing values default to 1 even when this converter is not mapped to a quantity.
            return 1; // Default quantity to 1
        }

        // Remove common formatting characters
        text = text.Trim();

        // Try to parse
        if (int.TryParse(text, out var result))
        {
            // Zero and negative quantities become 1, so a row can never carry a quantity below 1.
            return result > 0 ? result : 1; // Ensure positive quantity, default to 1
        }

        // Return 1 for unparseable values
        return 1;
    }
}
