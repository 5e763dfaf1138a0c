/*
 * Edits a stored investment transaction and keeps holdings and the account balance in line with
 * it. Handle loads the transaction, rejects it when it cannot be fully edited, checks that the new
 * security exists, and copies the old quantity, amount, type and security before the domain update
 * overwrites them. UpdateHoldingsAsync then reverses the old effect on the old security's holding
 * and applies the new one to the new security's holding. All changes are saved in one unit-of-work
 * call, and only then is the account balance recalculated.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateInvestmentTransaction;

/// <summary>
/// Handler for updating an investment transaction.
/// </summary>
public class UpdateInvestmentTransactionCommandHandler : IRequestHandler<UpdateInvestmentTransactionCommand, bool>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentTransactionRepository _investmentTransactionRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateInvestmentTransactionCommandHandler(
        ISecurityRepository securityRepository,
        IHoldingRepository holdingRepository,
        IInvestmentTransactionRepository investmentTransactionRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
        _investmentTransactionRepository = investmentTransactionRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateInvestmentTransactionCommand request, CancellationToken cancellationToken)
    {
        // 1. Get the original transaction
        var transactionId = new InvestmentTransactionId(request.TransactionId);
        var transaction = await _investmentTransactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            throw new NotFoundException(nameof(InvestmentTransaction), request.TransactionId);
        }

        // This check runs before any field changes, so a transaction that cannot be fully edited
        // throws with nothing modified or saved.
        if (!transaction.CanFullyEdit)
        {
            throw new ValidationException("Transaction", "Imported transactions cannot be fully edited.");
        }

        // 2. Validate new security exists
        var securityId = new SecurityId(request.SecurityId);
        // The new security must exist even when it equals the old one; a missing one throws before
        // the transaction is touched.
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);

        if (security == null)
        {
            throw new NotFoundException(nameof(Security), request.SecurityId);
        }

        // Store old values for holding updates
        var oldQuantity = Math.Abs(transaction.Quantity);
        // The old values are copied here because the Update call below overwrites them on the same
        // object. Absolute values keep the reversal positive, so a stored amount of −500 becomes
        // 500.
        var oldAmount = Money.USD(Math.Abs(transaction.Amount.Amount));
        var oldType = transaction.Type;
        var oldSecurityId = transaction.SecurityId;

        // 3. Update the transaction
        var fees = request.Commission.HasValue ? Money.USD(request.Commission.Value) : null;

        // Only Buy, Sell and Dividend are accepted; any other action, DividendReinvest included,
        // throws before holdings change or anything is saved.
        switch (request.Action)
        {
            case InvestmentAction.Buy:
                transaction.UpdateBuy(
                    securityId,
                    request.Date,
                    request.Shares,
                    request.PricePerShare,
                    fees,
                    request.Memo);
                break;

            case InvestmentAction.Sell:
                transaction.UpdateSell(
                    securityId,
                    request.Date,
                    request.Shares,
                    request.PricePerShare,
                    fees,
                    request.Memo);
                break;

            case InvestmentAction.Dividend:
                // For dividends PricePerShare holds the whole payment and Shares is not passed on,
                // so 120 means a dividend of 120 USD.
                var dividendAmount = Money.USD(request.PricePerShare);
                transaction.UpdateDividend(
                    securityId,
                    request.Date,
                    dividendAmount,
                    request.Memo);
                break;

            default:
                throw new ValidationException("Action", $"Unsupported investment action for update: {request.Action}");
        }

        // 4. Update holdings - unapply old, apply new
        await UpdateHoldingsAsync(
            transaction.AccountId,
            oldSecurityId,
            securityId,
            oldType,
            MapActionToType(request.Action),
            oldQuantity,
            oldAmount,
            request.Shares,
            request.PricePerShare,
            fees,
            cancellationToken);

        // One save persists the edited transaction together with every holding change and any new
        // holding, and the balance recalculation runs only after it.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // 5. Recalculate balance
        await _investmentBalanceService.RecalculateAndSaveBalanceAsync(transaction.AccountId, cancellationToken);

        return true;
    }

    /// <summary>
    /// Any action without its own branch becomes Other, which UpdateHoldingsAsync neither reverses
    /// nor applies.
    /// </summary>
    private static InvestmentTransactionType MapActionToType(InvestmentAction action)
    {
        return action switch
        {
            InvestmentAction.Buy => InvestmentTransactionType.Buy,
            InvestmentAction.Sell => InvestmentTransactionType.Sell,
            InvestmentAction.Dividend => InvestmentTransactionType.Dividend,
            InvestmentAction.DividendReinvest => InvestmentTransactionType.Buy,
            _ => InvestmentTransactionType.Other
        };
    }

    /// <summary>
    /// When the security is unchanged, the reversal and the new application both act on the same
    /// holding. Example: an old Buy of 10 costing 500, edited to a Buy of 12 at 50 with a fee of 1,
    /// first sells 10 for 500 and then buys 12 for 601.
    /// </summary>
    private async Task UpdateHoldingsAsync(
        Domain.Accounts.AccountId accountId,
        SecurityId? previousSecurityId,
        SecurityId newSecurityId,
        InvestmentTransactionType previousType,
        InvestmentTransactionType newType,
        decimal previousQuantity,
        Money previousAmount,
        decimal newQuantity,
        decimal pricePerShare,
        Money? fees,
        CancellationToken cancellationToken)
    {
        // Skip if both types are dividends - dividends don't affect holdings
        if (previousType == InvestmentTransactionType.Dividend && newType == InvestmentTransactionType.Dividend)
        {
            // A dividend changed into a Buy or Sell still falls through, so the new trade is
            // applied.
            return;
        }

        // Unapply old transaction from holdings (only if it affected holdings)
        if (previousSecurityId != null && previousQuantity != 0)
        {
            // When no holding exists for the old account and security, nothing is reversed.
            var previousHolding = await _holdingRepository.GetByAccountAndSecurityAsync(
                accountId, previousSecurityId, cancellationToken);

            if (previousHolding != null)
            {
                // The old effect is reversed with the transaction's original amount, fees
                // included, whatever the new price is.
                // A previous dividend matches neither branch, so nothing is reversed for it.
                if (previousType == InvestmentTransactionType.Buy)
                {
                    // Reverse Buy: Sell
                    previousHolding.Sell(previousQuantity, previousAmount, DateTime.UtcNow);
                }
                else if (previousType == InvestmentTransactionType.Sell)
                {
                    // Reverse Sell: Buy
                    previousHolding.Buy(previousQuantity, previousAmount, DateTime.UtcNow);
                }
            }
        }

        // Apply new transaction to holdings
        if (newType == InvestmentTransactionType.Buy || newType == InvestmentTransactionType.Sell)
        {
            var newHolding = await _holdingRepository.GetByAccountAndSecurityAsync(
                accountId, newSecurityId, cancellationToken);

            // The buy cost includes fees, so 10 shares at 5 with a fee of 1 cost 51.
            var newAmount = Money.USD(newQuantity * pricePerShare);
            if (fees != null)
            {
                newAmount = newAmount + fees;
            }

            if (newType == InvestmentTransactionType.Buy)
            {
                // With no existing holding, a Buy creates one with these shares and this cost and
                // adds it to the repository.
                if (newHolding == null)
                {
                    newHolding = Holding.Create(accountId, newSecurityId, newQuantity, newAmount, DateTime.UtcNow);
                    await _holdingRepository.AddAsync(newHolding, cancellationToken);
                }
                else
                {
                    newHolding.Buy(newQuantity, newAmount, DateTime.UtcNow);
                }
            }
            else if (newType == InvestmentTransactionType.Sell)
            {
                // A Sell is applied only when the holding exists and has at least the sold shares;
                // otherwise it is skipped, while the edited transaction is still saved.
                if (newHolding != null && newHolding.Shares >= newQuantity)
                {
                    var sellProceeds = Money.USD(newQuantity * pricePerShare);
                    if (fees != null)
                    {
                        // Proceeds start from quantity × price, so subtracting fees here gives
                        // the net amount. Example: 10 at 5 with a fee of 1 gives 50 −
                        // 1 = 49.
                        sellProceeds = sellProceeds - fees;
                    }
                    newHolding.Sell(newQuantity, sellProceeds, DateTime.UtcNow);
                }
            }
        }
    }
}
