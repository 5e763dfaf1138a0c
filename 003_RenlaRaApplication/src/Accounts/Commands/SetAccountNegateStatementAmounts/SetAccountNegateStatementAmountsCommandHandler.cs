/*
 * Sets whether an account's statement amounts are negated. The account is fetched by Guid, the
 * flag from the command is applied through the domain method, then the account goes to UpdateAsync
 * and the unit of work commits. If no account matches, NotFoundException is thrown before anything
 * changes.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands.SetAccountNegateStatementAmounts;

public class SetAccountNegateStatementAmountsCommandHandler : IRequestHandler<SetAccountNegateStatementAmountsCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SetAccountNegateStatementAmountsCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SetAccountNegateStatementAmountsCommand request, CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        
        if (account == null)
            throw NotFoundException.For<Account>(request.AccountId);

        // The flag is written exactly as given, true or false; it is not toggled.
        account.SetNegateStatementAmounts(request.NegateStatementAmounts);

        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
