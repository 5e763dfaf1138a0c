/*
 * Reconciles a marketplace settlement against a bank deposit. The handler loads the settlement
 * with its lines, rejects it if already reconciled, and requires the deposit amount to be within
 * 0.05 of the settlement's net payout. It then books a two-leg transfer from the marketplace
 * account's clearing account to the deposit's account, records any small difference as rounding on
 * the settlement, and marks it matched. All repository changes are committed together by one
 * SaveChangesAsync call at the end.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Marketplace.Commands.MatchSettlementToDeposit;

public class MatchSettlementToDepositCommandHandler : IRequestHandler<MatchSettlementToDepositCommand>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<MatchSettlementToDepositCommandHandler> _logger;

    public MatchSettlementToDepositCommandHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<MatchSettlementToDepositCommandHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(MatchSettlementToDepositCommand request, CancellationToken cancellationToken)
    {
        // Raw Guids from the command are wrapped in typed ids; a missing settlement or deposit
        // aborts with InvalidOperationException before anything is staged.
        var settlementId = SettlementId.From(request.SettlementId);
        var settlement = await _settlementRepository.GetWithLinesAsync(settlementId, cancellationToken)
            ?? throw new InvalidOperationException($"Settlement '{request.SettlementId}' not found.");

        // Without this guard, a second match would book another transfer pair for the same payout.
        if (settlement.IsReconciled)
            throw new InvalidOperationException("Settlement is already reconciled.");

        var depositTransactionId = new TransactionId(request.DepositTransactionId);
        var depositTransaction = await _transactionRepository.GetByIdAsync(depositTransactionId, cancellationToken)
            ?? throw new InvalidOperationException($"Deposit transaction '{request.DepositTransactionId}' not found.");

        var settlementAmount = settlement.NetPayout.Amount;
        var depositAmount = depositTransaction.Amount.Amount;
        // Variance is absolute, so the deposit may be above or below the payout. Example: payout
        // 100.00, deposit 99.97 gives 0.03, which passes; deposit 99.90 gives 0.10 and throws.
        var variance = Math.Abs(settlementAmount - depositAmount);

        if (variance > 0.05m)
        {
            throw new InvalidOperationException(
                $"Deposit amount ({depositAmount:C}) differs from settlement net payout ({settlementAmount:C}) " +
                $"by {variance:C}, which exceeds the $0.05 tolerance.");
        }

        // Create a transfer from the Marketplace Clearing Account to the bank account
        var marketplaceAccount = await _marketplaceAccountRepository.GetByIdAsync(settlement.MarketplaceAccountId, cancellationToken)
            ?? throw new InvalidOperationException("Marketplace account not found.");

        var clearingAccountId = marketplaceAccount.ClearingAccountId;
        var bankAccountId = depositTransaction.AccountId;

        // A missing account here does not fail the match; it only swaps in the generic names used
        // for the transfer descriptions.
        var clearingAccount = await _accountRepository.GetByIdAsync(clearingAccountId, cancellationToken);
        var bankAccount = await _accountRepository.GetByIdAsync(bankAccountId, cancellationToken);

        var fromAccountName = clearingAccount?.Name ?? "Clearing Account";
        var toAccountName = bankAccount?.Name ?? "Bank Account";
        // The transfer uses the settlement's net payout, not the deposit amount, made positive by
        // Math.Abs, in the payout's currency; the gap from the deposit is carried separately as
        // rounding.
        var transferAmount = new Money(Math.Abs(settlementAmount), settlement.NetPayout.Currency);

        // The transfer date prefers the settlement's own deposit date and falls back to the
        // deposit transaction's date.
        var (debitLeg, creditLeg) = RenlaRa.Domain.Transactions.Transaction.CreateTransfer(
            clearingAccountId,
            bankAccountId,
            settlement.DepositDate ?? depositTransaction.Date,
            transferAmount,
            fromAccountName,
            toAccountName,
            $"Settlement payout: {settlement.ExternalSettlementId}");

        await _transactionRepository.AddAsync(debitLeg, cancellationToken);
        await _transactionRepository.AddAsync(creditLeg, cancellationToken);

        Money? rounding = null;
        if (variance > 0)
        {
            // Rounding keeps its sign as payout minus deposit: payout 100.00 and deposit 99.97
            // give +0.03, and deposit 100.02 gives -0.02. An exact match leaves it null.
            rounding = new Money(settlementAmount - depositAmount, settlement.NetPayout.Currency);
            _logger.LogInformation(
                "Settlement {SettlementId} matched with rounding variance of {Variance:C}",
                request.SettlementId, rounding.Amount);
        }

        settlement.MatchToDeposit(depositTransactionId, rounding);

        await _settlementRepository.UpdateAsync(settlement, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Settlement {SettlementId} matched to deposit {DepositId} and reconciled",
            request.SettlementId, request.DepositTransactionId);
    }
}
