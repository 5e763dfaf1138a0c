namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Levels of data minimization for privacy protection when using cloud AI.
/// </summary>
public enum DataMinimizationLevel
{
    /// <summary>
    /// Maximum minimization - transaction ID, amount (rounded to nearest dollar),
    /// payee hash (one-way SHA256), and category candidates only.
    /// No descriptions, dates, or account names are sent.
    /// </summary>
    Minimal,

    /// <summary>
    /// Standard minimization - sanitized description (numbers removed),
    /// amount (rounded), date, and category candidates.
    /// </summary>
    Standard,

    /// <summary>
    /// Full privacy posture - no data sent to cloud AI.
    /// Cloud AI providers are disabled at this level.
    /// </summary>
    Maximum
}

/// <summary>
/// Settings interface for AI categorization configuration.
/// </summary>
public interface IAISettings
{
    /// <summary>
    /// Whether local ML.NET categorization is enabled.
    /// </summary>
    bool LocalMLEnabled { get; }

    /// <summary>
    /// Whether local LLM (llama.cpp) categorization is enabled.
    /// </summary>
    bool LocalLLMEnabled { get; }

    /// <summary>
    /// Local LLM endpoint URL (llama.cpp OpenAI-compatible server).
    /// </summary>
    string LocalLLMEndpoint { get; }

    /// <summary>
    /// Local LLM model name.
    /// </summary>
    string LocalLLMModel { get; }

    /// <summary>
    /// Whether cloud AI categorization is enabled.
    /// </summary>
    bool CloudAIEnabled { get; }

    /// <summary>
    /// Selected cloud AI provider (claude, openai, gemini).
    /// </summary>
    string CloudAIProvider { get; }

    /// <summary>
    /// Threshold for automatically accepting categorizations (0.0-1.0).
    /// </summary>
    decimal AutoAcceptThreshold { get; }

    /// <summary>
    /// Threshold below which manual review is required (0.0-1.0).
    /// </summary>
    decimal ReviewThreshold { get; }

    /// <summary>
    /// Maximum batch size for cloud AI categorization requests.
    /// Free tiers: 10, Paid tiers: up to 300.
    /// </summary>
    int MaxBatchSize { get; }

    /// <summary>
    /// Privacy protection level for data sent to cloud AI providers.
    /// </summary>
    DataMinimizationLevel DataMinimization { get; }
}
