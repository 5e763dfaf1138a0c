/*
 * Turns a create request into a new bill reminder, stores it and returns the bill's id value. The
 * required fields go to BillReminder.Create, and the optional settings are applied to the new bill
 * afterwards. The repository add and the unit-of-work save then run in that order.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Billing.Commands.CreateBillReminder;

/// <summary>
/// Command to create a new bill reminder.
/// </summary>
public record CreateBillReminderCommand(CreateBillReminderRequest Request) : ICommand<Guid>;

/// <summary>
/// Handler for CreateBillReminderCommand.
/// </summary>
public class CreateBillReminderCommandHandler : IRequestHandler<CreateBillReminderCommand, Guid>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateBillReminderCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateBillReminderCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        // Math.Abs stores the estimate as a positive magnitude, so an estimate of -120 becomes 120
        // in the request's currency code.
        var amount = Money.FromCode(Math.Abs(request.EstimatedAmount), request.CurrencyCode);

        var bill = BillReminder.Create(
            request.Payee,
            amount,
            request.Frequency,
            request.NextDueDate,
            request.AmountVaries,
            request.ReminderDaysBefore,
            request.IsBusiness);

        // Set optional properties
        if (request.Interval > 1)
        {
            // SetInterval is only called when the interval is above 1, so a value of 1, 0 or below
            // leaves whatever Create set.
            bill.SetInterval(request.Interval);
        }

        // Day of month takes precedence: when both days are given, DayOfWeek is not applied.
        if (request.DayOfMonth.HasValue)
        {
            bill.SetDayOfMonth(request.DayOfMonth.Value);
        }
        else if (request.DayOfWeek.HasValue)
        {
            bill.SetDayOfWeek(request.DayOfWeek.Value);
        }

        if (request.SuggestedAccountId.HasValue)
        {
            bill.SetSuggestedAccount(new AccountId(request.SuggestedAccountId.Value));
        }

        if (request.SuggestedCategoryId.HasValue)
        {
            bill.SetSuggestedCategory(new CategoryId(request.SuggestedCategoryId.Value));
        }

        // These three setters are called on every request, so null or empty values from the
        // request are passed straight to the bill.
        bill.SetAutoPay(request.IsAutoPay);
        bill.SetPaymentUrl(request.PaymentUrl);
        bill.SetNotes(request.Notes);

        // AddAsync only stages the new bill. SaveChangesAsync commits it before the id is returned
        // to the caller.
        await _repository.AddAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return bill.Id.Value;
    }
}
