/*
 * Overwrites a bill reminder's editable fields from an update request. It loads the reminder by id
 * or throws NotFoundException, then applies each field through the reminder's own setters. Finally
 * it updates through the repository and saves. Interval and day settings are applied only for
 * recurring frequencies, and only after the new frequency is set.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Billing.Commands.UpdateBillReminder;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Billing.Commands.UpdateBillReminder;

public class UpdateBillReminderCommandHandler : IRequestHandler<UpdateBillReminderCommand>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateBillReminderCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateBillReminderCommand command, CancellationToken cancellationToken)
    {
        var bill = await _repository.GetByIdAsync(new BillReminderId(command.Id), cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.Id);
        var r = command.Request;
        bill.UpdatePayee(r.Payee);
        // Estimated amounts are stored unsigned, so -80 and 80 both become 80 in the request's
        // currency.
        var estimatedAmount = Money.FromCode(Math.Abs(r.EstimatedAmount), r.CurrencyCode);
        bill.UpdateEstimatedAmount(estimatedAmount);
        bill.SetAmountVaries(r.AmountVaries);
        bill.ChangeFrequency(r.Frequency);
        bill.SetNextDueDate(r.NextDueDate);
        // Tests the frequency just set by ChangeFrequency, so switching to OneTime skips the
        // interval and day setters entirely.
        if (bill.Frequency != Domain.Scheduling.ScheduleFrequency.OneTime)
        {
            bill.SetInterval(r.Interval);
            // DayOfMonth takes precedence when both are given. With neither given, no day setter
            // is called.
            if (r.DayOfMonth.HasValue)
                bill.SetDayOfMonth(r.DayOfMonth.Value);
            else if (r.DayOfWeek.HasValue)
                bill.SetDayOfWeek(r.DayOfWeek.Value);
        }
        bill.SetReminderDaysBefore(r.ReminderDaysBefore);
        // A missing id passes null to the setter, so these suggestions are always sent, never
        // skipped.
        bill.SetSuggestedAccount(r.SuggestedAccountId.HasValue ? new AccountId(r.SuggestedAccountId.Value) : null);
        bill.SetSuggestedCategory(r.SuggestedCategoryId.HasValue ? new CategoryId(r.SuggestedCategoryId.Value) : null);
        bill.SetAutoPay(r.IsAutoPay);
        bill.SetPaymentUrl(r.PaymentUrl);
        bill.SetNotes(r.Notes);
        bill.SetIsBusiness(r.IsBusiness);
        await _repository.UpdateAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
