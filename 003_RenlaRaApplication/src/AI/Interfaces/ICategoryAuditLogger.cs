/*
 * Declares the audit sink that the categorization pipeline writes to. Start and end calls take the
 * same transaction id and bracket a run, and in between each lookup, provider request, evaluation,
 * data transformation and category resolution gets its own entry. The end entry and every lookup
 * or request entry carry an elapsed time measured by the caller. IsEnabled can be set at runtime,
 * and FlushAsync writes out entries held in a buffer.
 */
using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Records a detailed audit trail of the categorization pipeline.
/// </summary>
public interface ICategoryAuditLogger
{
    /// <summary>
    /// Whether audit logging is enabled.
    /// </summary>
    bool IsEnabled { get; set; }

    void LogCategorizationStart(CategorizationContextDto context, string transactionId);

    /// <summary>
    /// The result and the winning provider are nullable, so a run that ends with no suggestion can
    /// still be closed.
    /// </summary>
    void LogCategorizationEnd(
        CategorizationContextDto context,
        string transactionId,
        CategorizationSuggestionDto? result,
        string? winningProvider,
        TimeSpan elapsed);

    void LogHistoricalLookup(
        string payeeName,
        string normalizedPayee,
        bool cacheHit,
        CategorizationSuggestionDto? result,
        string lookupType,
        TimeSpan elapsed);

    void LogNSILookup(
        string payeeName,
        string normalizedPayee,
        bool matched,
        string? matchedBrand,
        string? matchType,
        decimal confidence,
        string? taxCategory,
        TimeSpan elapsed);

    /// <summary>
    /// Payloads are typed object, so the request and response can be logged in whatever shape the
    /// caller builds.
    /// </summary>
    void LogXGBoostRequest(
        string payeeName,
        object? requestPayload,
        object? responsePayload,
        bool success,
        decimal confidence,
        string? category,
        TimeSpan elapsed);

    void LogWebResearchRequest(
        string payeeName,
        string cleanedQuery,
        string service,
        string? requestUrl,
        string? rawResponse,
        bool success,
        string? businessType,
        string? industry,
        string? errorMessage,
        TimeSpan elapsed);

    /// <summary>
    /// Holds both prompts and the raw response beside the parsed fields, so an entry shows what was
    /// sent as well as what was read back.
    /// </summary>
    void LogLLMRequest(
        string provider,
        string payeeName,
        string systemPrompt,
        string userPrompt,
        string? rawResponse,
        bool success,
        string? parsedCategory,
        decimal confidence,
        string? reasoning,
        string? errorMessage,
        TimeSpan elapsed);

    void LogProviderEvaluation(
        string providerName,
        int tier,
        CategorizationSuggestionDto suggestion,
        bool passed,
        string evaluationResult,
        string? failReason);

    void LogDataTransformation(string stepName, string inputValue, string outputValue, string? additionalInfo = null);

    /// <summary>
    /// Path and id are nullable, which leaves room for an entry whose success is false.
    /// </summary>
    void LogCategoryResolution(
        string inputCategoryName,
        string? resolvedCategoryPath,
        Guid? resolvedCategoryId,
        decimal matchScore,
        bool success);

    void LogCustom(string category, string message, object? data = null);

    /// <summary>
    /// Writes any buffered audit entries.
    /// </summary>
    Task FlushAsync();
}
