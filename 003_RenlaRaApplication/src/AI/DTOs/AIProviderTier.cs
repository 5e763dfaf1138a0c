namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Tier of an AI categorization provider (1 = fastest, 4 = most capable).
/// </summary>
public enum AIProviderTier
{
    /// <summary>
    /// Numeric values line up with the int Tier that providers report.
    /// </summary>
    Rules = 1,
    LocalML = 2,
    LocalLLM = 3,
    CloudLLM = 4
}
