namespace RenlaRa.Infrastructure.AI.Claude;

/// <summary>
/// Client for Anthropic's Messages API.
/// </summary>
public interface IClaudeService
{
    /// <summary>True when an API key is set.</summary>
    bool IsConfigured { get; }

    Task<bool> TestConnectionAsync(CancellationToken ct = default);

    /// <summary>Sends one system and one user message and returns the model's text.</summary>
    Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default);
}
