/*
 * Builds a settlement-gap report with one entry per active marketplace account, so a platform with
 * no settlements still appears. For each account, Handle loads its settlements, keeps only those
 * with a deposit date, sorts them by that date ascending and passes them to AnalyzeSettlementGap.
 * That method measures the days since the last deposit against the average spacing of recent
 * deposits and labels the account "ok", "late" or "overdue". Accounts with fewer than three dated
 * settlements are reported as "ok" with HasSufficientData false.
 */
using RenlaRa.Application.Marketplace.DTOs;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlementGaps;

/// <summary>
/// Query to get settlement gap analysis for all active marketplace accounts.
/// Shows which platforms are late or overdue based on historical settlement patterns.
/// </summary>
public record GetSettlementGapsQuery : IRequest<GetSettlementGapsResult>;

/// <summary>
/// Result containing a list of settlement gaps.
/// </summary>
public record GetSettlementGapsResult
{
    /// <summary>
    /// Defaults to an empty array, so a result built without gaps never exposes a null list.
    /// </summary>
    public IReadOnlyList<SettlementGapDto> Gaps { get; init; } = Array.Empty<SettlementGapDto>();
}

/// <summary>
/// Handler for GetSettlementGapsQuery.
/// </summary>
public class GetSettlementGapsQueryHandler : IRequestHandler<GetSettlementGapsQuery, GetSettlementGapsResult>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ILogger<GetSettlementGapsQueryHandler> _logger;

    public GetSettlementGapsQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ILogger<GetSettlementGapsQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _logger = logger;
    }

    /// <summary>
    /// Makes one settlement query per active account, in sequence, and returns the gaps in the
    /// order the repository listed the accounts.
    /// </summary>
    public async Task<GetSettlementGapsResult> Handle(GetSettlementGapsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Fetching settlement gaps for all active accounts");

        var accounts = (await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();
        var gaps = new List<SettlementGapDto>();
        // DateTime.Today is the local date, so DaysSinceLast counts calendar days on the server's
        // clock.
        var today = DateOnly.FromDateTime(DateTime.Today);

        foreach (var account in accounts)
        {
            // The ascending order is required, because AnalyzeSettlementGap takes the last element
            // as the latest deposit and measures intervals between neighbours.
            var settlements = (await _settlementRepository.GetByMarketplaceAccountAsync(account.Id, cancellationToken))
                .Where(s => s.DepositDate.HasValue)
                .OrderBy(s => s.DepositDate!.Value)
                .ToList();

            var gap = AnalyzeSettlementGap(account.Platform, settlements, today);
            gaps.Add(gap);
        }

        return new GetSettlementGapsResult { Gaps = gaps };
    }

    /// <summary>
    /// Analyzes the gap for a single platform's settlement history.
    /// </summary>
    internal static SettlementGapDto AnalyzeSettlementGap(
        MarketplacePlatform platform,
        IReadOnlyList<Settlement> settlementsOrderedByDate,
        DateOnly today)
    {
        // With no dated settlements there is nothing to measure, so the entry is "ok" with zero
        // values and no last date.
        if (settlementsOrderedByDate.Count == 0)
        {
            return new SettlementGapDto
            {
                PlatformName = platform.ToString(),
                Platform = platform,
                AverageIntervalDays = 0,
                LastReceived = null,
                DaysSinceLast = 0,
                Status = "ok",
                HasSufficientData = false
            };
        }

        // The null-forgiving access holds because the caller filtered out settlements without a
        // deposit date. daysSinceLast can be negative if the latest deposit date is after today.
        var lastDepositDate = settlementsOrderedByDate[^1].DepositDate!.Value;
        var daysSinceLast = today.DayNumber - lastDepositDate.DayNumber;

        // Take the last 6 settlements to compute intervals (requires at least 2 intervals, i.e. 3 settlements)
        var recentSettlements = settlementsOrderedByDate.TakeLast(6).ToList();

        // At most six settlements give five intervals. Fewer than three settlements give under two
        // intervals, which is too little to average, so the last date is reported but the status
        // stays "ok".
        if (recentSettlements.Count < 3)
        {
            return new SettlementGapDto
            {
                PlatformName = platform.ToString(),
                Platform = platform,
                AverageIntervalDays = 0,
                LastReceived = lastDepositDate,
                DaysSinceLast = daysSinceLast,
                Status = "ok",
                HasSufficientData = false
            };
        }

        var intervals = new List<double>();
        for (var i = 1; i < recentSettlements.Count; i++)
        {
            var prev = recentSettlements[i - 1].DepositDate!.Value;
            var curr = recentSettlements[i].DepositDate!.Value;
            intervals.Add(curr.DayNumber - prev.DayNumber);
        }

        var average = intervals.Average();
        string status;

        // Example: deposits on days 0, 14, 28 and 42 give intervals 14, 14 and 14, so the average
        // is 14. Then 20 days since the last deposit is "ok" (20 ≤ 21), 25 is "late" (25 ≤ 28) and
        // 30 is "overdue". If every deposit shares one date, the average is 0, so any positive gap
        // is "overdue".
        if (daysSinceLast <= 1.5 * average)
        {
            status = "ok";
        }
        else if (daysSinceLast <= 2.0 * average)
        {
            status = "late";
        }
        else
        {
            status = "overdue";
        }

        return new SettlementGapDto
        {
            PlatformName = platform.ToString(),
            Platform = platform,
            AverageIntervalDays = average,
            LastReceived = lastDepositDate,
            DaysSinceLast = daysSinceLast,
            Status = status,
            HasSufficientData = true
        };
    }
}
