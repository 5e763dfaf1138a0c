/*
 * Records where an account's statements are fetched from. The account is loaded by Guid, the
 * folder and file name are stored via SetStatementDownloadLocation, then UpdateAsync and
 * SaveChangesAsync run in that order. A missing account throws NotFoundException.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Commands.SetAccountStatementFetchLocation;

public class SetAccountStatementFetchLocationCommandHandler : IRequestHandler<SetAccountStatementFetchLocationCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SetAccountStatementFetchLocationCommandHandler(
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SetAccountStatementFetchLocationCommand request, CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        
        // The raw Guid, not the AccountId, goes into the exception.
        if (account == null)
            throw NotFoundException.For<Account>(request.AccountId);

        // Folder and file name are handed over as received, so nulls are passed on unchanged
        // rather than filtered here.
        account.SetStatementDownloadLocation(request.Folder, request.FileName);

        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
