using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Desktop.Content;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Searches RenlaRa documentation using a cloud AI provider.
/// Sends the full documentation context and user question to a cloud AI,
/// which answers using only the documentation (no training data).
/// Uses cloud APIs to avoid CPU load during user operation (GC, QuestPDF, etc).
/// </summary>
public class DocSearchService : IDocSearchService
{
    private readonly IUserGuideService _guideService;
    private readonly IChatAIService _chatAIService;
    private readonly ILogger<DocSearchService>? _logger;

    private const string SystemPrompt = """
        You are the RenlaRa documentation assistant. Answer the user's question
        using ONLY the documentation provided below. Be concise and practical — aim for
        3-8 sentences or short numbered steps. Format with markdown.

        If the documentation doesn't cover the question, say so briefly and suggest
        checking the Quick Guide (F1) or AI Assistant for data queries.

        Do not make up features that aren't described in the documentation.
        Do not include greetings or pleasantries — just answer the question directly.
        """;

    /// <summary>
    /// Creates the documentation search service.
    /// </summary>
    public DocSearchService(
        IUserGuideService guideService,
        IChatAIService chatAIService,
        ILogger<DocSearchService>? logger = null)
    {
        _guideService = guideService;
        _chatAIService = chatAIService;
        _logger = logger;
    }

    /// <summary>
    /// Whether any cloud AI provider is available for doc search.
    /// </summary>
    public bool IsAIAvailable => GetBestProvider() != null;

    /// <inheritdoc />
    public async Task<DocSearchResult> SearchAsync(string query, CancellationToken cancellationToken = default)
    {
        // Blank input fails at once, before any topic search or provider call.
        if (string.IsNullOrWhiteSpace(query))
        {
            return DocSearchResult.Failed("Please enter a question.");
        }

        // Do a keyword search first to find relevant topics
        var matchingTopics = _guideService.SearchTopics(query);
        // At most three topic ids are used both as AI context and as the sources returned with an
        // answer.
        var topicIds = matchingTopics.Take(3).Select(t => t.Id).ToList();

        // Check if cloud AI is available
        var provider = GetBestProvider();

        // With no provider, up to five keyword topics are returned in place of an AI answer.
        if (provider == null)
        {
            _logger?.LogDebug("No AI provider available — returning topic matches for: {Query}", query);
            return DocSearchResult.TopicsOnly(matchingTopics.Take(5).ToList());
        }

        // AI is available - gather documentation context and ask AI
        try
        {
            // Get documentation from relevant guides (or search all if nothing was found)
            string? docContext = DocumentationIndex.GetCombinedContent(topicIds, 3);
            // Guide files are searched only when the matched topics give no content.
            if (string.IsNullOrWhiteSpace(docContext))
            {
                // No content from topic matches - search all guide files for keyword matches
                var guideMatches = DocumentationIndex.SearchAllGuides(query, 3);
                if (guideMatches.Count > 0)
                {
                    // Guides that return no content are dropped before joining, so no empty
                    // sections appear.
                    docContext = string.Join("\n\n---\n\n", guideMatches.Select(DocumentationIndex.GetGuideContent).Where(c => c != null));
                }
            }

            // Build the prompt
            var prompt = string.IsNullOrWhiteSpace(docContext)
                ? $"User question: {query}\n\n(No specific documentation found — answer based on general RenlaRa knowledge if possible.)"
                : $"Documentation:\n\n{docContext}\n\n---\n\nUser question: {query}";

            _logger?.LogDebug("Sending doc search to {Provider}: {Query}", provider, query);

            // The system prompt limits the model to the documentation text sent in the prompt.
            var response = await _chatAIService.GenerateResponseAsync(provider.Value, SystemPrompt, prompt, cancellationToken);

            // A provider failure falls back to keyword topics, so the user still gets results.
            if (!response.Success)
            {
                _logger?.LogWarning("AI doc search failed: {Error}", response.ErrorMessage);
                return DocSearchResult.TopicsOnly(matchingTopics.Take(5).ToList());
            }

            return DocSearchResult.Successful(response.Content, topicIds);
        }
        catch (OperationCanceledException)
        {
            // Rethrown so a cancelled search is not reported as failed with topic results.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error is logged and answered with topic matches so the help panel keeps
            // working.
            _logger?.LogError(ex, "Documentation search failed for: {Query}", query);
            return DocSearchResult.TopicsOnly(matchingTopics.Take(5).ToList());
        }
    }

    /// <summary>
    /// Gets the best cloud AI provider available. Returns null if none available.
    /// Only uses cloud providers to avoid CPU load during user operation.
    /// </summary>
    private AIProvider? GetBestProvider()
    {
        // Try cloud providers in priority order - never use local LLM.
        foreach (var provider in new[] { AIProvider.Claude, AIProvider.Gemini, AIProvider.OpenAI })
        {
            // The array order sets priority: the first provider reporting available is used and
            // the rest are not checked.
            if (_chatAIService.IsProviderAvailable(provider))
            {
                return provider;
            }
        }

        return null;
    }
}
