/*
 * Applies an edit request to an existing scheduled transaction. The handler loads the schedule,
 * refuses a changed frequency and checks that any chosen category exists, all before touching the
 * schedule. It then writes each field through the domain's setters and finishes with one update
 * and one commit. Pattern fields are read in a fixed order of priority, and the end condition is
 * either a count or a date, so one request sets only one of each.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Scheduling.Commands.UpdateScheduledTransaction;

public class UpdateScheduledTransactionCommandHandler : IRequestHandler<UpdateScheduledTransactionCommand>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<UpdateScheduledTransactionCommandHandler> _logger;

    public UpdateScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<UpdateScheduledTransactionCommandHandler> logger)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(UpdateScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var schedule = await _scheduledTransactionRepository.GetByIdAsync(ScheduledTransactionId.From(request.Id), cancellationToken)
            ?? throw new NotFoundException("ScheduledTransaction", request.Id);

        // The schedule keeps the frequency it was created with; the domain offers no way to change it.
        if (schedule.Frequency != request.Frequency)
            throw new ValidationException(nameof(request.Frequency),
                "The frequency of an existing schedule cannot be changed. Create a new schedule instead.");

        // Stays null when the request names no category, and UpdateCategory then receives null.
        CategoryId? categoryId = null;
        if (request.CategoryId.HasValue)
        {
            categoryId = CategoryId.From(request.CategoryId.Value);
            // Checked before any setter runs, so an unknown category id throws while the loaded
            // schedule is still unchanged.
            if (!await _categoryRepository.ExistsAsync(categoryId, cancellationToken))
                throw new NotFoundException("Category", request.CategoryId.Value);
        }

        schedule.UpdatePayee(request.Payee);
        // The amount keeps the schedule's currency, which came from its account.
        schedule.UpdateAmount(new Money(request.Amount, schedule.Amount.Currency));
        schedule.UpdateCategory(categoryId);
        schedule.UpdateMemo(request.Memo);
        schedule.SetIsBusiness(request.IsBusiness);
        schedule.SetInterval(request.Interval);

        // A day of month wins over weekday fields. An ordinal together with a weekday (for example
        // 2 and Tuesday) comes next, and a lone weekday comes last. With none of these set, the
        // schedule's day fields are left as they were.
        if (request.DayOfMonth.HasValue)
            schedule.SetDayOfMonth(request.DayOfMonth.Value);
        else if (request.WeekOrdinal.HasValue && request.DayOfWeek.HasValue)
            schedule.SetWeekOrdinalAndDay(request.WeekOrdinal.Value, request.DayOfWeek.Value);
        else if (request.DayOfWeek.HasValue)
            schedule.SetDayOfWeek(request.DayOfWeek.Value);

        // A count of occurrences takes precedence; otherwise EndDate is passed as sent, null
        // included.
        if (request.EndAfterOccurrences.HasValue)
            schedule.SetEndAfterOccurrences(request.EndAfterOccurrences.Value);
        else
            schedule.SetEndDate(request.EndDate);

        schedule.SetAutoPost(request.AutoPost);
        schedule.SetDaysInAdvance(request.DaysInAdvance);

        await _scheduledTransactionRepository.UpdateAsync(schedule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Updated scheduled transaction {Id}", request.Id);
    }
}
