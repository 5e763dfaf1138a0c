/*
 * Applies one category and line category to many settlement lines at once, each with Manual
 * confidence and the clearing account of its settlement's marketplace account. Each line id is
 * looked up on its own. A line whose settlement, line or marketplace account can't be found is
 * counted as skipped instead of failing the batch. Touched settlements are held in a dictionary so
 * each is recalculated and updated once, and an exact-match user rule can be saved for the fee
 * description. A single SaveChangesAsync commits the work and the counts are returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;

public class BulkApplyFeeMappingCommandHandler : IRequestHandler<BulkApplyFeeMappingCommand, BulkApplyResult>
{
    private readonly ISettlementRepository _settlementRepo;
    private readonly IFeeMappingRepository _feeMappingRepo;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<BulkApplyFeeMappingCommandHandler> _logger;

    public BulkApplyFeeMappingCommandHandler(
        ISettlementRepository settlementRepo,
        IFeeMappingRepository feeMappingRepo,
        IMarketplaceAccountRepository marketplaceAccountRepo,
        IUnitOfWork unitOfWork,
        ILogger<BulkApplyFeeMappingCommandHandler> logger)
    {
        _settlementRepo = settlementRepo;
        _feeMappingRepo = feeMappingRepo;
        _marketplaceAccountRepo = marketplaceAccountRepo;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<BulkApplyResult> Handle(BulkApplyFeeMappingCommand request, CancellationToken cancellationToken)
    {
        var categoryId = CategoryId.From(request.CategoryId);

        int mappedCount = 0;
        int skippedCount = 0;

        // Cache for resolved data to avoid redundant lookups
        var settlementsCache = new Dictionary<SettlementId, Settlement>();
        // Both caches live only for this call; a clearing account, once found, is reused for every
        // later line of the same marketplace account.
        var clearingAccountCache = new Dictionary<MarketplaceAccountId, AccountId>();

        foreach (var lineIdGuid in request.SettlementLineIds)
        {
            var lineId = SettlementLineId.From(lineIdGuid);
            // The settlement is loaded for every id even when it is already cached, so each line
            // costs one repository call.
            var settlement = await _settlementRepo.GetByLineIdAsync(lineId, cancellationToken);

            if (settlement == null)
            {
                skippedCount++;
                continue;
            }

            // A later duplicate load is swapped for the cached instance, so mapping applied to its
            // line lands in the instance that gets updated.
            if (settlementsCache.TryGetValue(settlement.Id, out var cachedSettlement))
            {
                // Example: ids A and B both belong to settlement S. A's load S1 is cached, and B's
                // separate load is swapped for S1, so both mappings sit on S1, the one instance
                // updated later.
                settlement = cachedSettlement;
            }
            else
            {
                settlementsCache[settlement.Id] = settlement;
            }

            var line = settlement.Lines.FirstOrDefault(l => l.Id == lineId);
            if (line == null)
            {
                skippedCount++;
                continue;
            }

            // A missing marketplace account is not cached, so later lines of that marketplace
            // account repeat the lookup and are skipped again.
            if (!clearingAccountCache.TryGetValue(settlement.MarketplaceAccountId, out var clearingAccountId))
            {
                var account = await _marketplaceAccountRepo.GetByIdAsync(settlement.MarketplaceAccountId, cancellationToken);
                // With no marketplace account found, the line is skipped rather than mapped.
                if (account == null)
                {
                    skippedCount++;
                    continue;
                }

                clearingAccountId = account.ClearingAccountId;
                clearingAccountCache[settlement.MarketplaceAccountId] = clearingAccountId;
            }

            // The line takes the requested line category with its category, account and confidence.
            line.ApplyMapping(
                categoryId: categoryId,
                accountId: clearingAccountId,
                lineCategory: request.LineCategory,
                confidence: MappingConfidence.Manual,
                ruleId: null
            );

            mappedCount++;
        }

        // Persist affected settlements
        foreach (var settlement in settlementsCache.Values)
        {
            // The summary is recalculated once per settlement, after every line in the batch is
            // mapped. A settlement whose line was missing is already in the cache, so it is
            // recalculated and updated too.
            settlement.CalculateSummary();
            await _settlementRepo.UpdateAsync(settlement, cancellationToken);
        }

        // Optionally save a user rule for future recall
        if (request.RememberRule && !string.IsNullOrWhiteSpace(request.FeeDescription))
        {
            // The rule is added only when requested and when the fee description isn't blank,
            // whatever the counts are, even with zero lines mapped.
            var rule = FeeMapping.CreateUserRule(
                marketplaceKey: request.FeeDescription,
                targetCategoryId: categoryId,
                lineCategory: request.LineCategory,
                matchType: FeeMappingMatchType.Exact,
                platform: null
            );
            await _feeMappingRepo.AddAsync(rule, cancellationToken);
        }

        // The settlement updates and the optional rule are committed together by this one call.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Bulk fee mapping applied: {MappedCount} mapped, {SkippedCount} skipped", mappedCount, skippedCount);

        // Each id increments exactly one counter, so mapped plus skipped equals the number of ids
        // in the request, duplicates included.
        return new BulkApplyResult(mappedCount, skippedCount);
    }
}
