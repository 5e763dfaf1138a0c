/*
 * Compares marketplace fees for a requested date range against the equal-length range just before
 * it. Handle picks accounts, loads settlements for both ranges and keeps those belonging to the
 * picked accounts. It then flattens them into lines through SettlementLineHelper, bounded by each
 * range and the date mode. Three static builders turn those lines into per-category cards,
 * per-platform effective fee rates and an overall summary. Fee, advertising and shipping lines are
 * summed as absolute values while sales keep their sign, and every percentage is on a 0–100 scale.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Helpers;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeTrends;

public class GetFeeTrendsQueryHandler : IRequestHandler<GetFeeTrendsQuery, GetFeeTrendsResult>
{
	private readonly ISettlementRepository _settlementRepository;
	private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
	private readonly ILogger<GetFeeTrendsQueryHandler> _logger;

	public GetFeeTrendsQueryHandler(
		ISettlementRepository settlementRepository,
		IMarketplaceAccountRepository marketplaceAccountRepository,
		ILogger<GetFeeTrendsQueryHandler> logger)
	{
		_settlementRepository = settlementRepository;
		_marketplaceAccountRepository = marketplaceAccountRepository;
		_logger = logger;
	}

	/// <summary>
	/// Settlement dates are not filtered by platform; the platform filter acts only through the
	/// account set, so with no matching accounts every total below comes out zero and every
	/// prior-based value null.
	/// </summary>
	public async Task<GetFeeTrendsResult> Handle(GetFeeTrendsQuery request, CancellationToken cancellationToken)
	{
		_logger.LogInformation(
			"Fetching fee trends for {Start} to {End}, Platform: {Platform}",
			request.PeriodStart, request.PeriodEnd, request.Platform);

		// Get accounts for platform filtering
		IEnumerable<MarketplaceAccount> accounts;
		if (request.Platform.HasValue)
		{
			accounts = await _marketplaceAccountRepository.GetByPlatformAsync(request.Platform.Value, cancellationToken);
		}
		else
		{
			accounts = await _marketplaceAccountRepository.GetActiveAsync(cancellationToken);
		}

		var accountList = accounts.ToList();
		// ToDictionary throws if two accounts share an Id; the lookup later maps settlements to
		// their platform.
		var accountLookup = accountList.ToDictionary(a => a.Id);

		// Fetch current period settlements
		var currentSettlements = await _settlementRepository.GetAllByDateRangeAsync(
			request.PeriodStart, request.PeriodEnd, includeLines: true, cancellationToken);

		// Filter to only accounts we care about (platform filter applied to accounts, not settlements)
		var accountIds = new HashSet<MarketplaceAccountId>(accountList.Select(a => a.Id));
		// Settlements from accounts outside the chosen set are dropped here and in the prior fetch
		// below.
		var filteredCurrent = currentSettlements.Where(s => accountIds.Contains(s.MarketplaceAccountId)).ToList();

		// Compute prior period
		var periodDays = request.PeriodEnd.DayNumber - request.PeriodStart.DayNumber;
		// Both ranges are inclusive and equally long: a request for the 11th–20th gives periodDays
		// 9, so the prior range is the 1st–10th.
		var priorEnd = request.PeriodStart.AddDays(-1);
		var priorStart = priorEnd.AddDays(-periodDays);

		// Fetch prior period settlements
		var priorSettlementsAll = await _settlementRepository.GetAllByDateRangeAsync(
			priorStart, priorEnd, includeLines: true, cancellationToken);
		var priorSettlements = priorSettlementsAll.Where(s => accountIds.Contains(s.MarketplaceAccountId)).ToList();

		// Flatten lines
		var currentLines = SettlementLineHelper.GetLines(filteredCurrent, request.DateMode, request.PeriodStart, request.PeriodEnd);
		// Prior lines are bounded by the prior range, not the requested one, so the helper's date
		// filtering lines up with each fetch.
		var priorLines = SettlementLineHelper.GetLines(priorSettlements, request.DateMode, priorStart, priorEnd);

		// Build fee trend cards
		var feeCards = BuildFeeCards(currentLines, priorLines);

		// Build platform comparison
		var platformComparison = BuildPlatformComparison(filteredCurrent, priorSettlements, accountLookup, request.DateMode, request.PeriodStart, request.PeriodEnd, priorStart, priorEnd);

		// Build summary
		var summary = BuildSummary(currentLines, priorLines);

		return new GetFeeTrendsResult
		{
			FeeCards = feeCards,
			PlatformComparison = platformComparison,
			Summary = summary
		};
	}

	private static IReadOnlyList<FeeTrendCardDto> BuildFeeCards(
		IReadOnlyList<SettlementLine> currentLines,
		IReadOnlyList<SettlementLine> priorLines)
	{
		// Sales are summed with their sign, so negative sales lines lower the gross used as the
		// denominator.
		var grossSales = currentLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);

		var categories = new[]
		{
			("Marketplace Fees", SettlementLineCategory.Fee),
			("Advertising", SettlementLineCategory.Advertising),
			("Shipping", SettlementLineCategory.Shipping)
		};

		var cards = new List<FeeTrendCardDto>();

		foreach (var (feeCategory, category) in categories)
		{
			// Each line contributes its magnitude, so charges recorded as negative and positive
			// amounts both add to the fee total.
			var current = currentLines.Where(l => l.LineCategory == category).Sum(l => Math.Abs(l.Amount.Amount));
			var prior = priorLines.Where(l => l.LineCategory == category).Sum(l => Math.Abs(l.Amount.Amount));

			// Zero or negative gross yields 0 instead of dividing by zero.
			var percentOfGross = grossSales > 0 ? (current / grossSales) * 100 : 0;
			// Relative change, null when there is no positive prior total: current 120 and prior
			// 100 give 20.
			var changePercent = prior > 0 ? ((current - prior) / prior) * 100 : (decimal?)null;
			// A null change matches neither relational pattern and falls to "flat", as does any
			// change from -1 to 1 inclusive.
			var trend = changePercent switch
			{
				> 1 => "up",
				< -1 => "down",
				_ => "flat"
			};

			// HasSufficientData is true when any current line exists, even if this category has
			// none.
			cards.Add(new FeeTrendCardDto
			{
				FeeCategory = feeCategory,
				LineCategory = category,
				CurrentPeriodTotal = current,
				PriorPeriodTotal = prior > 0 ? prior : null,
				PercentOfGross = percentOfGross,
				ChangePercent = changePercent,
				TrendDirection = trend,
				HasSufficientData = currentLines.Count > 0
			});
		}

		return cards;
	}

	private static IReadOnlyList<PlatformFeeComparisonDto> BuildPlatformComparison(
		IReadOnlyList<Domain.Marketplace.Settlement> currentSettlements,
		IReadOnlyList<Domain.Marketplace.Settlement> priorSettlements,
		Dictionary<MarketplaceAccountId, MarketplaceAccount> accountLookup,
		MarketplaceDateMode dateMode,
		DateOnly currentStart,
		DateOnly currentEnd,
		DateOnly priorStart,
		DateOnly priorEnd)
	{
		// Only platforms with current settlements get a row; a platform seen only in the prior
		// range is left out.
		var platforms = currentSettlements
			.Where(s => accountLookup.ContainsKey(s.MarketplaceAccountId))
			.GroupBy(s => accountLookup[s.MarketplaceAccountId].Platform)
			.ToList();

		var priorByPlatform = priorSettlements
			.Where(s => accountLookup.ContainsKey(s.MarketplaceAccountId))
			.GroupBy(s => accountLookup[s.MarketplaceAccountId].Platform)
			.ToDictionary(g => g.Key, g => g.ToList());

		var comparisons = new List<PlatformFeeComparisonDto>();

		foreach (var platformGroup in platforms)
		{
			var platform = platformGroup.Key;
			// Lines are re-derived per platform group so each platform's totals use only its own
			// settlements.
			var currentLines = SettlementLineHelper.GetLines(platformGroup.ToList(), dateMode, currentStart, currentEnd);

			var currentGross = currentLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
			var currentFees = currentLines
				.Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising or SettlementLineCategory.Shipping)
				.Sum(l => Math.Abs(l.Amount.Amount));
			// Effective rate is all three fee categories over gross: fees 15 on gross 100 give 15.
			var effectiveFeeRate = currentGross > 0 ? (currentFees / currentGross) * 100 : 0;

			// Prior period for rate comparison
			decimal? priorEffectiveFeeRate = null;
			decimal? rateChangePercent = null;

			// A platform with no prior settlements keeps both prior values null.
			if (priorByPlatform.TryGetValue(platform, out var priorPlatformSettlements))
			{
				var priorLines = SettlementLineHelper.GetLines(priorPlatformSettlements, dateMode, priorStart, priorEnd);
				var priorGross = priorLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
				var priorFees = priorLines
					.Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising or SettlementLineCategory.Shipping)
					.Sum(l => Math.Abs(l.Amount.Amount));

				if (priorGross > 0)
				{
					priorEffectiveFeeRate = (priorFees / priorGross) * 100;
					// A zero prior rate leaves the change null, avoiding division by zero.
					if (priorEffectiveFeeRate > 0)
					{
						// The change is relative, not in percentage points: a rate of 12 against a
						// prior 10 gives 20.
						rateChangePercent = ((effectiveFeeRate - priorEffectiveFeeRate.Value) / priorEffectiveFeeRate.Value) * 100;
					}
				}
			}

			comparisons.Add(new PlatformFeeComparisonDto
			{
				PlatformName = platform.ToString(),
				Platform = platform,
				GrossSales = currentGross,
				TotalFees = currentFees,
				EffectiveFeeRate = effectiveFeeRate,
				PriorEffectiveFeeRate = priorEffectiveFeeRate,
				RateChangePercent = rateChangePercent
			});
		}

		return comparisons;
	}

	/// <summary>
	/// Applies the same rate calculation as the platform rows, but over every line from all chosen
	/// accounts at once.
	/// </summary>
	private static FeeTrendsSummaryDto BuildSummary(
		IReadOnlyList<SettlementLine> currentLines,
		IReadOnlyList<SettlementLine> priorLines)
	{
		var totalGross = currentLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
		var totalFees = currentLines
			.Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising or SettlementLineCategory.Shipping)
			.Sum(l => Math.Abs(l.Amount.Amount));
		var feesAsPercentOfGross = totalGross > 0 ? (totalFees / totalGross) * 100 : 0;

		decimal? priorFeesAsPercentOfGross = null;
		decimal? trendChangePercent = null;

		var priorGross = priorLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
		var priorFees = priorLines
			.Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising or SettlementLineCategory.Shipping)
			.Sum(l => Math.Abs(l.Amount.Amount));

		// Without positive prior gross there is no prior rate, so both prior fields stay null.
		if (priorGross > 0)
		{
			priorFeesAsPercentOfGross = (priorFees / priorGross) * 100;
			if (priorFeesAsPercentOfGross > 0)
			{
				// Relative change of the fee-to-gross rate, e.g. 9 against a prior 10 gives -10.
				trendChangePercent = ((feesAsPercentOfGross - priorFeesAsPercentOfGross.Value) / priorFeesAsPercentOfGross.Value) * 100;
			}
		}

		return new FeeTrendsSummaryDto
		{
			TotalFees = totalFees,
			TotalGross = totalGross,
			FeesAsPercentOfGross = feesAsPercentOfGross,
			PriorFeesAsPercentOfGross = priorFeesAsPercentOfGross,
			TrendChangePercent = trendChangePercent
		};
	}
}
