/*
 * Applies an edit to one existing holding and refreshes the affected account balances. The holding
 * is loaded by id, and a missing one raises NotFoundException. Account and security change only
 * when supplied and different from the current value. Shares and cost basis are always passed to
 * AdjustShares and AdjustCostBasis, with cost basis as USD. Changes are saved through the unit of
 * work, and then the balance service recalculates the holding's account, and also the original
 * account when the holding moved.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateHolding;

public class UpdateHoldingCommandHandler : IRequestHandler<UpdateHoldingCommand, bool>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateHoldingCommandHandler(
        IHoldingRepository holdingRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _holdingRepository = holdingRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateHoldingCommand request, CancellationToken cancellationToken)
    {
        var holdingId = new HoldingId(request.HoldingId);
        var holding = await _holdingRepository.GetByIdAsync(holdingId, cancellationToken);
        if (holding == null)
        {
            throw new NotFoundException(nameof(Holding), request.HoldingId);
        }

        // Captured before any change so the account the holding leaves can still have its balance
        // recalculated.
        var originalAccountId = holding.AccountId;
        var accountChanged = false;

        // Update account if provided
        if (request.AccountId.HasValue && request.AccountId.Value != holding.AccountId.Value)
        {
            var newAccountId = new AccountId(request.AccountId.Value);
            holding.ChangeAccount(newAccountId);
            accountChanged = true;
        }

        // Update security if provided
        if (request.SecurityId.HasValue && request.SecurityId.Value != holding.SecurityId.Value)
        {
            var newSecurityId = new SecurityId(request.SecurityId.Value);
            holding.ChangeSecurity(newSecurityId);
        }

        // Update shares and cost basis
        holding.AdjustShares(request.Shares);
        // Cost basis is always treated as USD, whatever currency the holding's security uses.
        holding.AdjustCostBasis(Money.USD(request.CostBasis));

        // Holding changes are committed before the balance recalculations, which run as separate
        // calls after this save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate balances
        if (accountChanged)
        {
            // For example, moving a holding from account A to account B recalculates A here and B
            // on the next line, so both balances reflect the move.
            await _investmentBalanceService.RecalculateAndSaveBalanceAsync(originalAccountId, cancellationToken);
            await _investmentBalanceService.RecalculateAndSaveBalanceAsync(holding.AccountId, cancellationToken);
        }
        else
        {
            // With no account change, only the holding's current account is recalculated.
            await _investmentBalanceService.RecalculateAndSaveBalanceAsync(holding.AccountId, cancellationToken);
        }

        return true;
    }
}
