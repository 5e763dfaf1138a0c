namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// A selectable option shown to the user during smart-categorization for a payee.
/// </summary>
public record SimilarPayeeOption
{
    /// <summary>
    /// Holds the category name only; CategoryPath carries the full path when the name alone is
    /// ambiguous.
    /// </summary>
    public string DisplayText { get; init; } = string.Empty;  // e.g. "Coffee" (name, not full path)
    public string UsageInfo { get; init; } = string.Empty;    // e.g. 12 times (transaction count)
    /// <summary>
    /// A null CategoryId should coincide with IsNoneSkip or IsNoneUseAI; real categories always
    /// carry an id.
    /// </summary>
    public Guid? CategoryId { get; init; }                   // null for Skip / Use AI
    public string? CategoryPath { get; init; }               // for display
    public SimilarPayeeMatch Match { get; init; }
    /// <summary>
    /// At most one of the two None flags is expected per option.
    /// </summary>
    public bool IsNoneSkip { get; init; }                    // this is the (None) skip option
    public bool IsNoneUseAI { get; init; }                   // this is the (None) Use AI option
}
