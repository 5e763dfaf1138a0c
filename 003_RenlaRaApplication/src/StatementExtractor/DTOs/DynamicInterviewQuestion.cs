namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// A dynamically generated interview question based on statement analysis.
/// Questions are not hardcoded  the LLM decides which questions are needed
/// based on the unique structure of each statement.
/// </summary>
public record DynamicInterviewQuestion
{
    /// <summary>Unique identifier (e.g. "opening_balance", "currency", "sign_convention").</summary>
    public string QuestionId { get; init; } = string.Empty;

    /// <summary>The question text to show the user.</summary>
    public string QuestionText { get; init; } = string.Empty;

    /// <summary>What the analysis detected (shown as context for the question).</summary>
    public string DetectedValue { get; init; } = string.Empty;

    /// <summary>Expected answer type: "yes_no", "number", "text", "currency", "date".</summary>
    public string QuestionType { get; init; } = "yes_no";
}
