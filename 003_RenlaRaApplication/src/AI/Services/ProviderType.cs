namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Identifies which AI provider processed a categorization request.
/// </summary>
public enum ProviderType
{
    /// <summary>
    /// Values are explicit and the tier numbers in the orchestrator's documentation do not follow
    /// them, so persisted or logged values must keep these numbers rather than tier order.
    /// </summary>
    Historical = 0,       // Exact payee → category from past transactions
    Rules = 1,            // Pattern-based rule engine (regex)
    XGBoost = 2,          // ML model trained on user's categorization history
    WebResearch = 3,      // Fetch live web data then pass to cloud LLM
    LocalLLM = 4,         // Local Ollama / AnythingLLM
    CloudGemini = 5,      // Google Gemini Flash 2.5
    CloudOpenAI = 6,      // OpenAI GPT-4o-mini
    KeywordFallback = 7,  // Simple keyword heuristic
}
