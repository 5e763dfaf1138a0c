using RenlaRa.Application.StatementExtractor.DTOs;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// Shared mutable state for the Statement Extractor wizard.
/// Passed by reference to all step view models so they can read and update extraction progress.
/// </summary>
public class StatementExtractorWizardState
{
    /// <summary>Gets or sets the raw bytes of the selected PDF file.</summary>
    public byte[]? PdfBytes { get; set; }

    /// <summary>Gets or sets the display filename of the selected PDF.</summary>
    public string? PdfFilename { get; set; }

    /// <summary>Gets or sets the bank name detected or confirmed during extraction.</summary>
    public string BankName { get; set; } = string.Empty;

    /// <summary>Gets or sets the account type (e.g. "Current").</summary>
    public string AccountType { get; set; } = string.Empty;

    /// <summary>Gets or sets the fingerprint string used to identify the bank.</summary>
    public string BankFingerprint { get; set; } = string.Empty;

    /// <summary>Gets or sets the result of the initial extraction.</summary>
    public InitialExtractionResult? InitialExtraction { get; set; }

    /// <summary>Gets or sets the script for the generated parser.</summary>
    public string GeneratedScript { get; set; } = string.Empty;

    /// <summary>Gets or sets the confidence score of the generated parser.</summary>
    public double Confidence { get; set; }

    /// <summary>Gets or sets who generated the parser.</summary>
    public string? GeneratedBy { get; set; }

    /// <summary>Gets or sets the transactions successfully parsed in the final test run.</summary>
    public List<ParsedTransactionPreview> ParsedTransactions { get; set; } = [];

    /// <summary>Gets or sets the most recent generation result.</summary>
    public ParserGenerationResult? LastResult { get; set; }

    /// <summary>Gets or sets the balance validation result.</summary>
    public BalanceValidationResult? BalanceValidation { get; set; }

    /// <summary>Gets or sets the number of iterations performed.</summary>
    public int IterationCount { get; set; }

    /// <summary>Gets or sets the question the engine is currently asking the user, if any.</summary>
    public string? ClarificationQuestion { get; set; }

    /// <summary>Gets or sets the interview result.</summary>
    public InterviewResult? InterviewResult { get; set; }

    /// <summary>Gets or sets the analysis explaining why the parser failed.</summary>
    public string? Analysis { get; set; }

    /// <summary>Gets or sets the ID of the locally saved statement parser record.</summary>
    public Guid? ParserId { get; set; }

    /// <summary>Gets or sets whether a matching parser already exists in Azure.</summary>
    public bool AzureParserAvailable { get; set; }

    /// <summary>Gets or sets the feedback history from all iterations.</summary>
    public List<string> FeedbackHistory { get; set; } = [];

    /// <summary>Gets or sets the warnings.</summary>
    public List<string> Warnings { get; set; } = [];
}
