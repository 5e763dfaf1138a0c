namespace RenlaRa.Application.Subscriptions.DTOs;

/// <summary>
/// Provides an overview of detected recurring payments including counts by status,
/// monthly total, and breakdown of the most expensive subscriptions.
/// </summary>
public record SubscriptionSummaryDto
{
    /// <summary>Number of subscriptions currently active.</summary>
    public int ActiveCount { get; init; }

    /// <summary>Number of subscriptions currently paused.</summary>
    public int PausedCount { get; init; }

    /// <summary>Number of subscriptions that have been cancelled.</summary>
    public int CancelledCount { get; init; }

    /// <summary>Total monthly amount normalized from all detected active subscriptions.</summary>
    public decimal MonthlyTotal { get; init; }

    /// <summary>Human-readable formatted total monthly amount.</summary>
    public string MonthlyTotalFormatted { get; init; } = null!;

    /// <summary>Annual monthly total projected over 12 months.</summary>
    public decimal AnnualProjectedTotal { get; init; }

    /// <summary>Human-readable formatted annual projected total.</summary>
    public string AnnualProjectedTotalFormatted { get; init; } = null!;

    /// <summary>The payee name of the most expensive subscription, if any.</summary>
    public string? MostExpensivePayee { get; init; }

    /// <summary>The amount of the most expensive subscription, if any.</summary>
    public decimal? MostExpensiveAmount { get; init; }
}
