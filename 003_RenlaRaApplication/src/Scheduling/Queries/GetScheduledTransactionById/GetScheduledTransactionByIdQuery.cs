/*
 * Fetches one scheduled transaction by its raw Guid and returns it as a DTO with account and
 * category display text added, or null when no schedule has that id. The handler loads the
 * schedule first, then its account, then its category only when it has one. Each is a separate
 * repository call. The gathered strings then go to ToDto. If the account or category is missing,
 * the query still succeeds and the DTO keeps ToDto's defaults.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Scheduling.Mappings;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Queries.GetScheduledTransactionById;

public record GetScheduledTransactionByIdQuery(Guid Id) : IQuery<ScheduledTransactionDto?>;

public class GetScheduledTransactionByIdQueryHandler : IRequestHandler<GetScheduledTransactionByIdQuery, ScheduledTransactionDto?>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetScheduledTransactionByIdQueryHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<ScheduledTransactionDto?> Handle(
        GetScheduledTransactionByIdQuery query,
        CancellationToken cancellationToken)
    {
        var scheduleId = ScheduledTransactionId.From(query.Id);
        var schedule = await _scheduledTransactionRepository.GetByIdAsync(scheduleId, cancellationToken);

        if (schedule == null)
        {
            // A null result tells the caller the schedule was not found, and no account or
            // category lookups happen.
            return null;
        }

        // Get account info
        var accountName = "";
        string? accountLastFour = null;
        var account = await _accountRepository.GetByIdAsync(schedule.AccountId, cancellationToken);
        if (account != null)
        {
            accountName = account.Name;
            // The last four digits stay null when the account has no account number.
            accountLastFour = account.AccountNumber?.LastFourDigits;
        }

        // Get category info
        string? categoryName = null;
        string? categoryFullPath = null;
        // Uncategorized schedules skip the category lookup entirely, so the category fields stay
        // null.
        if (schedule.CategoryId != null)
        {
            var category = await _categoryRepository.GetByIdAsync(schedule.CategoryId, cancellationToken);
            if (category != null)
            {
                categoryName = category.Name;
                categoryFullPath = category.GetFullPath();
            }
        }

        return schedule.ToDto(accountName, accountLastFour, categoryName, categoryFullPath);
    }
}
