/*
 * Answers whether an account already has a completed reconciliation for a given statement date. It
 * wraps the raw Guid as an AccountId and asks the reconciliation repository for a completed record
 * on that date. A found record yields IsDuplicate true with its id and completion time. Otherwise
 * only IsDuplicate false is set, and the other two fields stay null.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Queries.CheckDuplicateReconciliation;

/// <summary>
/// Handler for checking duplicate reconciliation.
/// </summary>
public class CheckDuplicateReconciliationQueryHandler
    : IRequestHandler<CheckDuplicateReconciliationQuery, DuplicateReconciliationResult>
{
    private readonly IReconciliationRepository _reconciliationRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="CheckDuplicateReconciliationQueryHandler"/> class.
    /// </summary>
    public CheckDuplicateReconciliationQueryHandler(IReconciliationRepository reconciliationRepository)
    {
        _reconciliationRepository = reconciliationRepository;
    }

    /// <inheritdoc />
    public async Task<DuplicateReconciliationResult> Handle(
        CheckDuplicateReconciliationQuery query,
        CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(query.AccountId);

        var existing = await _reconciliationRepository.GetCompletedByStatementDateAsync(
            accountId,
            query.StatementDate,
            cancellationToken);

        if (existing is not null)
        {
            return new DuplicateReconciliationResult
            {
                IsDuplicate = true,
                ExistingReconciliationId = existing.Id.Value,
                CompletedAt = existing.CompletedAt
            };
        }

        // ExistingReconciliationId and CompletedAt are left null here, so callers should read them
        // only when IsDuplicate is true.
        return new DuplicateReconciliationResult
        {
            IsDuplicate = false
        };
    }
}
