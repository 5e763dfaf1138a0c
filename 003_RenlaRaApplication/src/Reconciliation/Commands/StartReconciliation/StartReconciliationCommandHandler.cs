/*
 * Starts a reconciliation for an account. It first confirms that the account exists and has no
 * reconciliation already in progress, and throws InvalidOperationException in either case. It then
 * turns the plain decimal balances into Money in the account's currency, creates the entity
 * through its Start factory, adds it and saves.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Reconciliation;
using ReconciliationEntity = RenlaRa.Domain.Reconciliation.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Commands.StartReconciliation;

public class StartReconciliationCommandHandler : IRequestHandler<StartReconciliationCommand, Guid>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public StartReconciliationCommandHandler(
        IReconciliationRepository reconciliationRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _reconciliationRepository = reconciliationRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(StartReconciliationCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);

        // The account is checked first, so an unknown account is reported before the in-progress
        // check runs.
        if (account == null)
            throw new InvalidOperationException($"Account {command.AccountId} not found.");

        // Check for existing in-progress reconciliation
        var existing = await _reconciliationRepository.GetInProgressAsync(accountId, cancellationToken);
        if (existing != null)
            throw new InvalidOperationException("There is already an in-progress reconciliation for this account. Please complete or cancel it before starting a new one.");

        // The caller sends bare decimals, so both balances take the account's currency code, which
        // keeps the statement and opening amounts in one currency.
        var statementBalance = Money.FromCode(command.StatementBalance, account.Currency.Code);
        var openingBalance = Money.FromCode(command.OpeningBalance, account.Currency.Code);

        var reconciliation = ReconciliationEntity.Start(accountId, command.StatementDate, statementBalance, openingBalance);

        await _reconciliationRepository.AddAsync(reconciliation, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The id is read from the entity built by Start and returned as a plain Guid after the
        // save.
        return reconciliation.Id.Value;
    }
}
