using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.AI;

/// <summary>
/// Aggregate Root: AI provider settings and configuration.
/// Singleton-style aggregate that stores AI provider preferences.
/// </summary>
public class AISettings : AggregateRoot<AISettingsId>
{
    // Local LLama settings
    /// <summary>
    /// Whether local LLama categorization is enabled.
    /// </summary>
    public bool LocalLlamaEnabled { get; private set; } = true;

    /// <summary>
    /// Path to the local LLama model file.
    /// </summary>
    public string? LocalLlamaModelPath { get; private set; }

    // Claude settings
    /// <summary>
    /// Whether Claude API is enabled.
    /// </summary>
    public bool ClaudeEnabled { get; private set; }

    /// <summary>
    /// Claude API key (encrypted in persistence layer).
    /// </summary>
    public string? ClaudeApiKey { get; private set; }

    // Gemini settings
    /// <summary>
    /// Whether Google Gemini API is enabled.
    /// </summary>
    public bool GeminiEnabled { get; private set; }

    /// <summary>
    /// Gemini API key (encrypted in persistence layer).
    /// </summary>
    public string? GeminiApiKey { get; private set; }

    // OpenAI settings
    /// <summary>
    /// Whether OpenAI API is enabled.
    /// </summary>
    public bool OpenAIEnabled { get; private set; }

    /// <summary>
    /// OpenAI API key (encrypted in persistence layer).
    /// </summary>
    public string? OpenAIApiKey { get; private set; }

    // Categorization settings
    /// <summary>
    /// Whether AI auto-categorization is enabled.
    /// </summary>
    public bool CategorizationEnabled { get; private set; } = true;

    /// <summary>
    /// Whether AI is allowed to automatically create new categories during categorization.
    /// When false, AI can still suggest new categories, but won't create them automatically.
    /// </summary>
    public bool AllowAIToCreateCategories { get; private set; }

    /// <summary>
    /// Confidence threshold for auto-applying category suggestions (0.0 - 1.0).
    /// </summary>
    public double AutoApplyConfidenceThreshold { get; private set; } = 0.85;

    /// <summary>
    /// Whether to prefer cloud (fire-and-forget) API over local LLM for first-pass categorization.
    /// When true, cloud processing is used first regardless of local LLM availability.
    /// Cloud providers learn from user feedback in the database; local LLM learning is complex.
    /// </summary>
    public bool PreferCloudOverLocalLLM { get; private set; }

    /// <summary>
    /// Whether to use parallel processing for cloud providers.
    /// When true, all cloud providers are called simultaneously for faster results.
    /// </summary>
    public bool UseParallelCloudProcessing { get; private set; } = true;

    /// <summary>
    /// Maximum number of parallel cloud provider calls.
    /// </summary>
    public int CloudProviderConcurrency { get; private set; } = 10;

    // PDF Templates settings
    /// <summary>
    /// Whether PDF templates feature is enabled for statement import.
    /// </summary>
    public bool PdfTemplatesEnabled { get; private set; }

    // PDF Extraction Service settings
    /// <summary>
    /// Whether the Python PDF extraction service is enabled.
    /// When enabled, PDF extraction uses a FastAPI microservice for high-accuracy
    /// extraction with in-memory or database-stored templates.
    /// </summary>
    public bool PdfExtractionServiceEnabled { get; private set; } = true;

    /// <summary>
    /// Whether to use the simplified PDF extraction flow.
    /// When true, uses the Python service directly: extract → check duplicates → import.
    /// When false, uses the legacy flow with template discovery/suggestion UI.
    /// Default is true for the new simplified flow.
    /// </summary>
    public bool UseSimplePdfExtraction { get; private set; } = true;

    // XGBoost Service settings
    /// <summary>
    /// Whether the Python XGBoost categorization service is enabled.
    /// </summary>
    public bool XGBoostServiceEnabled { get; private set; }

    /// <summary>
    /// EF Core constructor.
    /// </summary>
    private AISettings()
        : base()
    {
    }

    /// <summary>
    /// Callers outside the class go through CreateDefault, which always uses the fixed Default ID
    /// so only one settings row exists.
    /// </summary>
    private AISettings(AISettingsId id)
        : base(id)
    {
    }

    /// <summary>
    /// Creates the default AI settings (singleton).
    /// </summary>
    public static AISettings CreateDefault()
    {
        return new AISettings(AISettingsId.Default);
    }

    /// <summary>
    /// Updates local LLama settings.
    /// </summary>
    public void UpdateLocalLlamaSettings(bool enabled, string? modelPath)
    {
        LocalLlamaEnabled = enabled;
        // The model path is trimmed but not checked, so an empty or whitespace path is kept as an
        // empty string rather than null.
        LocalLlamaModelPath = modelPath?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Updates Claude settings.
    /// </summary>
    public void UpdateClaudeSettings(bool enabled, string? apiKey)
    {
        ClaudeEnabled = enabled;
        // A blank or whitespace key is stored as null, so IsClaudeConfigured stays false when the
        // provider is enabled without a real key.
        ClaudeApiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Indicates whether Claude is properly configured.
    /// </summary>
    public bool IsClaudeConfigured => ClaudeEnabled && !string.IsNullOrWhiteSpace(ClaudeApiKey);

    /// <summary>
    /// Updates Gemini settings.
    /// </summary>
    public void UpdateGeminiSettings(bool enabled, string? apiKey)
    {
        GeminiEnabled = enabled;
        // Same rule as Claude: blank keys become null, leaving IsGeminiConfigured false even when
        // enabled.
        GeminiApiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Indicates whether Gemini is properly configured.
    /// </summary>
    public bool IsGeminiConfigured => GeminiEnabled && !string.IsNullOrWhiteSpace(GeminiApiKey);

    /// <summary>
    /// Updates OpenAI settings.
    /// </summary>
    public void UpdateOpenAISettings(bool enabled, string? apiKey)
    {
        OpenAIEnabled = enabled;
        // Same rule as the other providers: blank keys become null, so IsOpenAIConfigured needs
        // both the flag and a key.
        OpenAIApiKey = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Indicates whether OpenAI is properly configured.
    /// </summary>
    public bool IsOpenAIConfigured => OpenAIEnabled && !string.IsNullOrWhiteSpace(OpenAIApiKey);

    /// <summary>
    /// Updates categorization settings.
    /// </summary>
    public void UpdateCategorizationSettings(bool enabled, double autoApplyThreshold)
    {
        // The threshold is checked before any field is written, so an out-of-range value leaves
        // both settings unchanged.
        Guard.InRange(autoApplyThreshold, 0.0, 1.0, nameof(autoApplyThreshold));
        CategorizationEnabled = enabled;
        AutoApplyConfidenceThreshold = autoApplyThreshold;
        IncrementVersion();
    }

    /// <summary>
    /// Updates whether AI is allowed to create new categories automatically.
    /// </summary>
    public void UpdateAllowAIToCreateCategories(bool allowed)
    {
        AllowAIToCreateCategories = allowed;
        IncrementVersion();
    }

    /// <summary>
    /// Updates performance settings for AI categorization.
    /// </summary>
    public void UpdatePerformanceSettings(bool useParallelCloudProcessing, int cloudProviderConcurrency, bool preferCloudOverLocalLLM = false)
    {
        // Concurrency is limited to 1 through 50 and checked first, so a rejected call changes
        // nothing.
        Guard.InRange(cloudProviderConcurrency, 1, 50, nameof(cloudProviderConcurrency));
        UseParallelCloudProcessing = useParallelCloudProcessing;
        CloudProviderConcurrency = cloudProviderConcurrency;
        // preferCloudOverLocalLLM defaults to false, so a caller that leaves it out resets an
        // earlier true setting.
        PreferCloudOverLocalLLM = preferCloudOverLocalLLM;
        IncrementVersion();
    }

    /// <summary>
    /// Updates PDF extraction service settings.
    /// </summary>
    /// <param name="enabled">Whether to use the Python PDF extraction service.</param>
    public void UpdatePdfExtractionSettings(bool enabled)
    {
        PdfExtractionServiceEnabled = enabled;
        IncrementVersion();
    }

    /// <summary>
    /// Updates PDF templates settings.
    /// </summary>
    /// <param name="enabled">Whether to enable PDF templates feature.</param>
    public void UpdatePdfTemplatesSettings(bool enabled)
    {
        PdfTemplatesEnabled = enabled;
        IncrementVersion();
    }

    /// <summary>
    /// Updates simple PDF extraction flow settings.
    /// </summary>
    /// <param name="useSimpleFlow">Whether to use the simplified PDF extraction flow.</param>
    public void UpdateSimplePdfExtractionSettings(bool useSimpleFlow)
    {
        UseSimplePdfExtraction = useSimpleFlow;
        IncrementVersion();
    }

    /// <summary>
    /// Updates XGBoost service settings.
    /// </summary>
    /// <param name="enabled">Whether to enable the XGBoost categorization service.</param>
    public void UpdateXGBoostSettings(bool enabled)
    {
        XGBoostServiceEnabled = enabled;
        IncrementVersion();
    }
}
