namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// Client for Google's Gemini generateContent API.
/// </summary>
public interface IGeminiService
{
    /// <summary>True when an API key is set.</summary>
    bool IsConfigured { get; }

    Task<bool> TestConnectionAsync(CancellationToken ct = default);

    /// <summary>Sends a system instruction and one user message and returns the model's text.</summary>
    Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default);

    /// <summary>Sends a PDF document inline with a prompt and returns the model's text.</summary>
    Task<string> GenerateFromPdfAsync(byte[] pdfBytes, string prompt, CancellationToken ct = default);
}
