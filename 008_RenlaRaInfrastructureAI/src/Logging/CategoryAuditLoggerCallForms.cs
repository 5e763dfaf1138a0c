using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI;

/// <summary>
/// (In the parts root namespace, so the providers see it without a using.) The argument names the Claude and OpenAI providers call the audit logger with, forwarded to
/// ICategoryAuditLogger's own parameters.
/// </summary>
internal static class CategoryAuditLoggerCallForms
{
    /// <summary>ClaudeProvider's form: the suggestion's fields are optional.</summary>
    public static void LogLLMRequest(
        this ICategoryAuditLogger logger,
        string provider,
        string payeeName,
        string systemPrompt,
        string userPrompt,
        string? rawResponse,
        bool success,
        string? suggestedCategory = null,
        decimal suggestedConfidence = 0m,
        string? suggestedReasoning = null,
        string? errorMessage = null,
        TimeSpan duration = default)
        => logger.LogLLMRequest(provider, payeeName, systemPrompt, userPrompt, rawResponse, success,
            suggestedCategory, suggestedConfidence, suggestedReasoning, errorMessage, duration);

}

/// <summary>
/// OpenAIProvider's argument names for the audit logger (a class of its own: the parameter types
/// are the same as ClaudeProvider's form, only the names differ).
/// </summary>
internal static class OpenAIAuditLoggerCallForms
{
    public static void LogLLMRequest(
        this ICategoryAuditLogger logger,
        string providerName,
        string payeeName,
        string systemPrompt,
        string userPrompt,
        string? rawResponse,
        bool success,
        string? suggestedCategory,
        decimal confidenceScore,
        string? reasoning,
        string? error,
        TimeSpan latency)
        => logger.LogLLMRequest(providerName, payeeName, systemPrompt, userPrompt, rawResponse, success,
            suggestedCategory, confidenceScore, reasoning, error, latency);

    /// <summary>OpenAIProvider's form.</summary>
    public static void LogCategoryResolution(
        this ICategoryAuditLogger logger,
        string llmCategory,
        string? resolvedCategory,
        Guid? resolvedCategoryId,
        decimal fuzzyThreshold,
        bool resolutionSucceeded)
        => logger.LogCategoryResolution(llmCategory, resolvedCategory, resolvedCategoryId, fuzzyThreshold, resolutionSucceeded);
}
