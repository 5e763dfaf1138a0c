/*
 * Manually maps a single settlement line. It finds the settlement that owns the line, resolves the
 * target account, applies a Manual-confidence mapping that keeps the line's existing line category
 * and links no rule, then persists. The account is the one given in the request or, when that is
 * absent, the clearing account of the settlement's marketplace account. A missing settlement, line
 * or marketplace account throws InvalidOperationException before the line is changed.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Marketplace.Commands.ApplyFeeMapping;

public class ApplyFeeMappingCommandHandler : IRequestHandler<ApplyFeeMappingCommand>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ApplyFeeMappingCommandHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IUnitOfWork unitOfWork)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ApplyFeeMappingCommand request, CancellationToken cancellationToken)
    {
        var lineId = SettlementLineId.From(request.SettlementLineId);
        
        // Find the settlement containing this line
        var targetSettlement = await _settlementRepository.GetByLineIdAsync(lineId, cancellationToken);
        
        if (targetSettlement == null)
            throw new InvalidOperationException("Settlement line not found.");

        // The repository returns the whole settlement, so the line is picked out of its Lines; a
        // miss here reports the same message as a missing settlement.
        var targetLine = targetSettlement.Lines.FirstOrDefault(l => l.Id == lineId);

        if (targetLine == null)
            throw new InvalidOperationException("Settlement line not found.");

        var categoryId = CategoryId.From(request.CategoryId);
        AccountId accountId;

        // An explicit account id wins, and the marketplace account lookup happens only when none
        // is sent.
        if (request.AccountId.HasValue)
        {
            accountId = AccountId.From(request.AccountId.Value);
        }
        else
        {
            var marketplaceAccount = await _marketplaceAccountRepository.GetByIdAsync(targetSettlement.MarketplaceAccountId, cancellationToken);
            // When no marketplace account is found, the mapping fails.
            if (marketplaceAccount == null)
                throw new InvalidOperationException("Marketplace account not found.");

            accountId = marketplaceAccount.ClearingAccountId;
        }

        // Manually applied mappings are user-defined and have no associated generic rule
        targetLine.ApplyMapping(
            categoryId: categoryId,
            accountId: accountId,
            lineCategory: targetLine.LineCategory,
            confidence: MappingConfidence.Manual,
            ruleId: null
        );

        // The changed settlement is handed back to the repository first, and SaveChangesAsync then
        // commits it.
        await _settlementRepository.UpdateAsync(targetSettlement, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
