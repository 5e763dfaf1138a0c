namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// Result of the user interview used to clarify ambiguous statement structures.
/// </summary>
public record InterviewResult
{
    /// <summary>User-confirmed opening balance (null if user declined).</summary>
    public decimal? VerifiedOpeningBalance { get; init; }

    /// <summary>True if the user confirmed the opening balance is correct.</summary>
    public bool OpeningBalanceConfirmed { get; init; }

    /// <summary>True if the user confirmed whether the opening balance is a Dr or Cr.</summary>
    public bool OpeningBalanceSignCorrect { get; init; }

    /// <summary>User-confirmed closing balance (null if user declined).</summary>
    public decimal? VerifiedClosingBalance { get; init; }

    /// <summary>True if the user confirmed the closing balance is correct.</summary>
    public bool ClosingBalanceConfirmed { get; init; }

    /// <summary>True if the user confirmed whether the closing balance is a Dr or Cr.</summary>
    public bool ClosingBalanceSignCorrect { get; init; }

    /// <summary>User-confirmed statement start date (null if unknown).</summary>
    public string? VerifiedStartDate { get; init; }

    /// <summary>True if the user confirmed the start date.</summary>
    public bool StartDateConfirmed { get; init; }

    /// <summary>User-confirmed statement end date (null if unknown).</summary>
    public string? VerifiedEndDate { get; init; }

    /// <summary>True if the user confirmed the end date.</summary>
    public bool EndDateConfirmed { get; init; }

    /// <summary>True if user confirmed the statement has separate Debit/Credit columns.</summary>
    public bool HasSeparateSections { get; init; }

    /// <summary>True if user confirmed the amounts are shown as positive (and sign is determined by section/context).</summary>
    public bool AllAmountsPositive { get; init; }

    /// <summary>
    /// Answers to dynamically detected questions from the pre-analysis step.
    /// Keyed by question_id from the LLM analysis.
    /// </summary>
    public List<InterviewQuestionAnswer> DynamicAnswers { get; init; } = new();
}

/// <summary>
/// Answer to a single dynamically detected interview question.
/// </summary>
public record InterviewQuestionAnswer
{
    /// <summary>
    /// Matched against DynamicInterviewQuestion.QuestionId; defaults to empty rather than null, so
    /// an unset id never throws but also matches no question.
    /// </summary>
    public string QuestionId { get; init; } = string.Empty;
    /// <summary>The question that was asked (for context in the parser prompt).</summary>
    public string QuestionText { get; init; } = string.Empty;
    /// <summary>
    /// Free text whatever the question type; numbers, currencies and dates arrive as strings and
    /// must be parsed by whoever reads them.
    /// </summary>
    public string Answer { get; init; } = string.Empty;
    /// <summary>
    /// Separate from Answer: an answer can be present yet unconfirmed, and Confirmed can be true
    /// with an empty Answer, so check both.
    /// </summary>
    public bool Confirmed { get; init; }
}
