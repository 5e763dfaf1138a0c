/*
 * Builds, for each open, unarchived account of a reconcilable type with a nonzero balance, a
 * prediction of when its next reconciliation is due. The handler asks MediatR for the accounts and
 * filters them in memory. For each survivor it reads that account's reconciliations and keeps only
 * Completed ones, ordered by statement date. It passes their statement and completion dates to
 * ReconciliationSchedulePredictor and turns the result into a day count relative to today. There
 * is one repository call per candidate account, and accounts with no completed reconciliation are
 * left out.
 */
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationSchedule;

public record GetReconciliationScheduleQuery : IRequest<IReadOnlyList<ReconciliationScheduleDto>>;

public class GetReconciliationScheduleQueryHandler
    : IRequestHandler<GetReconciliationScheduleQuery, IReadOnlyList<ReconciliationScheduleDto>>
{
    /// <summary>
    /// The match ignores case, so "checking" or "CHECKING" also qualifies; any type not listed is
    /// never scheduled.
    /// </summary>
    private static readonly HashSet<string> ReconcilableTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Checking", "Savings", "CreditCard", "MoneyMarket", "Cash",
        "LineOfCredit", "Loan", "Mortgage", "AutoLoan", "StudentLoan", "PersonalLoan", "OtherLoan"
    };

    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IMediator _mediator;

    public GetReconciliationScheduleQueryHandler(
        IReconciliationRepository reconciliationRepository,
        IMediator mediator)
    {
        _reconciliationRepository = reconciliationRepository;
        _mediator = mediator;
    }

    public async Task<IReadOnlyList<ReconciliationScheduleDto>> Handle(
        GetReconciliationScheduleQuery request, CancellationToken cancellationToken)
    {
        var allAccounts = await _mediator.Send(
            new GetAllAccountsQuery(IncludeClosed: false, IncludeArchived: false), cancellationToken);

        // A zero balance drops the account even when it has a reconciliation history.
        var candidates = allAccounts
            .Where(a => ReconcilableTypes.Contains(a.AccountType))
            .Where(a => a.CurrentBalance != 0);

        var results = new List<ReconciliationScheduleDto>();
        var today = DateOnly.FromDateTime(DateTime.Today);

        foreach (var account in candidates)
        {
            var accountId = AccountId.From(account.Id);

            var completedRecons = (await _reconciliationRepository.GetByAccountAsync(accountId, cancellationToken))
                .Where(r => r.Status == ReconciliationStatus.Completed)
                .OrderBy(r => r.StatementDate)
                .ToList();

            // With no completed reconciliation there is nothing to predict from, so the account
            // gets no row at all.
            if (completedRecons.Count < 1)
                continue;

            var completions = completedRecons
                .Select(r => new CompletedReconciliation(r.StatementDate, r.CompletedAt))
                .ToList();

            var prediction = ReconciliationSchedulePredictor.Predict(completions);

            // The list is sorted ascending, so the last element holds the latest statement date.
            var lastReconDate = completedRecons[^1].StatementDate;
            // Example: a due date three days ago gives -3, so IsDue is true and IsOverdue is
            // false; IsOverdue needs ten or more days past due.
            var days = prediction.NextDueDate.DayNumber - today.DayNumber;

            results.Add(new ReconciliationScheduleDto
            {
                AccountId = account.Id,
                AccountName = account.Name,
                LastStatementDate = lastReconDate,
                NextDueDate = prediction.NextDueDate,
                DaysUntilDue = days,
                IsDue = days <= 0,
                IsOverdue = days <= -10,
                DetectedCycleDay = prediction.CycleDay,
                CompletedCount = completedRecons.Count
            });
        }

        return results;
    }
}
