/*
 * Looks up the fetch profile stored for one account and flattens it into a DTO, returning null
 * when the repository finds none. The raw GUID is wrapped in the domain AccountId before the
 * repository call, and identifier value objects are turned back into plain GUIDs on the way out.
 */
using MediatR;
using RenlaRa.Application.Statements.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Queries.GetStatementFetchProfile;

public class GetStatementFetchProfileByAccountQueryHandler
    : IRequestHandler<GetStatementFetchProfileByAccountQuery, StatementFetchProfileDto?>
{
    private readonly IStatementFetchProfileRepository _repository;

    public GetStatementFetchProfileByAccountQueryHandler(IStatementFetchProfileRepository repository)
    {
        _repository = repository;
    }

    public async Task<StatementFetchProfileDto?> Handle(
        GetStatementFetchProfileByAccountQuery query,
        CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(query.AccountId);
        var profile = await _repository.GetByAccountAsync(accountId, cancellationToken);
        // Returning null rather than throwing lets callers treat an account with no profile as a
        // normal case.
        if (profile is null) return null;

        return new StatementFetchProfileDto
        {
            Id = profile.Id.Value,
            AccountId = profile.AccountId.Value,
            StatementsPageUrl = profile.StatementsPageUrl,
            StatementLinkSelector = profile.StatementLinkSelector,
            DateTextSelector = profile.DateTextSelector,
            DateFormat = profile.DateFormat,
            LastSuccessfulFetch = profile.LastSuccessfulFetch,
            LastFailedFetch = profile.LastFailedFetch,
            FailureReason = profile.FailureReason,
            Notes = profile.Notes,
            IsActive = profile.IsActive
        };
    }
}
