namespace RenlaRa.Application.AI.Learning;

/// <summary>
/// Represents the result of a learning operation.
/// </summary>
public record LearningResult(
    bool Success,
    string? RuleCreated = null,
    string? PayeeMasterUpdated = null,
    string? ErrorMessage = null
);
