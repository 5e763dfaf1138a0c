/*
 * Renames an existing account by looking it up by id, applying the new name through the domain
 * Rename method and saving; it throws NotFoundException if the account is absent.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands.RenameAccount;

/// <summary>
/// Handler for the RenameAccountCommand.
/// </summary>
public class RenameAccountCommandHandler : IRequestHandler<RenameAccountCommand, Unit>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RenameAccountCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(RenameAccountCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new NotFoundException("Account", command.Id);

        // NewName is passed on unchanged, and this handler performs no checks on it.
        account.Rename(command.NewName);

        // No repository update call is made, so saving the unit of work is what commits the
        // rename.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
