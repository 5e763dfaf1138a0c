/*
 * Answers GetReconciliationsQuery by loading the account, then its reconciliations. It drops those
 * not Completed unless asked otherwise and maps the rest, newest statement first, to summary DTOs.
 * The account is read once so its name can be stamped on every row.
 */
using MediatR;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliations;

public class GetReconciliationsQueryHandler
    : IRequestHandler<GetReconciliationsQuery, IReadOnlyList<ReconciliationSummaryDto>>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IAccountRepository _accountRepository;

    public GetReconciliationsQueryHandler(
        IReconciliationRepository reconciliationRepository,
        IAccountRepository accountRepository)
    {
        _reconciliationRepository = reconciliationRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<ReconciliationSummaryDto>> Handle(
        GetReconciliationsQuery query, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(query.AccountId);

        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        // An unknown account yields an empty list, not an error, so a caller cannot tell it from
        // an account without reconciliations.
        if (account is null)
            return [];

        var recons = await _reconciliationRepository.GetByAccountAsync(accountId, cancellationToken);

        // When false, every status other than Completed is dropped, not only in-progress ones.
        var results = query.IncludeInProgress
            ? recons
            : recons.Where(r => r.Status == ReconciliationStatus.Completed);

        // Status is sent as its enum name, and StatementId stays null when no statement is linked.
        return results
            .OrderByDescending(r => r.StatementDate)
            .Select(r => new ReconciliationSummaryDto
            {
                Id = r.Id.Value,
                AccountId = r.AccountId.Value,
                AccountName = account.Name,
                StatementDate = r.StatementDate,
                StatementBalance = r.StatementBalance.Amount,
                Status = r.Status.ToString(),
                CompletedAt = r.CompletedAt,
                TransactionCount = r.TransactionCount,
                StatementId = r.StatementId?.Value
            })
            .ToList();
    }
}
