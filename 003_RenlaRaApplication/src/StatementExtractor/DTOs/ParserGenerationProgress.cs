namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// Progress update sent over WebSocket during parser generation.
/// </summary>
public record ParserGenerationProgress
{
    /// <summary>Current phase name (e.g. "detecting_format", "generating_script", "extracting").</summary>
    public string Phase { get; init; }

    /// <summary>Human-readable description of what is happening.</summary>
    public string Description { get; init; }

    /// <summary>Name of the LLM provider being used.</summary>
    public string ProviderName { get; init; }

    /// <summary>Percentage complete (0-100).</summary>
    public int PercentComplete { get; init; }

    /// <summary>Whether this is the final result message.</summary>
    public bool IsComplete { get; init; }
}
