/*
 * Renews an installment line item on a recurring invoice in one request. The handler loads the
 * invoice or throws NotFoundException. It rewrites the item's metadata, then applies the renewal
 * with the new description, total, count and counter flag. Both edits reach storage through one
 * update and one save.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.RecurringInvoices.Commands.RenewInstallment;

public class RenewInstallmentCommandHandler : IRequestHandler<RenewInstallmentCommand>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RenewInstallmentCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RenewInstallmentCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.RecurringInvoiceId),
            cancellationToken)
            ?? throw new NotFoundException(nameof(RecurringInvoice), command.RecurringInvoiceId);

        // Both domain calls use the same id, so they target one item. A null Details becomes an
        // empty string. A null CategoryId clears the category instead of keeping the old one: null
        // gives categoryId null and clearCategory true.
        var lineItemId = new RecurringInvoiceLineItemId(command.LineItemId);

        // Update line item metadata (details, categorization, tax behavior) before the renewal
        // replaces its description and total.
        recurringInvoice.UpdateLineItem(
            lineItemId,
            details: command.Details ?? string.Empty,
            categoryId: command.CategoryId.HasValue ? new CategoryId(command.CategoryId.Value) : null,
            clearCategory: !command.CategoryId.HasValue,
            isTaxable: command.IsTaxable);

        // The total is always built as US dollars through Money.USD.
        recurringInvoice.RenewInstallment(
            lineItemId,
            command.Description,
            Money.USD(command.Total),
            command.Count,
            command.AppendCounter);

        // Update and save come only after both domain calls succeed. An exception in either call
        // leaves nothing saved.
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
