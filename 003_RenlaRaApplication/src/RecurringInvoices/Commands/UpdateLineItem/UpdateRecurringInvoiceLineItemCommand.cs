using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateLineItem;

using RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Command to update a line item in a recurring invoice template.
/// </summary>
public record UpdateRecurringInvoiceLineItemCommand(
    Guid RecurringInvoiceId,
    Guid LineItemId,
    UpdateRecurringInvoiceLineItemRequest LineItem) : IRequest;
