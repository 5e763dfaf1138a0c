/*
 * Builds a Schedule C style income summary. Handle gathers settlement lines from every marketplace
 * account over a date range and passes them to the profitability report's channel builder as one
 * combined channel. The static BuildScheduleCReport then maps the resulting totals onto Schedule C
 * line items. Handle does the date defaulting and data loading. BuildScheduleCReport does only
 * arithmetic on a ChannelProfitabilityDto, so it can be called on its own.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetScheduleCReport;

public class GetScheduleCReportQueryHandler : IRequestHandler<GetScheduleCReportQuery, ScheduleCReportDto>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ISettlementRepository _settlementRepository;

    public GetScheduleCReportQueryHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ISettlementRepository settlementRepository)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _settlementRepository = settlementRepository;
    }

    public async Task<ScheduleCReportDto> Handle(GetScheduleCReportQuery request, CancellationToken cancellationToken)
    {
        // A missing start becomes January 1 of the current year and a missing end becomes today,
        // giving a year-to-date range.
        var startDate = request.StartDate ?? new DateOnly(DateTime.Today.Year, 1, 1);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        var accounts = await _marketplaceAccountRepository.GetAllAsync(cancellationToken);
        var allLines = new List<SettlementLine>();

        foreach (var account in accounts)
        {
            // Accounts are queried one at a time, and the lines of every settlement go into a
            // single list, so per-account boundaries are lost.
            var settlements = await _settlementRepository.GetByDateRangeAsync(
                account.Id, startDate, endDate, true, cancellationToken);
            allLines.AddRange(settlements.SelectMany(s => s.Lines));
        }

        // The "All Channels" label and the null second argument make the profitability builder
        // treat every account's lines as one channel.
        var profitability = Marketplace.Queries.GetProfitabilityReport
            .GetProfitabilityReportQueryHandler.BuildChannelProfitability(
                "All Channels", null, allLines);

        return BuildScheduleCReport(profitability, startDate, endDate);
    }

    internal static ScheduleCReportDto BuildScheduleCReport(
        ChannelProfitabilityDto profitability, DateOnly startDate, DateOnly endDate)
    {
        var lines = new List<ScheduleCLineDto>
        {
            new() { ScheduleCLine = "Line 1", Description = "Gross receipts or sales", Amount = profitability.GrossSales },
            new() { ScheduleCLine = "Line 2", Description = "Returns and allowances", Amount = profitability.Returns },
            new() { ScheduleCLine = "Line 4", Description = "Cost of goods sold", Amount = profitability.Cogs },
            new() { ScheduleCLine = "Line 8", Description = "Advertising", Amount = profitability.AdvertisingFees },
            new() { ScheduleCLine = "Line 10", Description = "Commissions and fees", Amount = profitability.ReferralFees },
            new() { ScheduleCLine = "Line 22", Description = "Supplies", Amount = 0 },
            new() { ScheduleCLine = "Line 27a", Description = "Other expenses (fulfillment, storage, processing)", 
                Amount = profitability.FulfillmentFees + profitability.StorageFees + profitability.OtherFees + profitability.ShippingCosts },
        };

        var totalIncome = profitability.GrossSales;
        // Expenses include returns and cost of goods sold. For example, sales of 1000 with returns
        // 50, COGS 400 and fees 200 give a net of 350.
        var totalExpenses = profitability.Returns + profitability.Cogs + profitability.AdvertisingFees
                          + profitability.ReferralFees + profitability.FulfillmentFees
                          + profitability.StorageFees + profitability.OtherFees
                          + profitability.ShippingCosts;
        var netBusinessIncome = totalIncome - totalExpenses;

        return new ScheduleCReportDto
        {
            Lines = lines,
            TotalIncome = totalIncome,
            TotalExpenses = totalExpenses,
            NetBusinessIncome = netBusinessIncome,
            StartDate = startDate,
            EndDate = endDate,
        };
    }
}
