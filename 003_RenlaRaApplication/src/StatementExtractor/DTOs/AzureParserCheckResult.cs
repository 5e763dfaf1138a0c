/*
 * Immutable records carrying a parser's blob lookup details and the first pass over a statement,
 * all set through init-only properties. AzureParserCheckResult comes back from the parser check
 * handler with Exists false and every other field null when storage is unconfigured or the check
 * throws.
 */
namespace RenlaRa.Application.StatementExtractor.DTOs;

public record AzureParserCheckResult
{
    public bool Exists { get; init; }
    public string? BlobUrl { get; init; }
    /// <summary>The parser script itself, filled by DownloadParserAsync.</summary>
    public string? ScriptContent { get; init; }
    public string? BankName { get; init; }
    public string? AccountType { get; init; }
    public double? Confidence { get; init; }
    public int? Version { get; init; }
    public string? GeneratedBy { get; init; }
    public DateTime? PublishedAt { get; init; }
}

public record InitialExtractionResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public string? BankName { get; init; }
    public string? AccountType { get; init; }
    public string? Fingerprint { get; init; }
    /// <summary>
    /// Not nullable, so it reads 0 when left unset.
    /// </summary>
    public double FingerprintConfidence { get; init; }

    public decimal? OpeningBalance { get; init; }
    public decimal? ClosingBalance { get; init; }
    public string? StartDate { get; init; }
    public string? EndDate { get; init; }
    public string? AmountFormat { get; init; }
    /// <summary>
    /// Both list properties start empty rather than null, so callers can enumerate them without a
    /// null check.
    /// </summary>
    public List<string> DetectedSections { get; init; } = new();
    public string? DateFormat { get; init; }
    public bool? HasSeparateDebitCredit { get; init; }

    public List<DynamicInterviewQuestion> SuggestedQuestions { get; init; } = new();
}
