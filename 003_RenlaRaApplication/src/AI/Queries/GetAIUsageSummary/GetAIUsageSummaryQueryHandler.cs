/*
 * Builds an AI usage report for a date range. The records are fetched once, then summed overall,
 * grouped by provider and grouped by calendar month.
 */
using MediatR;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Services;
using RenlaRa.Domain.AI;

namespace RenlaRa.Application.AI.Queries.GetAIUsageSummary;

public class GetAIUsageSummaryQueryHandler : IRequestHandler<GetAIUsageSummaryQuery, AIUsageSummaryDto>
{
    private readonly IAIUsageRepository _repository;
    public GetAIUsageSummaryQueryHandler(IAIUsageRepository repository) => _repository = repository;

    public async Task<AIUsageSummaryDto> Handle(GetAIUsageSummaryQuery request, CancellationToken cancellationToken)
    {
        var records = await _repository.GetByDateRangeAsync(request.StartDate, request.EndDate, cancellationToken);

        // Providers are grouped by their exact name string and ranked by total tokens, largest
        // first. LINQ ordering is stable, so providers with equal totals keep the order in which
        // they first appear in the records.
        var byProvider = records.GroupBy(r => r.ProviderName)
            .Select(g => new AIUsageByProviderDto
            {
                ProviderName = g.Key,
                Calls = g.Count(),
                TotalTokens = g.Sum(r => r.TotalTokens),
                EstimatedCostUsd = g.Sum(r => r.EstimatedCostUsd)
            })
            .OrderByDescending(p => p.TotalTokens)
            .ToList();

        // The year-month key is zero-padded, so sorting it as text gives the same order as sorting
        // by date, and descending order lists the newest month first.
        var byMonth = records.GroupBy(r => r.OccurredAt.ToString("yyyy-MM"))
            .Select(g => new AIUsageByMonthDto
            {
                Month = g.Key,
                Calls = g.Count(),
                TotalTokens = g.Sum(r => r.TotalTokens),
                EstimatedCostUsd = g.Sum(r => r.EstimatedCostUsd)
            })
            .OrderByDescending(m => m.Month)
            .ToList();

        // With no records in the range, all totals are zero and both lists are empty.
        return new AIUsageSummaryDto
        {
            TotalCalls = records.Count,
            TotalInputTokens = records.Sum(r => r.InputTokens),
            TotalOutputTokens = records.Sum(r => r.OutputTokens),
            TotalTokens = records.Sum(r => r.TotalTokens),
            TotalEstimatedCostUsd = records.Sum(r => r.EstimatedCostUsd),
            PricingAsOf = AITokenPricingService.PricingAsOf,
            ByProvider = byProvider,
            ByMonth = byMonth
        };
    }
}
