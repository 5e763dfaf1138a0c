/*
 * Carries the complete set of AI settings to save. The handler passes every property to a settings
 * update call, so a property left unset is sent at its default.
 */
using MediatR;

namespace RenlaRa.Application.AI.Commands.UpdateAISettings;

public record UpdateAISettingsCommand : IRequest<Unit>
{
    public bool LocalLlamaEnabled { get; init; }
    /// <summary>
    /// The null! initializers only quiet nullable warnings, so these strings are null at runtime
    /// when the sender omits them.
    /// </summary>
    public string LocalLlamaModelPath { get; init; } = null!;
    public bool ClaudeEnabled { get; init; }
    public string ClaudeApiKey { get; init; } = null!;
    public bool GeminiEnabled { get; init; }
    public string GeminiApiKey { get; init; } = null!;
    public bool OpenAIEnabled { get; init; }
    public string OpenAIApiKey { get; init; } = null!;
    public bool CategorizationEnabled { get; init; }
    public double AutoApplyConfidenceThreshold { get; init; }
    public bool AllowAIToCreateCategories { get; init; }
    /// <summary>
    /// When omitted, parallel cloud processing defaults to on with a concurrency of 10, and both
    /// services below default to enabled.
    /// </summary>
    public bool UseParallelCloudProcessing { get; init; } = true;
    public int CloudProviderConcurrency { get; init; } = 10;
    public bool PreferCloudOverLocalLLM { get; init; }

    public bool PdfExtractionServiceEnabled { get; init; } = true;

    /// <summary>
    /// Whether the XGBoost ML categorization service is enabled.
    /// </summary>
    public bool XGBoostServiceEnabled { get; init; } = true;
}
