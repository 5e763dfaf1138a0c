/*
 * Request naming one line item by its recurring invoice id and its own id.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.RemoveLineItem;

public record RemoveRecurringInvoiceLineItemCommand(
    Guid RecurringInvoiceId,
    Guid LineItemId
) : IRequest<Unit>;
