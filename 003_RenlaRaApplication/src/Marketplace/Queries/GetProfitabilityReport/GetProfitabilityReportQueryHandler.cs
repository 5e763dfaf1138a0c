/*
 * Builds a profit report for a date range by pulling the settlement lines of every marketplace
 * account, one account per channel. Handle loads each account's settlements, flattens their lines
 * and passes them to BuildChannelProfitability. That method sorts the lines into sales, refunds,
 * shipping and classified fees. AggregateChannels then sums the channels into one Total record,
 * and BuildFeeWaterfall turns only that total into ordered deduction steps. The two static
 * builders share no state, so they can be called on their own.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.Helpers;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetProfitabilityReport;

/// <summary>
/// Either date may be omitted; Handle fills in defaults rather than rejecting a null bound.
/// </summary>
public record GetProfitabilityReportQuery(
    DateOnly? StartDate = null,
    DateOnly? EndDate = null
) : IQuery<ProfitabilityReportDto>;

public class GetProfitabilityReportQueryHandler : IRequestHandler<GetProfitabilityReportQuery, ProfitabilityReportDto>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ISettlementRepository _settlementRepository;

    public GetProfitabilityReportQueryHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ISettlementRepository settlementRepository)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _settlementRepository = settlementRepository;
    }

    public async Task<ProfitabilityReportDto> Handle(GetProfitabilityReportQuery request, CancellationToken cancellationToken)
    {
        // With no start date the range begins on 1 January of the current year, and with no end
        // date it ends today. A request with neither covers year-to-date.
        var startDate = request.StartDate ?? new DateOnly(DateTime.Today.Year, 1, 1);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        // Load all marketplace accounts (each represents a channel)
        var accounts = await _marketplaceAccountRepository.GetAllAsync(cancellationToken);

        var channels = new List<ChannelProfitabilityDto>();

        // Settlements are fetched once per account in sequence, so the number of repository calls
        // grows with the number of accounts.
        foreach (var account in accounts)
        {
            // Load settlements for this account in the date range
            var settlements = await _settlementRepository.GetByDateRangeAsync(account.Id, startDate, endDate, true, cancellationToken);

            // Collect all settlement lines from all settlements
            var allLines = settlements.SelectMany(s => s.Lines).ToList();

            // Lines from every settlement of the account are merged before classification, so a
            // channel's figures span the whole range.
            var channelData = BuildChannelProfitability(account.Name, account.Platform, allLines);
            channels.Add(channelData);
        }

        // Compute total across all channels
        var total = AggregateChannels(channels);
        // Only the aggregated total gets a waterfall; per-channel records carry figures but no
        // steps.
        var waterfall = BuildFeeWaterfall(total);

        return new ProfitabilityReportDto
        {
            Channels = channels,
            Total = total,
            Waterfall = waterfall,
            StartDate = startDate,
            EndDate = endDate
        };
    }

    /// <summary>
    /// Build channel profitability from settlement lines using FeeClassifier.
    /// </summary>
    internal static ChannelProfitabilityDto BuildChannelProfitability(
        string channelName,
        MarketplacePlatform? platform,
        IReadOnlyList<SettlementLine> lines)
    {
        // Sales lines = gross sales
        var grossSales = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Sales)
            .Sum(l => l.Amount.Amount);

        // Refund lines = returns
        var returns = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Refund)
            .Sum(l => Math.Abs(l.Amount.Amount));

        // Shipping lines = shipping costs
        var shippingCosts = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Shipping)
            .Sum(l => Math.Abs(l.Amount.Amount));

        // Fee and Adjustment lines go through the fee classifier
        var feeLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Fee);
        var adjustmentLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Adjustment);

        // Fee and adjustment lines are split into the five fee buckets by the classifier. Refund
        // and shipping lines were already summed above, and lines of any other category are not
        // counted.
        var feeBreakdown = FeeClassifier.ClassifyFees(feeLines, adjustmentLines);

        // Gross sales keep their sign, while returns and shipping are stored as magnitudes.
        return new ChannelProfitabilityDto
        {
            ChannelName = channelName,
            Platform = platform,
            GrossSales = grossSales,
            Cogs = 0, // COGS not available from settlement data alone
            ReferralFees = feeBreakdown.ReferralFees,
            FulfillmentFees = feeBreakdown.FulfillmentFees,
            AdvertisingFees = feeBreakdown.AdvertisingFees,
            StorageFees = feeBreakdown.StorageFees,
            OtherFees = feeBreakdown.OtherFees,
            ShippingCosts = shippingCosts,
            Returns = returns
        };
    }

    /// <summary>
    /// Build the waterfall steps showing fee deduction progression.
    /// Order: GrossSales -> Referral -> Fulfillment -> Advertising -> Storage -> Other -> Returns -> COGS -> Net
    /// </summary>
    internal static FeeWaterfallDto BuildFeeWaterfall(ChannelProfitabilityDto profitability)
    {
        var gross = profitability.GrossSales;

        // A zero or negative gross, including the all-zero total from an empty account list, gives
        // an empty waterfall. This also keeps the percentage divisions below from dividing by
        // zero.
        if (gross <= 0)
        {
            return new FeeWaterfallDto { Steps = [] };
        }

        var steps = new List<WaterfallStepDto>();
        // Holds the amount left after each deduction; the local function below updates it in
        // place.
        var running = gross;

        // Step 1: Gross Sales
        steps.Add(new WaterfallStepDto
        {
            Label = "Gross Sales",
            Amount = gross,
            RunningTotal = running,
            PercentOfGross = 100m,
            IsPositive = true
        });

        // Fee deduction steps
        void AddDeductionStep(string label, decimal feeAmount)
        {
            // Only exactly zero is skipped. A negative amount is still added as a step and raises
            // the running total.
            if (feeAmount == 0) return; // Skip zero-fee categories

            running -= feeAmount;
            steps.Add(new WaterfallStepDto
            {
                Label = label,
                Amount = -feeAmount,
                RunningTotal = running,
                PercentOfGross = gross > 0 ? (running / gross) * 100m : 0m,
                IsPositive = false
            });
        }

        // Steps are appended in this fixed order, and each running total depends on the deductions
        // before it. Shipping costs are not among the deductions, so Net Profit here is before
        // shipping.
        AddDeductionStep("Referral Fees", profitability.ReferralFees);
        AddDeductionStep("Fulfillment Fees", profitability.FulfillmentFees);
        AddDeductionStep("Advertising", profitability.AdvertisingFees);
        AddDeductionStep("Storage Fees", profitability.StorageFees);
        AddDeductionStep("Other Fees", profitability.OtherFees);
        AddDeductionStep("Returns", profitability.Returns);
        // For totals built by this handler Cogs is always 0, so this step is skipped.
        AddDeductionStep("COGS", profitability.Cogs);

        // Final step: Net Profit
        steps.Add(new WaterfallStepDto
        {
            Label = "Net Profit",
            Amount = running,
            RunningTotal = running,
            PercentOfGross = gross > 0 ? (running / gross) * 100m : 0m,
            IsPositive = running >= 0
        });

        return new FeeWaterfallDto { Steps = steps };
    }

    /// <summary>
    /// Aggregate multiple channel profitability records into a single total.
    /// </summary>
    private static ChannelProfitabilityDto AggregateChannels(IReadOnlyList<ChannelProfitabilityDto> channels)
    {
        // Each field is a plain sum over the channels; an empty list yields zeros throughout.
        // Platform is null because the total spans platforms.
        return new ChannelProfitabilityDto
        {
            ChannelName = "Total",
            Platform = null,
            GrossSales = channels.Sum(c => c.GrossSales),
            Cogs = channels.Sum(c => c.Cogs),
            ReferralFees = channels.Sum(c => c.ReferralFees),
            FulfillmentFees = channels.Sum(c => c.FulfillmentFees),
            AdvertisingFees = channels.Sum(c => c.AdvertisingFees),
            StorageFees = channels.Sum(c => c.StorageFees),
            OtherFees = channels.Sum(c => c.OtherFees),
            ShippingCosts = channels.Sum(c => c.ShippingCosts),
            Returns = channels.Sum(c => c.Returns)
        };
    }
}
