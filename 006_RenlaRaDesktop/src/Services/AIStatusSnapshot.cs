namespace RenlaRa.Desktop.Services;

/// <summary>
/// How well the configured AI can run on this computer, as shown in the status bar.
/// </summary>
public enum AiStrengthLevel
{
    /// <summary>Hardware could not be detected.</summary>
    Unknown,
    /// <summary>No local or cloud AI is configured.</summary>
    None,
    /// <summary>Local AI runs on the processor only, which is slow.</summary>
    Cpu,
    /// <summary>Local AI has GPU acceleration, or a cloud provider does the work.</summary>
    Gpu
}

/// <summary>
/// State of every AI provider at one moment, with the texts the status bar shows for them.
/// </summary>
public class AIStatusSnapshot
{
    public bool IsAIConnected { get; init; }
    public string AiStatusTooltip { get; init; } = string.Empty;

    public bool IsLocalLlmEnabled { get; init; }
    public bool IsLocalLlmConnected { get; init; }
    public string LocalLlmTooltip { get; init; } = string.Empty;

    public bool IsClaudeEnabled { get; init; }
    public bool IsClaudeConnected { get; init; }
    public string ClaudeTooltip { get; init; } = string.Empty;

    public bool IsGeminiEnabled { get; init; }
    public bool IsGeminiConnected { get; init; }
    public string GeminiTooltip { get; init; } = string.Empty;

    public bool IsOpenAIEnabled { get; init; }
    public bool IsOpenAIConnected { get; init; }
    public string OpenAITooltip { get; init; } = string.Empty;

    public AiStrengthLevel AiStrength { get; init; }
    public string AiStrengthText { get; init; } = string.Empty;
    public string AiStrengthTooltip { get; init; } = string.Empty;

    /// <summary>Hex colour of the strength indicator, e.g. "#22C55E".</summary>
    public string AiStrengthColor { get; init; } = string.Empty;
}

/// <summary>
/// Whether the PDF extraction service answers, with the tooltip that explains it.
/// </summary>
public class PythonServiceStatus
{
    public bool IsRunning { get; init; }
    public string Tooltip { get; init; } = string.Empty;
}
