/*
 * Applies a batch of security price updates and returns how many securities were found and
 * updated. Each entry's security is loaded by id, with unknown ids skipped, and given a Money
 * price at the entry's own date or the batch date. Changes are saved once after the loop, and
 * balances are recalculated only after that save.
 */
using MediatR;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.BulkUpdatePrices;

public class BulkUpdatePricesCommandHandler : IRequestHandler<BulkUpdatePricesCommand, int>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public BulkUpdatePricesCommandHandler(
        ISecurityRepository securityRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<int> Handle(BulkUpdatePricesCommand request, CancellationToken cancellationToken)
    {
        var updatedCount = 0;
        // The batch date defaults to the current UTC time; an entry's own PriceDate still takes
        // precedence over it.
        var priceDate = request.PriceDate ?? DateTime.UtcNow;

        foreach (var priceUpdate in request.Prices)
        {
            var security = await _securityRepository.GetByIdAsync(
                new SecurityId(priceUpdate.SecurityId),
                cancellationToken);

            if (security is null)
                continue;

            var effectivePrice = priceUpdate.PriceDate ?? priceDate;
            // When FromCode yields null, the price is taken as USD.
            var currency = Currency.FromCode(priceUpdate.CurrencyCode) ?? Currency.USD;
            var price = new Money(priceUpdate.Price, currency);
            security.UpdatePrice(price, effectivePrice);
            updatedCount++;
        }

        // An empty list, or one where no id matched, skips both the save and the recalculation and
        // returns 0.
        if (updatedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);
        }

        return updatedCount;
    }
}
