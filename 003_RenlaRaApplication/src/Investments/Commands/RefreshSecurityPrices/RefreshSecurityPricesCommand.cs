using MediatR;

namespace RenlaRa.Application.Investments.Commands.RefreshSecurityPrices;

/// <summary>
/// Command to refresh prices for all securities that need updating.
/// </summary>
public record RefreshSecurityPricesCommand : IRequest<RefreshSecurityPricesResult>
{
    /// <summary>
    /// How many hours old a price must be to be considered stale. Default is 1 hour.
    /// </summary>
    public int StaleAfterHours { get; init; } = 1;
}

/// <summary>
/// Result of refreshing security prices.
/// </summary>
public record RefreshSecurityPricesResult
{
    /// <summary>
    /// Number of securities with updated prices.
    /// </summary>
    public int UpdatedCount { get; init; }

    /// <summary>
    /// Number of securities that were skipped (not stale or no symbol).
    /// </summary>
    public int SkippedCount { get; init; }

    /// <summary>
    /// Number of securities where price fetch failed.
    /// </summary>
    public int ErrorCount { get; init; }

    /// <summary>
    /// Summary message about the refresh.
    /// </summary>
    public string Summary { get; init; } = string.Empty;
}
