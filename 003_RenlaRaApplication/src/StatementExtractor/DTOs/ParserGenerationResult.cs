namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// Result of AI-powered parser script generation.
/// May include a generated script or a clarification question when uncertain.
/// </summary>
public record ParserGenerationResult
{
    /// <summary>The generated parser script (JavaScript or Python).</summary>
    public string Script { get; init; } = string.Empty;

    /// <summary>Confidence level (0.0 to 1.0) for the generated script.</summary>
    public double Confidence { get; init; }

    /// <summary>Name of the LLM model used for generation.</summary>
    public string GeneratedBy { get; init; } = string.Empty;

    /// <summary>Brief analysis of the detected statement format (if determined).</summary>
    public string? Analysis { get; init; }

    /// <summary>Test transactions extracted by the generated script (for preview).</summary>
    public List<ParsedTransactionPreview> Transactions { get; init; } = new();

    /// <summary>Balance validation result (if PDF contained opening/closing balances).</summary>
    public BalanceValidationResult? BalanceValidation { get; init; }

    /// <summary>Warnings about extracted data.</summary>
    public List<string> Warnings { get; init; } = new();

    /// <summary>
    /// Question for the user when the AI is uncertain about the format.
    /// Non-null triggers the interview modal instead of showing the script directly.
    /// </summary>
    public string? ClarificationQuestion { get; init; }
}
