namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Query intent result from the intent analyzer
/// </summary>
public record QueryIntent(
    bool IsDataQuery,
    string? QueryDescription,
    bool IsFollowUp = false,
    FollowUpType? FollowUpType = null,
    bool IsCategorizationRequest = false,
    bool IsHelpQuery = false);
