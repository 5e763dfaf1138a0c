namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Provides access to chat AI settings from configuration.
/// </summary>
public interface IChatAISettingsProvider
{
    /// <summary>
    /// Whether local llama.cpp AI is enabled.
    /// </summary>
    bool IsLocalLlamaEnabled { get; }

    /// <summary>
    /// Whether local llama.cpp is available (service running).
    /// </summary>
    bool IsLocalLlamaAvailable { get; }

    /// <summary>
    /// Whether Claude cloud AI is enabled.
    /// </summary>
    bool IsClaudeEnabled { get; }

    /// <summary>
    /// Whether Claude is configured with an API key.
    /// </summary>
    bool IsClaudeConfigured { get; }

    /// <summary>
    /// The configured Claude API key (cloud property).
    /// </summary>
    string ClaudeApiKey { get; }

    /// <summary>
    /// The configured Claude model.
    /// </summary>
    string ClaudeModel { get; }

    /// <summary>
    /// Whether Gemini AI is enabled in settings.
    /// </summary>
    bool IsGeminiEnabled { get; }

    /// <summary>
    /// Whether Gemini is configured with an API key.
    /// </summary>
    bool IsGeminiConfigured { get; }

    /// <summary>
    /// The configured Gemini API key.
    /// </summary>
    string GeminiApiKey { get; }

    /// <summary>
    /// The configured Gemini model.
    /// </summary>
    string GeminiModel { get; }

    /// <summary>
    /// Whether OpenAI is enabled in settings.
    /// </summary>
    bool IsOpenAIEnabled { get; }

    /// <summary>
    /// Whether OpenAI is configured with an API key.
    /// </summary>
    bool IsOpenAIConfigured { get; }

    /// <summary>
    /// The configured OpenAI API key.
    /// </summary>
    string OpenAIApiKey { get; }

    /// <summary>
    /// The configured OpenAI model.
    /// </summary>
    string OpenAIModel { get; }

    /// <summary>
    /// Returns true if parallel fan-out to all enabled cloud providers is enabled.
    /// When false, only the primary cloud provider (Claude) is used.
    /// </summary>
    bool UseParallelCloudProcessing { get; }

    /// <summary>
    /// Maximum number of cloud provider HTTP calls allowed in-flight simultaneously across all batches.
    /// Default 6. Set to 1 for strict serial execution (free-tier API keys).
    /// </summary>
    int CloudProviderConcurrency { get; }

    /// <summary>
    /// PDF text extraction service enabled state.
    /// When disabled, PDF-embedded transactions are skipped (but parent PDF is still recorded for duplicate checking).
    /// </summary>
    bool IsPdfExtractionServiceEnabled { get; }

    /// <summary>
    /// Whether PDF extraction should use predefined templates (Huntington, Settlement Statement).
    /// This setting is independent of IsPdfExtractionServiceEnabled.
    /// </summary>
    bool IsPdfTemplatesEnabled { get; }

    /// <summary>
    /// Whether to use simple PDF extraction (line-by-line text only, no geometric columns).
    /// When enabled, PDFs are processed with basic text extraction and rows are sent directly to AI.
    /// </summary>
    bool UseSimplePdfExtraction { get; }

    /// <summary>
    /// XGBoost semantic categorization is enabled and local service is available.
    /// </summary>
    bool IsXGBoostServiceEnabled { get; }

    /// <summary>
    /// Whether to prefer cloud AI over local LLM for available tasks.
    /// When true AND cloud AI is enabled with a valid key: cloud is used for AI tasks.
    /// When true AND cloud AI is unavailable: falls back to local LLM (never fails).
    /// When false: local LLM is used, cloud is not called.
    /// Can be overridden per-job via operation mode overrides.
    /// </summary>
    bool PreferCloudOverLocalLLM { get; }

    /// <summary>
    /// Whether AI is permitted to create new categories during import.
    /// When false: AI order may still return "Proposed:" lines, but Stage 6 never calls
    /// CreateCategoryCommand — those rows stay uncategorized (banner still lists categories to add).
    /// Independent of <see cref="IsGeminiEnabled"/> / other tier toggles (master switch).
    /// </summary>
    bool AllowAIToCreateCategories { get; }

    /// <summary>
    /// Invalidates cached settings and refreshes from the database.
    /// </summary>
    void InvalidateCache();
}
