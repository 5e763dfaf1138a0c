/*
 * Lists scheduled transactions as DTOs, picking one repository query based on the filter and then
 * enriching all results with batched lookups. Schedules load first. Their distinct account and
 * category ids are then each fetched once into dictionaries keyed by Guid, which MapToDto reads
 * for every schedule. The result is ordered by next due date, with payee breaking ties, so
 * schedules due on the same day come out alphabetically.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Scheduling.Mappings;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Queries.GetScheduledTransactions;

public class GetScheduledTransactionsQueryHandler : IRequestHandler<GetScheduledTransactionsQuery, IReadOnlyList<ScheduledTransactionDto>>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetScheduledTransactionsQueryHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<ScheduledTransactionDto>> Handle(
        GetScheduledTransactionsQuery query,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<ScheduledTransaction> schedules;

        // When an account id is given, IncludeInactive is not checked, and the result is whatever
        // GetByAccountAsync returns for that account.
        if (query.AccountId.HasValue)
        {
            var accountId = AccountId.From(query.AccountId.Value);
            schedules = await _scheduledTransactionRepository.GetByAccountAsync(accountId, cancellationToken);
        }
        else if (query.IncludeInactive)
        {
            schedules = await _scheduledTransactionRepository.GetAllAsync(cancellationToken);
        }
        else
        {
            schedules = await _scheduledTransactionRepository.GetActiveAsync(cancellationToken);
        }

        // Get unique account IDs and category IDs
        var accountIds = schedules.Select(s => s.AccountId).Distinct().ToList();
        // Schedules without a category are filtered out first, so the null-forgiving operator only
        // sees real ids. Distinct means ten schedules sharing one category cause a single lookup
        // below.
        var categoryIds = schedules
            .Where(s => s.CategoryId != null)
            .Select(s => s.CategoryId!)
            .Distinct()
            .ToList();

        // Fetch accounts and categories for display names
        var accounts = new Dictionary<Guid, Account>();
        var categories = new Dictionary<Guid, Category>();

        // Lookups run one at a time, one awaited call per distinct id. Ids whose account is not
        // found are simply left out, so their schedules map with an empty account name.
        foreach (var accountId in accountIds)
        {
            var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
            if (account != null)
            {
                // The key is the raw Guid, because MapToDto searches with
                // schedule.AccountId.Value.
                accounts[accountId.Value] = account;
            }
        }

        foreach (var categoryId in categoryIds)
        {
            var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
            if (category != null)
            {
                // Categories that are not found are left out, so those schedules map with null
                // category fields.
                categories[categoryId.Value] = category;
            }
        }

        // Map to DTOs with display names
        return schedules
            .Select(s => MapToDto(s, accounts, categories))
            .OrderBy(s => s.NextDueDate)
            .ThenBy(s => s.Payee)
            .ToList();
    }

    /// <summary>
    /// Does the same enrichment as the single-item query, but reads from the prefetched
    /// dictionaries instead of calling the repositories for each schedule.
    /// </summary>
    private static ScheduledTransactionDto MapToDto(
        ScheduledTransaction schedule,
        Dictionary<Guid, Account> accounts,
        Dictionary<Guid, Category> categories)
    {
        var accountName = "";
        string? accountLastFour = null;

        if (accounts.TryGetValue(schedule.AccountId.Value, out var account))
        {
            accountName = account.Name;
            accountLastFour = account.AccountNumber?.LastFourDigits;
        }

        string? categoryName = null;
        string? categoryFullPath = null;

        // The null check comes first because the schedule's CategoryId must be non-null before its
        // Value can serve as the dictionary key.
        if (schedule.CategoryId != null && categories.TryGetValue(schedule.CategoryId.Value, out var category))
        {
            categoryName = category.Name;
            categoryFullPath = category.GetFullPath();
        }

        return schedule.ToDto(accountName, accountLastFour, categoryName, categoryFullPath);
    }
}
