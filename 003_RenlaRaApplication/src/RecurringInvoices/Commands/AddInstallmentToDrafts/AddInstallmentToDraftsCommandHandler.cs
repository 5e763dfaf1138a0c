/*
 * Bills an installment from a recurring invoice's template line onto chosen existing invoices and
 * returns how many were billed. It loads the recurring invoice and its line, throwing
 * NotFoundException if either is missing. Then it collects the installment numbers already billed
 * for the plan's run and tries each eligible invoice in date order. Invoice updates and the reset
 * warning flag are committed together by one SaveChangesAsync at the end.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.AddInstallmentToDrafts;

public class AddInstallmentToDraftsCommandHandler : IRequestHandler<AddInstallmentToDraftsCommand, int>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddInstallmentToDraftsCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<int> Handle(AddInstallmentToDraftsCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository
            .GetByIdAsync(new RecurringInvoiceId(command.RecurringInvoiceId), cancellationToken)
            ?? throw new NotFoundException(nameof(RecurringInvoice), command.RecurringInvoiceId);

        var lineItemId = new RecurringInvoiceLineItemId(command.LineItemId);
        var templateLine = recurringInvoice.TemplateLineItems.FirstOrDefault(li => li.Id == lineItemId)
            ?? throw new NotFoundException(nameof(RecurringInvoiceLineItem), command.LineItemId);

        var plan = templateLine.Installment;
        // A line without an installment plan, or an empty invoice list, returns 0 before any
        // invoice is loaded.
        if (plan is null || command.InvoiceIds.Count == 0)
        {
            return 0;
        }

        var billedByRun = await _invoiceRepository.GetBilledInstallmentNumbersAsync(
            [plan.RunId], cancellationToken);
        // A run with no billed numbers yet gets an empty set, and that one set is handed to every
        // TryBill call in the loop.
        var billedNumbers = billedByRun.TryGetValue(plan.RunId, out var numbers)
            ? numbers.ToHashSet()
            : [];

        var invoices = await _invoiceRepository.GetByIdsAsync(
            command.InvoiceIds.Select(id => new InvoiceId(id)).ToList(), cancellationToken);

        var added = 0;
        // Invoices of other customers are skipped silently, and billing goes oldest issue date
        // first, with invoice number as the tiebreak.
        foreach (var invoice in invoices
            .Where(i => i.CustomerId == recurringInvoice.CustomerId)
            .OrderBy(i => i.IssueDate)
            .ThenBy(i => i.InvoiceNumber))
        {
            if (InstallmentBilling.TryBill(invoice, templateLine, billedNumbers) is null)
            {
                continue;
            }

            await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
            added++;
        }

        // When nothing was billed, nothing is saved and the warning flag stays unchanged.
        if (added == 0)
        {
            return 0;
        }

        // After at least one bill, the dismissed warning for this line is cleared so it can show
        // again.
        recurringInvoice.SetInstallmentWarningDismissed(lineItemId, false);
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return added;
    }
}
