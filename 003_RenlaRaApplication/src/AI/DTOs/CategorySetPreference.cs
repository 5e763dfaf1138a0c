namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Which category set (personal or business) a categorization should draw from.
/// </summary>
public enum CategorySetPreference
{
    /// <summary>Let the AI decide between personal and business categories.</summary>
    AiDecide = 0,

    /// <summary>Use personal categories.</summary>
    Personal = 1,

    /// <summary>Use business categories.</summary>
    Business = 2
}
