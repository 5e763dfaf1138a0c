namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>One actionable marketplace insight surfaced at the top of the dashboard.</summary>
public record MarketplaceInsightDto
{
    /// <summary>The short insight title (e.g., "Uncategorized fees: $432.10").</summary>
    public required string Title { get; init; } = string.Empty;

    /// <summary>A one-sentence suggested next action.</summary>
    public required string Description { get; init; } = string.Empty;

    /// <summary>The severity classification: "positive" | "info" | "warning" | "critical".</summary>
    public string Severity { get; init; } = "info";

    /// <summary>The tab key the "Take action" link should switch to.</summary>
    public string TargetTab { get; init; } = string.Empty;

    /// <summary>The heuristic confidence score in the range 0.0 to 1.0.</summary>
    public double Confidence { get; init; }
}
