/*
 * Deletes a holding by its identifier in response to a MediatR command, then refreshes the owning
 * account's investment balance. The holding is loaded and its account id kept. Its removal is
 * committed through the unit of work, and only then is the balance service asked to recalculate
 * for that account.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.DeleteHolding;

/// <summary>
/// Handler for deleting a holding.
/// </summary>
public class DeleteHoldingCommandHandler : IRequestHandler<DeleteHoldingCommand, bool>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteHoldingCommandHandler(
        IHoldingRepository holdingRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _holdingRepository = holdingRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(
        DeleteHoldingCommand request,
        CancellationToken cancellationToken)
    {
        var holdingId = new HoldingId(request.HoldingId);

        // A missing holding throws NotFoundException, so the handler never returns false.
        var holding = await _holdingRepository.GetByIdAsync(holdingId, cancellationToken)
            ?? throw new NotFoundException(nameof(Holding), request.HoldingId);

        var accountId = holding.AccountId; // Capture before deletion

        await _holdingRepository.DeleteAsync(holding, cancellationToken);
        // The deletion is committed in its own save before the recalculation runs, so a failure
        // there leaves the holding already deleted.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate investment balance
        await _investmentBalanceService.RecalculateAndSaveBalanceAsync(accountId, cancellationToken);

        return true;
    }
}
