namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Abstraction for web research services that can look up payee information.
/// Implementations can use Jina, Tavily, or other web search APIs.
/// </summary>
public interface IWebResearchService
{
    /// <summary>
    /// Whether the service is properly configured and available
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Research a payee name to get additional context for categorization
    /// </summary>
    /// <param name="payeeName">The payee name to research</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Research result with business description, or empty result if not found</returns>
    Task<WebResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default);
}
