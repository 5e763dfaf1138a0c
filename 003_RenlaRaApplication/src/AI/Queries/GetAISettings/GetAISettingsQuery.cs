using MediatR;

namespace RenlaRa.Application.AI.Queries.GetAISettings;

/// <summary>
/// DTO representing AI categorization settings for UI display.
/// </summary>
public record AISettingsDto
{
    public bool LocalLlamaEnabled { get; init; }
    public string LocalLlamaModelPath { get; init; } = string.Empty;

    public bool ClaudeEnabled { get; init; }
    public string ClaudeApiKey { get; init; } = string.Empty;
    /// <summary>
    /// Configured only when the provider is enabled and its key has non-whitespace text; an enabled
    /// provider with a blank key counts as not configured.
    /// </summary>
    public bool IsClaudeConfigured => ClaudeEnabled && !string.IsNullOrWhiteSpace(ClaudeApiKey);

    public bool GeminiEnabled { get; init; }
    public string GeminiApiKey { get; init; } = string.Empty;
    public bool IsGeminiConfigured => GeminiEnabled && !string.IsNullOrWhiteSpace(GeminiApiKey);

    public bool OpenAIEnabled { get; init; }
    public string OpenAIApiKey { get; init; } = string.Empty;
    public bool IsOpenAIConfigured => OpenAIEnabled && !string.IsNullOrWhiteSpace(OpenAIApiKey);

    public bool CategorizationEnabled { get; init; }
    /// <summary>
    /// Carries the stored threshold as is; this type checks no range.
    /// </summary>
    public double AutoApplyConfidenceThreshold { get; init; }
    public bool AllowAIToCreateCategories { get; init; }

    // Cloud Provider Parallel Processing
    public bool UseParallelCloudProcessing { get; init; } = true;
    /// <summary>
    /// Defaults to 10 when the value is not set during initialization.
    /// </summary>
    public int CloudProviderConcurrency { get; init; } = 10;

    // Provider Selection Mode
    public bool PreferCloudOverLocalLLM { get; init; } = false;

    // Database service switches
    public bool PdfExtractionServiceEnabled { get; init; } = true;
    public bool XGBoostServiceEnabled { get; init; } = true;
}

/// <summary>
/// Query to retrieve the current AI settings from storage.
/// </summary>
public record GetAISettingsQuery : IRequest<AISettingsDto>;
