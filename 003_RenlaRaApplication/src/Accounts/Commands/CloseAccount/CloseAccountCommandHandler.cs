/*
 * Closes an existing account by loading it by id, calling the domain Close method and saving
 * through the unit of work; it throws NotFoundException when no account has that id.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands.CloseAccount;

/// <summary>
/// Handler for the CloseAccountCommand.
/// </summary>
public class CloseAccountCommandHandler : IRequestHandler<CloseAccountCommand, Unit>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CloseAccountCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(CloseAccountCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new NotFoundException("Account", command.Id);

        // No repository update call follows, so the change reaches storage only through the
        // SaveChangesAsync call below.
        account.Close();

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Unit.Value signals completion with no payload.
        return Unit.Value;
    }
}
