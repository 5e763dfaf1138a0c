using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Transactions.Coordinators;

/// <summary>
/// Progress report for split transaction categorization.
/// </summary>
public record SplitCategorizationProgress
{
    /// <summary>
    /// One-based position of the line being categorized, reported before that line is processed.
    /// </summary>
    public int Current { get; init; }
    public int Total { get; init; }
    public string CurrentDescription { get; init; } = string.Empty;
}
