using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;

namespace RenlaRa.Application.Investments.Commands.DeleteInvestmentTransaction;

/// <summary>
/// Handler for deleting an investment transaction.
/// </summary>
public class DeleteInvestmentTransactionCommandHandler : IRequestHandler<DeleteInvestmentTransactionCommand, bool>
{
    private readonly IInvestmentTransactionRepository _investmentTransactionRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteInvestmentTransactionCommandHandler(
        IInvestmentTransactionRepository investmentTransactionRepository,
        IHoldingRepository holdingRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _investmentTransactionRepository = investmentTransactionRepository;
        _holdingRepository = holdingRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Reverses the transaction's effect on the matching holding, deletes it, then recalculates the
    /// account balance. Only Buy and Sell touch the holding; other types, or no matching holding,
    /// just delete the record.
    /// </summary>
    public async Task<bool> Handle(
        DeleteInvestmentTransactionCommand request,
        CancellationToken cancellationToken)
    {
        var transactionId = new InvestmentTransactionId(request.TransactionId);

        var transaction = await _investmentTransactionRepository.GetByIdAsync(transactionId, cancellationToken)
            ?? throw new NotFoundException(nameof(InvestmentTransaction), request.TransactionId);

        // Try to adjust holding
        // If we sold shares, we effectively need to add them back.
        // If we bought shares, we need to remove them.
        // We don't strictly check if "sold" shares were sold elsewhere.
        // This is a destructive operation "undo" style.

        if (transaction.SecurityId is not null)
        {
            var holding = await _holdingRepository.GetByAccountAndSecurityAsync(
                transaction.AccountId,
                transaction.SecurityId,
                cancellationToken);

            if (holding is not null)
            {
                // Quantity is taken as an absolute value, so the sign stored on the transaction
                // does not matter; amount is shares times Price, always in USD, e.g. 10 shares at
                // 25 gives USD 250.
                var shares = Math.Abs(transaction.Quantity);
                var amount = Money.USD(shares * transaction.Price);

                if (transaction.Type == InvestmentTransactionType.Buy)
                {
                    // Reverse Buy: Sell the shares back
                    if (holding.Shares >= shares)
                    {
                        // The reversal is dated now, not at the original trade date.
                        holding.Sell(shares, amount, DateTime.UtcNow);
                    }
                    // If the holding has fewer shares than the buy added, it is left unchanged.
                }
                else if (transaction.Type == InvestmentTransactionType.Sell)
                {
                    // Reverse Sell: Buy the shares back (use current date)
                    holding.Buy(shares, amount, DateTime.UtcNow);
                }
            }
        }

        // The balance is recalculated only after SaveChangesAsync, so the service sees the holding
        // change and the removed transaction.
        await _investmentTransactionRepository.DeleteAsync(transaction, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate investment balance
        await _investmentBalanceService.RecalculateAndSaveBalanceAsync(transaction.AccountId, cancellationToken);

        return true;
    }
}
