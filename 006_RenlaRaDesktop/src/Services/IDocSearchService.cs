namespace RenlaRa.Desktop.Services;

/// <summary>
/// Searches help documentation. Returns the topic ID for direct navigation,
/// plus optionally an AI-generated answer synthesized from the matched content.
/// </summary>
public interface IDocSearchService
{
    /// <summary>Search help docs for topics matching the query.</summary>
    Task<DocSearchResult> SearchAsync(string query, CancellationToken cancellationToken = default);

    /// <summary>Whether an LLM client is available for AI answer synthesis.</summary>
    bool IsAIAvailable { get; }
}
