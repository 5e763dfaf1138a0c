/*
 * Produces one summary row per marketplace account, combining that account's settlements with the
 * balance of its clearing account. For each account, the handler loads the settlements, then loads
 * the clearing account. It then totals sales, fees and payouts, counts unmapped fee lines and
 * unreconciled settlements, and flags whether the clearing balance is near zero. Each account
 * costs two repository round trips, run one after another.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetMarketplaceSummary;

public class GetMarketplaceSummaryQueryHandler : IRequestHandler<GetMarketplaceSummaryQuery, IReadOnlyList<MarketplaceSummaryDto>>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ISettlementRepository _settlementRepository;
    private readonly IAccountRepository _accountRepository;

    public GetMarketplaceSummaryQueryHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ISettlementRepository settlementRepository,
        IAccountRepository accountRepository)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _settlementRepository = settlementRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<MarketplaceSummaryDto>> Handle(
        GetMarketplaceSummaryQuery request, CancellationToken cancellationToken)
    {
        var accounts = await _marketplaceAccountRepository.GetAllAsync(cancellationToken);
        var summaries = new List<MarketplaceSummaryDto>();

        foreach (var account in accounts)
        {
            var settlements = await _settlementRepository.GetByMarketplaceAccountAsync(
                account.Id, true, cancellationToken);

            // Materialised once because the list is enumerated several times below.
            var settlementList = settlements.ToList();
            var clearingBalance = await _accountRepository.GetByIdAsync(account.ClearingAccountId, cancellationToken);
            // When no clearing account is found, the balance is treated as 0, so that account
            // reports as balanced.
            var balance = clearingBalance?.CurrentBalance.Amount ?? 0m;

            // Counts individual lines across all of this account's settlements, not settlements.
            var unmappedCount = settlementList
                .SelectMany(s => s.Lines)
                .Count(l => l.MappingConfidence == MappingConfidence.Unmapped);

            // Any status other than Reconciled counts as pending.
            var pendingCount = settlementList
                .Count(s => s.Status != SettlementStatus.Reconciled);

            // A settlement whose NetPayout is exactly zero falls back to gross minus fees minus
            // refunds. For example, 100 gross, 15 fees and 5 refunds contribute 80. The balance
            // counts as balanced when its absolute value is below 0.01, so 0.004 passes and 0.01
            // does not.
            summaries.Add(new MarketplaceSummaryDto
            {
                MarketplaceAccountId = account.Id.Value,
                AccountName = account.Name,
                Platform = account.Platform,
                TotalGrossSales = settlementList.Sum(s => s.GrossSales.Amount),
                TotalFees = settlementList.Sum(s => s.TotalFees.Amount),
                TotalNetPayout = settlementList.Sum(s => s.NetPayout.Amount != 0
                    ? s.NetPayout.Amount
                    : s.GrossSales.Amount - s.TotalFees.Amount - s.TotalRefunds.Amount),
                ClearingBalance = balance,
                IsClearingBalanced = Math.Abs(balance) < 0.01m,
                SettlementCount = settlementList.Count,
                UnmappedFeeCount = unmappedCount,
                PendingReconciliationCount = pendingCount
            });
        }

        return summaries;
    }
}
