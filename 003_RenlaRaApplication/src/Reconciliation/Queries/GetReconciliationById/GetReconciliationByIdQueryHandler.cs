/*
 * Loads one reconciliation by id and flattens it into a ReconciliationDto, using the account
 * repository only to supply a display name. The Guid from the query is wrapped as a
 * ReconciliationId. An unknown id returns null rather than throwing, and no account lookup is made
 * in that case. Amounts are passed on as plain decimals taken from the balance money values, and
 * the currency code is read from the statement balance alone.
 */
using MediatR;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationById;

/// <summary>
/// Handler for retrieving a reconciliation by its identifier.
/// </summary>
public class GetReconciliationByIdQueryHandler
    : IRequestHandler<GetReconciliationByIdQuery, ReconciliationDto?>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IAccountRepository _accountRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetReconciliationByIdQueryHandler"/> class.
    /// </summary>
    public GetReconciliationByIdQueryHandler(
        IReconciliationRepository reconciliationRepository,
        IAccountRepository accountRepository)
    {
        _reconciliationRepository = reconciliationRepository;
        _accountRepository = accountRepository;
    }

    /// <inheritdoc />
    public async Task<ReconciliationDto?> Handle(
        GetReconciliationByIdQuery query,
        CancellationToken cancellationToken)
    {
        var reconciliationId = ReconciliationId.From(query.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);

        if (reconciliation is null)
        {
            return null;
        }

        // A missing account does not fail the query; AccountName falls back to "Unknown".
        var account = await _accountRepository.GetByIdAsync(reconciliation.AccountId, cancellationToken);

        // Status is sent as the enum member's name via ToString, and StatementId stays null when
        // the reconciliation has no linked statement.
        return new ReconciliationDto
        {
            Id = reconciliation.Id.Value,
            AccountId = reconciliation.AccountId.Value,
            AccountName = account?.Name ?? "Unknown",
            StatementDate = reconciliation.StatementDate,
            StatementBalance = reconciliation.StatementBalance.Amount,
            OpeningBalance = reconciliation.OpeningBalance.Amount,
            CurrencyCode = reconciliation.StatementBalance.Currency.Code,
            StartedAt = reconciliation.StartedAt,
            CompletedAt = reconciliation.CompletedAt,
            Status = reconciliation.Status.ToString(),
            TransactionCount = reconciliation.TransactionCount,
            AdjustmentCount = reconciliation.AdjustmentCount,
            Notes = reconciliation.Notes,
            StatementId = reconciliation.StatementId?.Value
        };
    }
}
