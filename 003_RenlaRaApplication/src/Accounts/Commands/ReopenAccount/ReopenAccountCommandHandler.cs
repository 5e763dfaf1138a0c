/*
 * Reopens an existing account by looking it up by Guid, calling the domain Reopen method and
 * committing through the unit of work. It returns MediatR's Unit because the command carries no
 * result. An unknown id raises NotFoundException, and nothing is saved.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Commands.ReopenAccount;

/// <summary>
/// Handler for the ReopenAccountCommand.
/// </summary>
public class ReopenAccountCommandHandler : IRequestHandler<ReopenAccountCommand, Unit>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ReopenAccountCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(ReopenAccountCommand command, CancellationToken cancellationToken)
    {
        // AccountId.From wraps the command Guid before the lookup.
        var account = await _accountRepository.GetByIdAsync(AccountId.From(command.Id), cancellationToken);

        if (account is null)
        {
            throw new NotFoundException(nameof(Account), command.Id);
        }

        account.Reopen();

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
