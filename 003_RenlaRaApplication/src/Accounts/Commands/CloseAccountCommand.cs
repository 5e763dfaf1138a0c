/*
 * Loads an account by the Guid in the command, converted to an AccountId, and throws
 * NotFoundException when none exists. Otherwise it calls Close on the entity, passes the entity
 * back to the repository, and saves through the unit of work.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using MediatR;

namespace RenlaRa.Application.Accounts.Commands;

public record CloseAccountCommand(Guid Id) : ICommand;

public class CloseAccountCommandHandler : IRequestHandler<CloseAccountCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CloseAccountCommandHandler(IAccountRepository accountRepository, IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(CloseAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);

        // A missing account ends the command with an exception carrying the request's raw Guid,
        // before anything is saved.
        if (account == null)
        {
            throw NotFoundException.For<Account>(request.Id);
        }

        account.Close();
        // The account is closed in memory first, then handed to the repository, and only after
        // that is SaveChangesAsync called.
        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
