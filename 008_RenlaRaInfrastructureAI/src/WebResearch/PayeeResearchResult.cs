namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// What a web search found out about a payee.
/// </summary>
public record PayeeResearchResult
{
    public string PayeeName { get; init; } = string.Empty;

    public bool Success { get; init; }

    public string? BusinessDescription { get; init; }

    public string? BusinessType { get; init; }

    public string? Industry { get; init; }

    public string? SourceUrl { get; init; }

    public List<string> SearchSnippets { get; init; } = new();

    public string? ErrorMessage { get; init; }

    public static PayeeResearchResult Failed(string payeeName, string errorMessage) => new()
    {
        PayeeName = payeeName,
        Success = false,
        ErrorMessage = errorMessage
    };

    public static PayeeResearchResult NotFound(string payeeName) => new()
    {
        PayeeName = payeeName,
        Success = false,
        ErrorMessage = "No information found"
    };
}
