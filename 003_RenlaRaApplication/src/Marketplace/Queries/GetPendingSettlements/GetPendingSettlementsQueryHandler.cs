/*
 * Gathers settlements either for one requested marketplace account or, when no account is given,
 * for every active account in turn. It then drops reconciled settlements, sorts the rest by period
 * end with the newest first, and maps each one to a DTO. Each DTO carries a net payout and counts
 * of total and unmapped lines.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetPendingSettlements;

/// <summary>
/// Handler for GetPendingSettlementsQuery.
/// </summary>
public class GetPendingSettlementsQueryHandler : IRequestHandler<GetPendingSettlementsQuery, IReadOnlyList<PendingSettlementDto>>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _accountRepository;

    public GetPendingSettlementsQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository accountRepository)
    {
        _settlementRepository = settlementRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<PendingSettlementDto>> Handle(
        GetPendingSettlementsQuery request,
        CancellationToken cancellationToken)
    {
        IEnumerable<Settlement> settlements;

        // With no account filter, the loop below makes one repository call per active account, one
        // after another, so settlements of inactive accounts are left out.
        if (request.MarketplaceAccountId.HasValue)
        {
            var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId.Value);
            settlements = await _settlementRepository.GetByMarketplaceAccountAsync(accountId, true, cancellationToken);
        }
        else
        {
            // Get all active accounts and their settlements
            var accounts = await _accountRepository.GetActiveAsync(cancellationToken);
            var allSettlements = new List<Settlement>();
            
            foreach (var account in accounts)
            {
                var accountSettlements = await _settlementRepository.GetByMarketplaceAccountAsync(account.Id, true, cancellationToken);
                allSettlements.AddRange(accountSettlements);
            }
            
            settlements = allSettlements;
        }

        // When the stored net payout is zero, it is recomputed as gross minus fees minus refunds,
        // so gross 1000, fees 150 and refunds 50 give 800. A true zero payout is recomputed in the
        // same way.
        return settlements
            .Where(s => s.Status != SettlementStatus.Reconciled) // Pending = not yet reconciled
            .OrderByDescending(s => s.PeriodEnd)
            .Select(s => new PendingSettlementDto
            {
                Id = s.Id.Value,
                ExternalSettlementId = s.ExternalSettlementId,
                PeriodStart = s.PeriodStart,
                PeriodEnd = s.PeriodEnd,
                NetPayout = s.NetPayout.Amount != 0 ? s.NetPayout.Amount : s.GrossSales.Amount - s.TotalFees.Amount - s.TotalRefunds.Amount,
                Status = s.Status,
                TotalLines = s.Lines.Count,
                UnmappedLines = s.Lines.Count(l => l.MappingConfidence == MappingConfidence.Unmapped),
                ImportedAt = s.ImportedAt
            })
            .ToList();
    }
}
