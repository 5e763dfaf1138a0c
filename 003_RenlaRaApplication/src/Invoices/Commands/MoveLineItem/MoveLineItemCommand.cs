/*
 * Reorders one line item within an invoice: load the invoice with its items, stop if it cannot be
 * edited, ask the invoice to move the item to a new position, then update and save. No activity
 * entry is recorded here, unlike in the finalize and mark-sent handlers.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.MoveLineItem;

public record MoveLineItemCommand : ICommand<bool>
{
    public MoveLineItemCommand(Guid InvoiceId, Guid LineItemId, int NewPosition)
    {
        this.InvoiceId = InvoiceId;
        this.LineItemId = LineItemId;
        this.NewPosition = NewPosition;
    }

    public Guid InvoiceId { get; init; }
    public Guid LineItemId { get; init; }
    /// <summary>
    /// The handler passes this on without a range check, so how out-of-range or negative positions
    /// are treated depends on MoveLineItem.
    /// </summary>
    public int NewPosition { get; init; }

    public void Deconstruct(out Guid InvoiceId, out Guid LineItemId, out int NewPosition)
    {
        InvoiceId = this.InvoiceId;
        LineItemId = this.LineItemId;
        NewPosition = this.NewPosition;
    }
}

public class MoveLineItemCommandHandler : IRequestHandler<MoveLineItemCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public MoveLineItemCommandHandler(IInvoiceRepository invoiceRepository, IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(MoveLineItemCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(new InvoiceId(command.InvoiceId), cancellationToken);
        if (invoice == null) throw new NotFoundException(nameof(Invoice), command.InvoiceId);

        // A non-editable invoice raises ForbiddenAccessException, not the ValidationException used
        // by the other handlers' state checks.
        if (!invoice.CanEdit) throw new ForbiddenAccessException("Cannot reorder line items on a finalized invoice.");

        // The raw Guid is wrapped in InvoiceLineItemId; whether it matches any item is not checked
        // in this handler.
        invoice.MoveLineItem(new InvoiceLineItemId(command.LineItemId), command.NewPosition);

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        // Nothing is saved if MoveLineItem throws, because the update and save come after it.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
