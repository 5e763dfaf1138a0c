using System.Text.Json;
using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Flexible decimal converter that handles both string (with $ and ,) and numeric JSON values
/// </summary>
public class FlexibleDecimalConverter : JsonConverter<decimal?>
{
    /// <summary>
    /// Returns null for an explicit JSON null, a blank string, an unparsable string and any other
    /// token kind such as a bool or object, so callers cannot tell "absent" from "garbage".
    /// </summary>
    public override decimal? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;
            case JsonTokenType.Number:
                return reader.GetDecimal();
            // Strings like "$1,234.56" become 1234.56. A leading minus or parentheses are left for
            // decimal.TryParse, so "(12.00)" yields -12.
            case JsonTokenType.String:
                var strValue = reader.GetString();
                if (string.IsNullOrWhiteSpace(strValue))
                    return null;
                // Remove $ and , then parse
                strValue = strValue.Replace("$", "").Replace(",", "").Trim();
                // TryParse uses the invariant culture, so a dot is the decimal separator. Since every
                // comma has already been stripped, a comma-decimal string such as "12,50" reads as 1250.
                return decimal.TryParse(strValue, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowParentheses,
                    System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : null;
            default:
                return null;
        }
    }

    /// <summary>
    /// Always writes a JSON number, never the original "$" string, so a round trip normalizes the
    /// format.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, decimal? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
            writer.WriteNumberValue(value.Value);
        else
            writer.WriteNullValue();
    }
}

/// <summary>
/// Flexible non-nullable decimal converter - handles both string (with $ and ,) and numeric JSON values
/// </summary>
public class FlexibleDecimalNonNullableConverter : JsonConverter<decimal>
{
    /// <summary>
    /// Unlike the nullable converter, every unreadable input becomes 0m, including JSON null. A
    /// zero Amount can therefore mean either a real zero or a failed parse.
    /// </summary>
    public override decimal Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            // A Number token that does not fit in decimal makes GetDecimal throw, so overflow is
            // not folded into 0m.
            case JsonTokenType.Number:
                return reader.GetDecimal();
            case JsonTokenType.String:
                var strValue = reader.GetString();
                if (string.IsNullOrWhiteSpace(strValue))
                    return 0m;
                // Remove $ and , then parse
                strValue = strValue.Replace("$", "").Replace(",", "").Trim();
                // "$-5.00" parses to -5 because only "$" and "," are removed, and "($5.00)" parses
                // to -5 as well. The sign convention of the source is kept as is.
                return decimal.TryParse(strValue, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowParentheses,
                    System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : 0m;
            default:
                return 0m;
        }
    }

    public override void Write(Utf8JsonWriter writer, decimal value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}

/// <summary>
/// Flexible DateOnly converter - handles multiple date formats
/// </summary>
public class FlexibleDateOnlyConverter : JsonConverter<DateOnly?>
{
    /// <summary>
    /// Order matters: the first matching format wins. "03/04/2024" matches "MM/dd/yyyy" as March 4
    /// before "dd/MM/yyyy" is tried, so the day-first form only applies when the first number is
    /// above 12.
    /// </summary>
    private static readonly string[] DateFormats = new[]
    {
        "yyyy-MM-dd",
        "MM/dd/yyyy",
        "M/d/yyyy",
        "dd/MM/yyyy",
        "yyyy/MM/dd",
        "MMM dd, yyyy",
        "MMMM dd, yyyy"
    };

    /// <summary>
    /// A non-string, non-null token such as a number makes GetString throw rather than return null.
    /// </summary>
    public override DateOnly? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return null;

        var dateStr = reader.GetString();
        if (string.IsNullOrWhiteSpace(dateStr))
            return null;

        // Try each format
        foreach (var format in DateFormats)
        {
            // A null provider means the current culture, which affects the month names in the
            // "MMM" and "MMMM" formats.
            if (DateOnly.TryParseExact(dateStr, format, null, System.Globalization.DateTimeStyles.None, out var date))
                return date;
        }

        // Fallback to DateTime.Parse
        if (DateTime.TryParse(dateStr, out var dt))
            return DateOnly.FromDateTime(dt);

        // Returns null, not an exception, for unrecognised text, so the property is left empty and
        // the row may be filtered out later.
        return null;
    }

    /// <summary>
    /// Always writes ISO "yyyy-MM-dd" whatever format was read.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DateOnly? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
            writer.WriteStringValue(value.Value.ToString("yyyy-MM-dd"));
        else
            writer.WriteNullValue();
    }
}

/// <summary>
/// Result from PDF extraction service
/// </summary>
public class PdfExtractionResult
{
    /// <summary>
    /// Whether extraction was successful
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Error message if extraction failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Extractor that was used
    /// </summary>
    public string ExtractorUsed { get; set; } = string.Empty;

    /// <summary>
    /// Overall confidence score (0.0 - 1.0)
    /// </summary>
    public double Confidence { get; set; }

    /// <summary>
    /// Processing time in milliseconds
    /// </summary>
    public int ProcessingTimeMs { get; set; }

    /// <summary>
    /// Statement metadata
    /// </summary>
    public PdfStatementMetadata Metadata { get; set; } = new();

    /// <summary>
    /// Extracted transactions
    /// </summary>
    public List<PdfExtractedTransaction> Transactions { get; set; } = new();

    /// <summary>
    /// Transaction sections (e.g., "Payments", "Fees", "Interest Charged")
    /// </summary>
    public List<PdfTransactionSection> Sections { get; set; } = new();
}

/// <summary>
/// Metadata extracted from statement header
/// </summary>
public class PdfStatementMetadata
{
    public string? BankName { get; set; }
    public string? AccountNumber { get; set; }
    [JsonConverter(typeof(FlexibleDateOnlyConverter))]
    public DateOnly? StatementStartDate { get; set; }
    [JsonConverter(typeof(FlexibleDateOnlyConverter))]
    public DateOnly? StatementEndDate { get; set; }
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? BeginningBalance { get; set; }
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? EndingBalance { get; set; }
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? TotalDeposits { get; set; }
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? TotalWithdrawals { get; set; }

    /// <summary>
    /// Account type detected from statement (e.g., "checking", "savings", "credit card", "loan")
    /// </summary>
    public string? AccountType { get; set; }

    /// <summary>
    /// Transaction sections found in statement (e.g., "Payments", "Fees", "Interest Charged")
    /// </summary>
    public List<string> DetectedSections { get; set; } = new();
}

/// <summary>
/// Individual transaction extracted from PDF
/// </summary>
public class PdfExtractedTransaction
{
    public int RowNumber { get; set; }
    [JsonConverter(typeof(FlexibleDateOnlyConverter))]
    public DateOnly? Date { get; set; }
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// This is the only amount that is non-nullable. Missing or unreadable values arrive as 0m
    /// instead of null.
    /// </summary>
    [JsonConverter(typeof(FlexibleDecimalNonNullableConverter))]
    public decimal Amount { get; set; }
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? Balance { get; set; }
    public string? Reference { get; set; }
    public string? Category { get; set; }
    public string TransactionType { get; set; } = "unknown";
    public string? RawText { get; set; }
    /// <summary>
    /// Defaults to 1.0 when the sidecar omits the field.
    /// </summary>
    public double Confidence { get; set; } = 1.0;

    /// <summary>
    /// Section this transaction belongs to (e.g., "Payments", "Fees", "Interest Charged")
    /// </summary>
    public string? SectionName { get; set; }

    /// <summary>
    /// Principal portion of a mortgage/loan payment — payment-breakdown bridging.
    /// Only populated by mortgage parsers; null for all other transactions.
    /// </summary>
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? PrincipalAmount { get; set; }

    /// <summary>
    /// Interest portion of a mortgage/loan payment — payment-breakdown bridging.
    /// </summary>
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? InterestAmount { get; set; }

    /// <summary>
    /// Escrow portion of a mortgage/loan payment — payment-breakdown bridging.
    /// </summary>
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? EscrowAmount { get; set; }

    /// <summary>
    /// Total financed amount for installment transactions (prefixed "I" in Apple Card)
    /// </summary>
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? TotalFinanced { get; set; }

    /// <summary>
    /// Check image data (base64 encoded, for check transactions)
    /// </summary>
    public string? CheckImageBase64 { get; set; }

    /// <summary>
    /// Payee extracted from check OCR (for check transactions)
    /// </summary>
    public string? OcrPayee { get; set; }
}

/// <summary>
/// Section of transactions within a statement
/// </summary>
public class PdfTransactionSection
{
    public string SectionName { get; set; } = string.Empty;
    public List<PdfExtractedTransaction> Transactions { get; set; } = new();
    [JsonConverter(typeof(FlexibleDecimalConverter))]
    public decimal? SectionTotal { get; set; }
}
