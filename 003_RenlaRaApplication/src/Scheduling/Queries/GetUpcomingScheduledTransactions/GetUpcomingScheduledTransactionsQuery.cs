/*
 * Builds a summary of scheduled transactions coming due. The handler fetches upcoming schedules
 * from the repository and loads each distinct referenced account and category once into Guid-keyed
 * dictionaries. It maps every schedule to a DTO using names looked up from those dictionaries,
 * then sorts the list by due date and then payee. Counts and totals for today, overdue items and
 * the next seven days are all derived from that sorted list.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Scheduling.Queries.GetUpcomingScheduledTransactions;

public record GetUpcomingScheduledTransactionsQuery(int Days = 14) : IQuery<UpcomingScheduledSummaryDto>;

public class GetUpcomingScheduledTransactionsQueryHandler : IRequestHandler<GetUpcomingScheduledTransactionsQuery, UpcomingScheduledSummaryDto>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetUpcomingScheduledTransactionsQueryHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<UpcomingScheduledSummaryDto> Handle(GetUpcomingScheduledTransactionsQuery query, CancellationToken cancellationToken)
    {
        // Today comes from the local clock, and the week window runs from today through today+7
        // inclusive. The window is fixed and does not depend on query.Days, which only affects
        // which schedules the repository returns. Example: if today is the 10th, the window is the
        // 10th to the 17th.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var endOfWeek = today.AddDays(7);

        // Get upcoming scheduled transactions
        var schedules = await _scheduledTransactionRepository.GetUpcomingAsync(query.Days, cancellationToken);

        // Get related data
        var accountIds = schedules.Select(s => s.AccountId).Distinct().ToList();
        // Ids are de-duplicated so each account or category is fetched once, even when many
        // schedules share it; schedules without a category add nothing here.
        var categoryIds = schedules.Where(s => s.CategoryId != null).Select(s => s.CategoryId!).Distinct().ToList();

        var accounts = new Dictionary<Guid, Account>();
        var categories = new Dictionary<Guid, Category>();

        // Lookups run one at a time per id. An id whose record is not found is left out of the
        // dictionary, and MapToDto then falls back to empty or null names.
        foreach (var accountId in accountIds)
        {
            var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
            if (account != null)
                accounts[accountId.Value] = account;
        }

        foreach (var categoryId in categoryIds)
        {
            var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
            if (category != null)
                categories[categoryId.Value] = category;
        }

        // Map to DTOs
        var dtos = schedules
            .Select(s => MapToDto(s, accounts, categories))
            .OrderBy(s => s.NextDueDate)
            .ThenBy(s => s.Payee)
            .ToList();

        // Calculate summary statistics
        var dueToday = dtos.Count(d => d.NextDueDate == today);
        // Overdue items are those dated before today; they count toward neither due-this-week nor
        // the weekly totals, which start at today.
        var overdue = dtos.Count(d => d.NextDueDate < today);
        var dueThisWeek = dtos.Count(d => d.NextDueDate >= today && d.NextDueDate <= endOfWeek);
        // Expense amounts are summed as absolute values, so the total is positive whatever sign
        // the DTO carries, while income amounts are summed as they are. Example: expenses of -50
        // and -20 due within the week give 70.
        var amountDueThisWeek = dtos
            .Where(d => d.NextDueDate >= today && d.NextDueDate <= endOfWeek && d.IsExpense)
            .Sum(d => Math.Abs(d.Amount));
        var incomeExpectedThisWeek = dtos
            .Where(d => d.NextDueDate >= today && d.NextDueDate <= endOfWeek && !d.IsExpense)
            .Sum(d => d.Amount);

        return new UpcomingScheduledSummaryDto
        {
            DueToday = dueToday,
            Overdue = overdue,
            DueThisWeek = dueThisWeek,
            AmountDueThisWeek = amountDueThisWeek,
            IncomeExpectedThisWeek = incomeExpectedThisWeek,
            UpcomingTransactions = dtos
        };
    }

    /// <summary>
    /// Resolves display names for one schedule from the preloaded dictionaries without calling any
    /// repository. A missing account gives an empty name and a null number; a missing or absent
    /// category gives a null name and path.
    /// </summary>
    private static ScheduledTransactionDto MapToDto(
        ScheduledTransaction schedule,
        Dictionary<Guid, Account> accounts,
        Dictionary<Guid, Category> categories)
    {
        var accountName = "";
        string? accountNumber = null;
        if (accounts.TryGetValue(schedule.AccountId.Value, out var account))
        {
            accountName = account.Name;
            // Only the last four digits of the account number are passed on, and the value is null
            // when the account has no number.
            accountNumber = account.AccountNumber?.LastFourDigits;
        }

        string? categoryName = null;
        string? categoryPath = null;
        if (schedule.CategoryId != null && categories.TryGetValue(schedule.CategoryId.Value, out var category))
        {
            categoryName = category.Name;
            categoryPath = category.GetFullPath();
        }

        return Mappings.ScheduledTransactionMappings.ToDto(schedule, accountName, accountNumber, categoryName, categoryPath);
    }
}
