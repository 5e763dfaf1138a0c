/*
 * Records one investment transaction against an investment account and keeps the matching holding
 * in step with it. The handler first confirms that the account exists and is an investment account
 * and that the security exists, then loads any holding for that account and security. A switch on
 * the action builds the transaction and, for buys, sells and reinvested dividends, creates or
 * adjusts the holding, while plain dividends leave the holding alone. After the transaction is
 * added and the unit of work saved, the balance service recalculates that account's cached
 * balance, and the new transaction's Guid is returned.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using ValidationException = RenlaRa.Application.Common.Exceptions.ValidationException;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.RecordInvestmentTransaction;

public class RecordInvestmentTransactionCommandHandler : IRequestHandler<RecordInvestmentTransactionCommand, Guid>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentTransactionRepository _investmentTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IInvestmentBalanceService _investmentBalanceService;
    private readonly IUnitOfWork _unitOfWork;

    public RecordInvestmentTransactionCommandHandler(
        ISecurityRepository securityRepository,
        IHoldingRepository holdingRepository,
        IInvestmentTransactionRepository investmentTransactionRepository,
        IAccountRepository accountRepository,
        IInvestmentBalanceService investmentBalanceService,
        IUnitOfWork unitOfWork)
    {
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
        _investmentTransactionRepository = investmentTransactionRepository;
        _accountRepository = accountRepository;
        _investmentBalanceService = investmentBalanceService;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(RecordInvestmentTransactionCommand request, CancellationToken cancellationToken)
    {
        // A missing account raises NotFoundException before anything else is read, and a
        // non-investment account is rejected next, so no security lookup happens for a bad
        // account.
        var accountId = new AccountId(request.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        if (account is null)
        {
            throw new NotFoundException(nameof(Account), request.AccountId);
        }

        if (!account.IsInvestmentAccount)
        {
            throw new ValidationException(nameof(request.AccountId), "Account must be an investment account.");
        }

        var securityId = new SecurityId(request.SecurityId);
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);
        if (security is null)
        {
            throw new NotFoundException(nameof(Security), request.SecurityId);
        }

        // Null when the account does not yet hold this security; the Buy and DividendReinvest
        // branches create the holding in that case, while Sell rejects it.
        var holding = await _holdingRepository.GetByAccountAndSecurityAsync(accountId, securityId, cancellationToken);

        InvestmentTransaction transaction;
        // An omitted commission stays null rather than becoming zero, so the cost and proceeds
        // adjustments below are skipped and null is passed to the transaction factories.
        Money? commission = request.Commission.HasValue ? Money.USD(request.Commission.Value) : null;

        switch (request.Action)
        {
            case InvestmentAction.Buy:
                transaction = InvestmentTransaction.CreateBuy(
                    accountId, securityId, request.Date, request.Shares, request.PricePerShare, commission, 
                    request.Memo ?? $"Buy {security.Symbol}");

                // Cost basis includes the commission: 10 shares at 25 with a commission of 5 gives
                // 250 + 5 = 255.
                var buyCost = Money.USD(request.Shares * request.PricePerShare);
                if (commission is not null) buyCost += commission;

                // A new holding is handed to the repository with AddAsync; an existing one is
                // changed in place with no repository call, leaving the later SaveChangesAsync as
                // the only persistence step.
                if (holding is null)
                {
                    holding = Holding.Create(accountId, securityId, request.Shares, buyCost, DateTime.UtcNow);
                    await _holdingRepository.AddAsync(holding, cancellationToken);
                }
                else
                {
                    holding.Buy(request.Shares, buyCost, DateTime.UtcNow);
                }
                break;

            case InvestmentAction.Sell:
                // Selling exactly the shares held passes this check; asking for more than are
                // held, or selling a security not held, throws before any transaction is created.
                if (holding is null || holding.Shares < request.Shares)
                {
                    throw new ValidationException(nameof(request.Shares), "Not enough shares to sell.");
                }
                transaction = InvestmentTransaction.CreateSell(
                    accountId, securityId, request.Date, request.Shares, request.PricePerShare, commission,
                    request.Memo ?? $"Sell {security.Symbol}");

                // Proceeds are net of commission: 10 shares at 25 with a commission of 5 gives 250
                // - 5 = 245.
                var saleProceeds = Money.USD(request.Shares * request.PricePerShare);
                if (commission is not null) saleProceeds -= commission;

                holding.Sell(request.Shares, saleProceeds, DateTime.UtcNow);
                break;

            case InvestmentAction.Dividend:
                // For a dividend, PricePerShare is taken as the whole dividend amount and Shares
                // is not used, so 10 shares with PricePerShare 3 records a dividend of 3, not 30.
                var divAmount = Money.USD(request.PricePerShare);
                transaction = InvestmentTransaction.CreateDividend(
                    accountId, securityId, request.Date, divAmount,
                    request.Memo ?? $"Dividend from {security.Symbol}");
                break;

            // A reinvested dividend is stored as a buy transaction with no fees, and its cost is
            // just shares times price.
            case InvestmentAction.DividendReinvest:
                var reinvestAmount = Money.USD(request.Shares * request.PricePerShare);
                transaction = InvestmentTransaction.CreateBuy(
                    accountId, securityId, request.Date, request.Shares, request.PricePerShare, 
                    fees: null,
                    request.Memo ?? $"Dividend Reinvest {security.Symbol}");

                if (holding is null)
                {
                    holding = Holding.Create(accountId, securityId, request.Shares, reinvestAmount, DateTime.UtcNow);
                    await _holdingRepository.AddAsync(holding, cancellationToken);
                }
                else
                {
                    holding.DividendReinvest(request.Shares, reinvestAmount, DateTime.UtcNow);
                }
                break;

            // Any other action value is rejected here, before anything is added or saved.
            default:
                throw new ValidationException(nameof(request.Action), $"Unsupported investment action: {request.Action}");
        }

        // Adding and saving come before the balance recalculation, so that step runs only after
        // SaveChangesAsync has completed for this request's transaction and holding changes.
        await _investmentTransactionRepository.AddAsync(transaction, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Update investment account cached balance
        await _investmentBalanceService.RecalculateAndSaveBalanceAsync(accountId, cancellationToken);

        return transaction.Id.Value;
    }
}
