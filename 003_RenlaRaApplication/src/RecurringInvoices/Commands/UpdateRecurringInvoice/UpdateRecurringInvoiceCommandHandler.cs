/*
 * Applies a partial edit to a recurring invoice's header. Each schedule, delivery, notes, terms
 * and tax setting is changed only when the request supplies it, and absent fields keep their
 * stored values. The invoice must exist and report CanEdit before anything is touched. After
 * saving, the customer is loaded so the returned DTO shows the saved state together with customer
 * data.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateRecurringInvoice;

public class UpdateRecurringInvoiceCommandHandler
    : IRequestHandler<UpdateRecurringInvoiceCommand, RecurringInvoiceDto>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        ICustomerRepository customerRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _customerRepository = customerRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<RecurringInvoiceDto> Handle(
        UpdateRecurringInvoiceCommand command,
        CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(new RecurringInvoiceId(command.Id), cancellationToken);

        if (recurringInvoice == null)
        {
            throw new NotFoundException("RecurringInvoice", command.Id);
        }

        if (!recurringInvoice.CanEdit)
        {
            throw new InvalidOperationException("Cannot edit a recurring invoice that has ended or been cancelled.");
        }

        var request = command.Request;

        // A null, empty or whitespace-only name is treated as not supplied, so a name can't be
        // blanked this way.
        if (!string.IsNullOrWhiteSpace(request.Name))
        {
            recurringInvoice.UpdateName(request.Name);
        }

        if (request.Interval.HasValue)
        {
            recurringInvoice.SetInterval(request.Interval.Value);
        }

        if (request.DayOfMonth.HasValue)
        {
            recurringInvoice.SetDayOfMonth(request.DayOfMonth.Value);
        }

        // A week ordinal takes effect only together with a day of week and is ignored when sent
        // alone. A day of week sent alone goes through SetDayOfWeek.
        if (request.DayOfWeek.HasValue && request.WeekOrdinal.HasValue)
        {
            recurringInvoice.SetWeekOrdinalAndDay(request.WeekOrdinal.Value, request.DayOfWeek.Value);
        }
        else if (request.DayOfWeek.HasValue)
        {
            recurringInvoice.SetDayOfWeek(request.DayOfWeek.Value);
        }

        // The clear flags win over a supplied value, so ClearEndDate true with an EndDate still
        // clears it. The same holds for the occurrence limit below.
        if (request.ClearEndDate)
        {
            recurringInvoice.SetEndDate(null);
        }
        else if (request.EndDate.HasValue)
        {
            recurringInvoice.SetEndDate(request.EndDate);
        }

        if (request.ClearEndAfterOccurrences)
        {
            recurringInvoice.SetEndAfterOccurrences(null);
        }
        else if (request.EndAfterOccurrences.HasValue)
        {
            recurringInvoice.SetEndAfterOccurrences(request.EndAfterOccurrences);
        }

        // A send mode reconfigures delivery as a whole, with the offset defaulting to 0 days.
        // AutoSend is ignored in that case and is used only when no send mode is sent.
        if (request.SendMode.HasValue)
        {
            recurringInvoice.ConfigureDelivery(
                request.SendMode.Value,
                request.SendOffsetDays ?? 0,
                request.CcEmail,
                request.BccEmail);
        }
        else if (request.AutoSend.HasValue)
        {
            recurringInvoice.SetAutoSend(request.AutoSend.Value);
        }
        if (request.DaysBeforeDue.HasValue)
        {
            recurringInvoice.SetDaysBeforeDue(request.DaysBeforeDue.Value);
        }

        if (request.PaymentTermsDays.HasValue)
        {
            recurringInvoice.SetPaymentTermsDays(request.PaymentTermsDays.Value);
        }

        // Notes and terms are checked for null, not for blank, so an empty string is applied and
        // replaces the stored text.
        if (request.Notes != null)
        {
            recurringInvoice.UpdateNotes(request.Notes);
        }

        if (request.Terms != null)
        {
            recurringInvoice.UpdateTerms(request.Terms);
        }

        // With ApplyTax true and a rate, both are set together. ApplyTax false, or true without a
        // rate, sets only the flag and drops any supplied rate. A rate with no ApplyTax updates
        // the rate alone.
        if (request.ApplyTax.HasValue)
        {
            if (request.ApplyTax.Value && request.TaxRate.HasValue)
            {
                recurringInvoice.ConfigureTax(true, request.TaxRate);
            }
            else
            {
                recurringInvoice.SetApplyTax(request.ApplyTax.Value);
            }
        }
        else if (request.TaxRate.HasValue)
        {
            recurringInvoice.SetTaxRate(request.TaxRate);
        }

        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The customer is read after saving and used only to build the DTO.
        var customer = await _customerRepository.GetByIdAsync(recurringInvoice.CustomerId, cancellationToken);

        return recurringInvoice.ToDto(customer);
    }
}
