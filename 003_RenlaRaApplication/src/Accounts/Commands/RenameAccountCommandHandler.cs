/*
 * Loads an account by its Guid, renames it through the domain object, then passes the changed
 * account to the repository and commits through the unit of work. A missing account raises
 * NotFoundException before any change is made.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands;

public class RenameAccountCommandHandler : IRequestHandler<RenameAccountCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RenameAccountCommandHandler(IAccountRepository accountRepository, IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RenameAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        
        if (account == null)
        {
            // The exception is given the raw request Guid, not the wrapped AccountId.
            throw NotFoundException.For<Account>(request.Id);
        }

        account.Rename(request.NewName);

        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
