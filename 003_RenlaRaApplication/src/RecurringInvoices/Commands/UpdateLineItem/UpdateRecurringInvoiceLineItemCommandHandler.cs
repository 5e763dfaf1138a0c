/*
 * Applies an edit to one template line of a recurring invoice. It loads the invoice, finds the
 * line by ID, refuses to turn an installment line back into a regular one, and writes the shared
 * fields through the invoice's UpdateLineItem. For installment lines it then re-applies the plan,
 * passing the count of installments already billed. Nothing is persisted until the final
 * UpdateAsync and SaveChangesAsync, so any exception thrown earlier comes before those saving
 * calls.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateLineItem;

public class UpdateRecurringInvoiceLineItemCommandHandler
    : IRequestHandler<UpdateRecurringInvoiceLineItemCommand>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateRecurringInvoiceLineItemCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(
        UpdateRecurringInvoiceLineItemCommand command,
        CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.RecurringInvoiceId), cancellationToken)
            ?? throw new NotFoundException("RecurringInvoice", command.RecurringInvoiceId);

        var lineItemId = new RecurringInvoiceLineItemId(command.LineItemId);
        var lineItem = recurringInvoice.TemplateLineItems.FirstOrDefault(li => li.Id == lineItemId)
            ?? throw new NotFoundException("RecurringInvoiceLineItem", command.LineItemId);

        var request = command.LineItem;

        // The reverse change, from regular to installment, is allowed and is handled by
        // ConfigureInstallment below.
        if (lineItem.IsInstallment && !request.IsInstallment)
        {
            throw new ValidationException("InstallmentCount", "An installment line can't be turned back into a regular line. Remove it to end the run.");
        }

        // Installment lines carry no quantity or rate of their own, so both are passed as null. A
        // missing category in the request clears the line's category rather than keeping the old
        // one.
        recurringInvoice.UpdateLineItem(
            lineItemId,
            request.Description,
            request.IsInstallment ? null : request.Quantity,
            request.IsInstallment ? null : Money.USD(request.Rate),
            request.UnitLabel ?? string.Empty,
            request.Details ?? string.Empty,
            request.CategoryId.HasValue ? new CategoryId(request.CategoryId.Value) : null,
            clearCategory: !request.CategoryId.HasValue,
            isTaxable: request.IsTaxable);

        if (request.IsInstallment)
        {
            // The billed count comes from the plan already on the line, so a line with no plan yet
            // counts 0 billed.
            var billedCount = await GetBilledCountAsync(lineItem, cancellationToken);
            recurringInvoice.ConfigureInstallment(
                lineItemId,
                Money.USD(request.InstallmentTotal!.Value),
                request.InstallmentCount!.Value,
                request.InstallmentAppendCounter,
                billedCount);
        }

        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }

    private async Task<int> GetBilledCountAsync(RecurringInvoiceLineItem lineItem, CancellationToken cancellationToken)
    {
        var plan = lineItem.Installment;
        if (plan == null)
        {
            return 0;
        }

        // The repository takes a list of run IDs and returns their billed installment numbers
        // keyed by run. A run with no entry has billed nothing; billed numbers {1, 2} give a count
        // of 2.
        var billed = await _invoiceRepository.GetBilledInstallmentNumbersAsync([plan.RunId], cancellationToken);
        return billed.TryGetValue(plan.RunId, out var numbers) ? numbers.Count : 0;
    }
}
