/*
 * Creates or updates the statement fetch profile for an account. It looks the profile up by
 * account id, so when one exists it is edited rather than a second one added. Both paths apply the
 * same fields and notes, save through the unit of work, and return the profile's Guid.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Commands.SaveStatementFetchProfile;

public class SaveStatementFetchProfileCommandHandler : IRequestHandler<SaveStatementFetchProfileCommand, Guid>
{
    private readonly IStatementFetchProfileRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public SaveStatementFetchProfileCommandHandler(
        IStatementFetchProfileRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(SaveStatementFetchProfileCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.AccountId);
        var existing = await _repository.GetByAccountAsync(accountId, cancellationToken);

        // For an existing profile, the fields and notes are replaced through UpdateProfile and
        // SetNotes, and its existing id is returned.
        if (existing != null)
        {
            existing.UpdateProfile(command.StatementsPageUrl, command.StatementLinkSelector,
                command.DateTextSelector, command.DateFormat);
            existing.SetNotes(command.Notes);
            await _repository.UpdateAsync(existing, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            return existing.Id.Value;
        }

        var profile = StatementFetchProfile.Create(accountId, command.StatementsPageUrl);
        // Create receives only the page URL, so the selectors and date format are applied
        // afterwards through UpdateProfile.
        profile.UpdateProfile(command.StatementsPageUrl, command.StatementLinkSelector,
            command.DateTextSelector, command.DateFormat);
        profile.SetNotes(command.Notes);

        await _repository.AddAsync(profile, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return profile.Id.Value;
    }
}
