/*
 * Command naming an invoice and one of its line items to remove.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Commands.RemoveLineItem;

public record RemoveLineItemCommand(Guid InvoiceId, Guid LineItemId) : ICommand;
