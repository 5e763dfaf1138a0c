/*
 * Removes one line item from a stored recurring invoice. The handler loads the invoice by id and
 * lets the domain object drop the item. It then passes the changed invoice to the repository and
 * saves through the unit of work, returning Unit because the caller gets no data back.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.RemoveLineItem;

public class RemoveRecurringInvoiceLineItemCommandHandler : IRequestHandler<RemoveRecurringInvoiceLineItemCommand, Unit>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RemoveRecurringInvoiceLineItemCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(RemoveRecurringInvoiceLineItemCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.RecurringInvoiceId),
            cancellationToken);

        // An unknown invoice id ends the request here, before anything is changed or saved.
        if (recurringInvoice == null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.RecurringInvoiceId);
        }

        // Any rule about which items may be removed sits in the domain method. If it throws, the
        // update and save below never run.
        recurringInvoice.RemoveLineItem(new RecurringInvoiceLineItemId(command.LineItemId));
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Unit.Value;
    }
}
