namespace RenlaRa.Application.AI.Prompting.Models;

/// <summary>
/// Kind of prompt to build.
/// </summary>
public enum PromptMode
{
    /// <summary>Compact prompt for a small local model.</summary>
    Local3B = 0,

    /// <summary>Full prompt for a cloud model.</summary>
    CloudSmart = 1,

    /// <summary>Category discovery prompt.</summary>
    Discovery = 2
}
