/*
 * Carries an invoice id and a line-item request; the command is answered with a Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Commands.AddLineItem;

public record AddLineItemCommand(
    Guid InvoiceId,
    CreateInvoiceLineItemRequest Request) : ICommand<Guid>;
