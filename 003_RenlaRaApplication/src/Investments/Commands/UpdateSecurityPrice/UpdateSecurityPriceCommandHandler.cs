/*
 * Sets a security's current price and then refreshes investment balances. Handle loads the
 * security, throws NotFoundException if it is missing, and updates its price in USD with the given
 * date or the current UTC time. It saves, and only then recalculates the balances of all accounts,
 * not just those holding this security.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateSecurityPrice;

/// <summary>
/// Handler for UpdateSecurityPriceCommand.
/// </summary>
public class UpdateSecurityPriceCommandHandler : IRequestHandler<UpdateSecurityPriceCommand, bool>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateSecurityPriceCommandHandler(
        ISecurityRepository securityRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<bool> Handle(UpdateSecurityPriceCommand request, CancellationToken cancellationToken)
    {
        var securityId = new SecurityId(request.SecurityId);
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);

        if (security is null)
        {
            throw new NotFoundException(nameof(Security), request.SecurityId);
        }

        // A missing PriceDate falls back to the current UTC time, not local time.
        var priceDate = request.PriceDate ?? DateTime.UtcNow;
        // RecordHistory is passed through as given, and the command defaults it to true.
        security.UpdatePrice(Money.USD(request.Price), priceDate, request.RecordHistory);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate all investment account balances to reflect new market value
        await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);

        return true;
    }
}
