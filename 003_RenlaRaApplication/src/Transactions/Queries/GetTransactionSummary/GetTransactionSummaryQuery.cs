/*
 * Summarizes one account's transactions as income, expense, net and categorization totals,
 * optionally narrowed to a date range. The handler picks a repository call based on which query
 * fields are set, loads the matching transactions, and aggregates them in memory with LINQ. When
 * no account is given it returns all-zero totals without touching the repository, even if a date
 * range is supplied.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionSummary;

/// <summary>
/// Query to get transaction summary statistics.
/// </summary>
public record GetTransactionSummaryQuery(
    Guid? AccountId = null,
    DateRange? DateRange = null) : IQuery<TransactionSummaryDto>;

/// <summary>
/// Handler for GetTransactionSummaryQuery.
/// </summary>
public class GetTransactionSummaryQueryHandler : IRequestHandler<GetTransactionSummaryQuery, TransactionSummaryDto>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetTransactionSummaryQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    public async Task<TransactionSummaryDto> Handle(GetTransactionSummaryQuery query, CancellationToken cancellationToken)
    {
        IReadOnlyList<Transaction> transactions;

        // With both an account and a range, the repository receives the range bounds, so the
        // loaded list is already limited to those dates.
        if (query.AccountId.HasValue && query.DateRange is not null)
        {
            var accountId = AccountId.From(query.AccountId.Value);
            transactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
                accountId,
                query.DateRange.Start,
                query.DateRange.End,
                true,
                cancellationToken);
        }
        else if (query.AccountId.HasValue)
        {
            // With an account but no range, every transaction of the account goes into the totals,
            // with no date bound.
            var accountId = AccountId.From(query.AccountId.Value);
            transactions = await _transactionRepository.GetByAccountAsync(accountId, true, cancellationToken);
        }
        else
        {
            // No account specified: return an empty summary
            return new TransactionSummaryDto
            {
                TotalCount = 0,
                TotalIncome = 0,
                TotalExpenses = 0,
                NetAmount = 0,
                UncategorizedCount = 0,
                CategorizedCount = 0
            };
        }

        var transactionsQuery = transactions.AsEnumerable();

        // Apply date filter if specified
        if (query.DateRange is not null)
        {
            // Filter if no account specified (all accounts summary)
            if (!query.AccountId.HasValue)
            {
                transactionsQuery = transactionsQuery.Where(t => t.Date >= query.DateRange.Start && t.Date <= query.DateRange.End);
            }
        }

        // Materialized once so the aggregates below walk a list instead of re-running the query
        // chain for each one.
        var transactionsList = transactionsQuery.ToList();

        var totalIncome = transactionsList.Where(t => t.Amount.IsPositive).Sum(t => t.Amount.Amount);
        // Expenses are summed as absolute values, so amounts of +100, -30 and -20 give income 100,
        // expenses 50 and a NetAmount of 50.
        var totalExpenses = transactionsList.Where(t => t.Amount.IsNegative).Sum(t => Math.Abs(t.Amount.Amount));
        var netAmount = totalIncome - totalExpenses;
        // The two counts split the list on one boolean, so they always add up to TotalCount.
        var uncategorizedCount = transactionsList.Count(t => !t.IsCategorized);
        var categorizedCount = transactionsList.Count(t => t.IsCategorized);

        return new TransactionSummaryDto
        {
            TotalCount = transactionsList.Count,
            TotalIncome = totalIncome,
            TotalExpenses = totalExpenses,
            NetAmount = netAmount,
            UncategorizedCount = uncategorizedCount,
            CategorizedCount = categorizedCount
        };
    }
}
