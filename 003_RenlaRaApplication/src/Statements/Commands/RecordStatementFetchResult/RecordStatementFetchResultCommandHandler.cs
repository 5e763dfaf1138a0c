/*
 * Records a statement fetch outcome on the account's fetch profile: it loads the profile by
 * account, marks success or failure, then updates and saves.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Commands.RecordStatementFetchResult;

public class RecordStatementFetchResultCommandHandler : IRequestHandler<RecordStatementFetchResultCommand>
{
    private readonly IStatementFetchProfileRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public RecordStatementFetchResultCommandHandler(
        IStatementFetchProfileRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RecordStatementFetchResultCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.AccountId);
        var profile = await _repository.GetByAccountAsync(accountId, cancellationToken);
        // An account with no fetch profile is ignored silently, with no exception and nothing
        // saved.
        if (profile == null) return;

        if (command.Success)
        {
            // The success path passes no details; only failures carry a reason.
            profile.RecordSuccess();
        }
        else
        {
            // A null reason is stored as "Unknown failure", so RecordFailure is never given null
            // here.
            profile.RecordFailure(command.FailureReason ?? "Unknown failure");
        }

        await _repository.UpdateAsync(profile, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
