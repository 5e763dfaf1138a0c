/*
 * Builds a short, prioritised list of dashboard insights by sending four other marketplace queries
 * through MediatR: unmapped fee count, health check, fee trends and settlement gaps. Each private
 * Add method inspects one result and appends zero or more MarketplaceInsightDto entries to a
 * shared list. The health check result is fetched once and read by two of them. The list is then
 * filtered by confidence, ordered by severity and cut to MaxInsights.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetFeeTrends;
using RenlaRa.Application.Marketplace.Queries.GetHealthCheck;
using RenlaRa.Application.Marketplace.Queries.GetSettlementGaps;
using RenlaRa.Application.Marketplace.Queries.GetUnmappedFeeCount;

namespace RenlaRa.Application.Marketplace.Queries.GetMarketplaceInsights;

public record GetMarketplaceInsightsQuery : IRequest<GetMarketplaceInsightsResult>
{
    /// <summary>
    /// Upper bound on returned insights, applied after sorting; zero yields an empty list.
    /// </summary>
    public int MaxInsights { get; init; } = 5;
}

public record GetMarketplaceInsightsResult
{
    public IReadOnlyList<MarketplaceInsightDto> Insights { get; init; } = [];
}

public class GetMarketplaceInsightsQueryHandler : IRequestHandler<GetMarketplaceInsightsQuery, GetMarketplaceInsightsResult>
{
    private readonly IMediator _mediator;
    private readonly ILogger<GetMarketplaceInsightsQueryHandler> _logger;

    public GetMarketplaceInsightsQueryHandler(
        IMediator mediator,
        ILogger<GetMarketplaceInsightsQueryHandler> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<GetMarketplaceInsightsResult> Handle(
        GetMarketplaceInsightsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Fetching marketplace insights, MaxInsights: {MaxInsights}", request.MaxInsights);

        // Shared accumulator filled in place by the Add methods, in the order they are called.
        var insights = new List<MarketplaceInsightDto>();

        await AddUnmappedFeeInsight(insights, cancellationToken);

        // 2. Health Check
        var healthCheck = await _mediator.Send(new GetHealthCheckQuery(), cancellationToken);
        // The same healthCheck instance feeds the unmatched-settlement step below, so the health
        // query runs only once per request.
        AddHealthCheckInsight(insights, healthCheck);

        // 3. Fee Trends - rising fees
        await AddFeeTrendInsights(insights, cancellationToken);

        // 4. Settlement Gaps
        await AddSettlementGapInsights(insights, cancellationToken);

        // 5. Unmatched Settlements
        AddUnmatchedSettlementInsight(insights, healthCheck);

        // Sort by severity priority: alert > warning > info
        var severityOrder = new Dictionary<string, int>
        {
            ["alert"] = 0,
            ["warning"] = 1,
            ["info"] = 2,
        };

        // Each insight built here has a confidence of 0.95 or 1.0, so the filter currently keeps
        // them all. OrderBy is stable, so equal severities keep their insertion order, and an
        // unknown severity string ranks 3, after info. For example, an unmapped-fee warning, a
        // health alert and an overdue alert come out as health alert, overdue alert, then warning.
        // With MaxInsights 2, the warning is dropped.
        var sorted = insights
            .Where(i => i.Confidence >= 0.95)
            .OrderBy(i => severityOrder.GetValueOrDefault(i.Severity, 3))
            .Take(request.MaxInsights)
            .ToList();

        return new GetMarketplaceInsightsResult { Insights = sorted };
    }

    /// <summary>
    /// Adds at most one warning. A count of zero or below adds nothing.
    /// </summary>
    private async Task AddUnmappedFeeInsight(List<MarketplaceInsightDto> insights, CancellationToken cancellationToken)
    {
        var unmappedQuery = new GetUnmappedFeeCountQuery();
        var unmappedCount = await _mediator.Send(unmappedQuery, cancellationToken);
        if (unmappedCount > 0)
        {
            insights.Add(new MarketplaceInsightDto
            {
                Title = "Unmapped Fees",
                Description = $"You have {unmappedCount} unmapped fees awaiting review",
                Severity = "warning",
                TargetTab = "health",
                Confidence = 1.0,
            });
        }
    }

    /// <summary>
    /// Counts scores whose Status equals "red" exactly, using an ordinal, case-sensitive
    /// comparison. Several red scores still produce a single alert that carries the count.
    /// </summary>
    private static void AddHealthCheckInsight(List<MarketplaceInsightDto> insights, GetHealthCheckResult healthCheck)
    {
        var redScores = healthCheck.Result.Scores.Count(s => s.Status == "red");
        if (redScores > 0)
        {
            insights.Add(new MarketplaceInsightDto
            {
                Title = "Health Check Issues",
                Description = $"Health check found {redScores} issue(s) requiring attention",
                Severity = "alert",
                TargetTab = "health",
                Confidence = 1.0,
            });
        }
    }

    /// <summary>
    /// The window is one calendar month ending today. AddMonths clamps to the month's last day, so
    /// a period ending on the 31st of a month starts on the last day of a shorter previous month.
    /// </summary>
    private async Task AddFeeTrendInsights(List<MarketplaceInsightDto> insights, CancellationToken cancellationToken)
    {
        var endDate = DateOnly.FromDateTime(DateTime.Today);
        var startDate = endDate.AddMonths(-1);
        var trendsQuery = new GetFeeTrendsQuery { PeriodStart = startDate, PeriodEnd = endDate };
        var trendsResult = await _mediator.Send(trendsQuery, cancellationToken);
        foreach (var card in trendsResult.FeeCards)
        {
            // The change must be strictly above 10, so 10.0 is skipped. A card without a
            // ChangePercent is ignored, and each qualifying card adds its own warning. F1 formats
            // 12.345 as "12.3".
            if (card.ChangePercent.HasValue && card.ChangePercent.Value > 10)
            {
                insights.Add(new MarketplaceInsightDto
                {
                    Title = "Rising Fees",
                    Description = $"Your {card.FeeCategory} fees increased {card.ChangePercent.Value:F1}% vs prior period",
                    Severity = "warning",
                    TargetTab = "fees",
                    Confidence = 0.95,
                });
            }
        }
    }

    /// <summary>
    /// Produces one alert per gap, but only when its Status is exactly "overdue" and it has
    /// sufficient data. Gaps that fail either test are dropped silently.
    /// </summary>
    private async Task AddSettlementGapInsights(List<MarketplaceInsightDto> insights, CancellationToken cancellationToken)
    {
        var gapsQuery = new GetSettlementGapsQuery();
        var gaps = await _mediator.Send(gapsQuery, cancellationToken);
        foreach (var gapDto in gaps.Gaps.Where(g => g.Status == "overdue" && g.HasSufficientData))
        {
            insights.Add(new MarketplaceInsightDto
            {
                Title = "Overdue Settlement",
                Description = $"Settlement from {gapDto.PlatformName} is overdue — expected {gapDto.DaysSinceLast} days ago",
                Severity = "alert",
                TargetTab = "health",
                Confidence = 0.95,
            });
        }
    }

    /// <summary>
    /// Reads the shared health check result; any non-zero count of unmatched settlements yields a
    /// single low-priority info insight.
    /// </summary>
    private static void AddUnmatchedSettlementInsight(List<MarketplaceInsightDto> insights, GetHealthCheckResult healthCheck)
    {
        var unmatchedCount = healthCheck.UnmatchedSettlements.Count;
        if (unmatchedCount > 0)
        {
            insights.Add(new MarketplaceInsightDto
            {
                Title = "Unmatched Settlements",
                Description = $"{unmatchedCount} settlement(s) are awaiting deposit matching",
                Severity = "info",
                TargetTab = "health",
                Confidence = 1.0,
            });
        }
    }
}
