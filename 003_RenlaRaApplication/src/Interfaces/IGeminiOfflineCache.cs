namespace RenlaRa.Application.Interfaces;

/// <summary>
/// Keeps Gemini answers on disk, keyed by their prompts, so they can be replayed without a call.
/// </summary>
public interface IGeminiOfflineCache
{
    bool IsOfflineMode { get; set; }

    bool SaveResponses { get; set; }

    string CachePath { get; }

    bool TryGetCachedResponse(string systemPrompt, string userPrompt, out string response);

    void SaveResponse(string systemPrompt, string userPrompt, string response);
}
