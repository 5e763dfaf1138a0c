namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// A category that is still partially or fully unused.
/// </summary>
public record UnusedCategoryDto
{
    public Guid CategoryId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string FullPath { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    /// <summary>
    /// Only shown in DisplayText when IsPartiallyUnused is true.
    /// </summary>
    public int RemainingTransactionCount { get; init; }
    /// <summary>
    /// When false, DisplayText shows only FullPath and RemainingTransactionCount is not displayed.
    /// </summary>
    public bool IsPartiallyUnused { get; init; }

    /// <summary>
    /// Display text for the UI.
    /// </summary>
    public string DisplayText =>
        IsPartiallyUnused
            ? $"{FullPath} ({RemainingTransactionCount} transactions still assigned)"
            : FullPath;

    /// <summary>
    /// Whether this category is selected by the user.
    /// </summary>
    public bool IsSelected { get; set; } = true;
}
