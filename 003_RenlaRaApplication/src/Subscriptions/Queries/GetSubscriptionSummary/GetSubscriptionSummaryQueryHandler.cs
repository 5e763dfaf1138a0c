/*
 * Summarises detected subscriptions by loading them once from the repository, counting them by
 * status, and totalling the monthly equivalents of active ones. The monthly total is projected to
 * a year, and both totals are formatted with a single currency code taken from the active
 * subscriptions.
 */
using MediatR;
using RenlaRa.Application.Subscriptions.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Queries.GetSubscriptionSummary;

public class GetSubscriptionSummaryQueryHandler : IRequestHandler<GetSubscriptionSummaryQuery, SubscriptionSummaryDto>
{
    private readonly IDetectedSubscriptionRepository _repository;

    public GetSubscriptionSummaryQueryHandler(IDetectedSubscriptionRepository repository)
    {
        _repository = repository;
    }

    public async Task<SubscriptionSummaryDto> Handle(GetSubscriptionSummaryQuery query, CancellationToken cancellationToken)
    {
        // Materialised once so the active filter and both status counts read the same list without
        // enumerating the source again.
        var subscriptions = (await _repository.GetForDetectionRefreshAsync(cancellationToken)).ToList();

        var activeSubscriptions = subscriptions.Where(s => s.Status == SubscriptionStatus.Active).ToList();
        var pausedCount = subscriptions.Count(s => s.Status == SubscriptionStatus.Paused);
        var cancelledCount = subscriptions.Count(s => s.Status == SubscriptionStatus.Cancelled);

        // Calculate totals
        var monthlyTotal = activeSubscriptions.Sum(s => s.MonthlyEquivalent);
        // The yearly figure is twelve times the monthly total, so 15.50 a month gives 186.00.
        var annualProjectedTotal = monthlyTotal * 12;

        // This is null when nothing is active. On a tie, the first in list order is kept, because
        // OrderByDescending is a stable sort.
        var mostExpensive = activeSubscriptions.OrderByDescending(s => s.MonthlyEquivalent).FirstOrDefault();
        // The currency comes from the costliest active subscription. With no active subscriptions
        // it falls through to "USD".
        var currencyCode = mostExpensive?.Amount.Currency.Code
            ?? activeSubscriptions.FirstOrDefault()?.Amount.Currency.Code
            ?? "USD";

        var monthlyMoney = Money.FromCode(monthlyTotal, currencyCode);
        var annualMoney = Money.FromCode(annualProjectedTotal, currencyCode);

        return new SubscriptionSummaryDto
        {
            ActiveCount = activeSubscriptions.Count,
            PausedCount = pausedCount,
            CancelledCount = cancelledCount,
            MonthlyTotal = monthlyTotal,
            MonthlyTotalFormatted = monthlyMoney.Format(),
            AnnualProjectedTotal = annualProjectedTotal,
            AnnualProjectedTotalFormatted = annualMoney.Format(),
            MostExpensivePayee = mostExpensive?.PayeeName,
            MostExpensiveAmount = mostExpensive?.MonthlyEquivalent
        };
    }
}
