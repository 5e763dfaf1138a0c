/*
 * Turns a create request into a persisted scheduled transaction. It checks that the account
 * exists, and the category too when one is given, and builds the amount in the account's currency.
 * It then applies the optional recurrence and end settings in a fixed order of precedence, adds
 * the schedule and saves it through the unit of work. Finally it returns the new schedule's Guid.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;

/// <summary>
/// Handles creating new scheduled transactions.
/// </summary>
public class CreateScheduledTransactionCommandHandler : IRequestHandler<CreateScheduledTransactionCommand, Guid>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CreateScheduledTransactionCommandHandler> _logger;

    public CreateScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<CreateScheduledTransactionCommandHandler> logger)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(CreateScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var accountId = AccountId.From(request.AccountId);

        // Verify account exists
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        // The missing-account check runs before anything is added, so a bad account id throws
        // NotFoundException and leaves nothing pending in the unit of work.
        if (account is null)
            throw new NotFoundException("Account", request.AccountId);

        // Verify category exists if specified
        CategoryId? categoryId = null;
        if (request.CategoryId.HasValue)
        {
            // The category stays null when the request has none; when one is given, ExistsAsync
            // only reports whether it exists, and a false result throws NotFoundException with the
            // raw Guid.
            categoryId = CategoryId.From(request.CategoryId.Value);
            var category = await _categoryRepository.ExistsAsync(categoryId, cancellationToken);
            if (!category)
                throw new NotFoundException("Category", request.CategoryId.Value);
        }

        // Create money using account's currency
        var amount = new Money(request.Amount, account.Currency);

        // Create the scheduled transaction
        var scheduledTransaction = ScheduledTransaction.Create(
            accountId,
            request.Payee,
            amount,
            request.Frequency,
            request.StartDate,
            categoryId,
            request.Memo,
            request.IsBusiness);

        // Set interval
        if (request.Interval > 1)
        {
            // An interval of 1 or less is never passed on, so whatever interval Create sets stays
            // in place.
            scheduledTransaction.SetInterval(request.Interval);
        }

        // Set day of month (for monthly frequencies)
        if (request.DayOfMonth.HasValue)
        {
            // Only one day rule is applied, in order of precedence: DayOfMonth first, then
            // WeekOrdinal with DayOfWeek, then DayOfWeek alone. For example, a request with
            // DayOfMonth 15 and DayOfWeek Monday only calls SetDayOfMonth(15), and Monday is
            // ignored.
            scheduledTransaction.SetDayOfMonth(request.DayOfMonth.Value);
        }
        // Or set week ordinal + day of week (for "first Monday", "last Friday" patterns)
        else if (request.WeekOrdinal.HasValue && request.DayOfWeek.HasValue)
        {
            // Both values must be present; a WeekOrdinal without a DayOfWeek is dropped without
            // any error.
            scheduledTransaction.SetWeekOrdinalAndDay(request.WeekOrdinal.Value, request.DayOfWeek.Value);
        }
        // Or set day of week only (for weekly frequencies)
        else if (request.DayOfWeek.HasValue)
        {
            scheduledTransaction.SetDayOfWeek(request.DayOfWeek.Value);
        }

        // Set end condition
        if (request.EndDate.HasValue)
        {
            // EndDate wins over EndAfterOccurrences, so if both are supplied only the end date is
            // applied.
            scheduledTransaction.SetEndDate(request.EndDate.Value);
        }
        else if (request.EndAfterOccurrences.HasValue)
        {
            scheduledTransaction.SetEndAfterOccurrences(request.EndAfterOccurrences.Value);
        }

        // Set auto-post and display settings
        scheduledTransaction.SetAutoPost(request.AutoPost);
        // Unlike the optional settings above, AutoPost and DaysInAdvance are always set from the
        // request, even when they hold default values.
        scheduledTransaction.SetDaysInAdvance(request.DaysInAdvance);

        await _scheduledTransactionRepository.AddAsync(scheduledTransaction, cancellationToken);
        // The schedule is written only here; the log entry and the returned id come after a
        // successful save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Created scheduled transaction '{Payee}' with frequency {Frequency} starting {StartDate}",
            request.Payee,
            request.Frequency,
            request.StartDate);

        // The id is unwrapped to a plain Guid for the caller.
        return scheduledTransaction.Id.Value;
    }
}
