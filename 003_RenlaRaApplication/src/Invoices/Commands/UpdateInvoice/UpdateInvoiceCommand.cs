/*
 * Command pairing an invoice id with the partial update request to apply to it.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Commands.UpdateInvoice;

public record UpdateInvoiceCommand(Guid InvoiceId, UpdateInvoiceRequest Request) : ICommand;
