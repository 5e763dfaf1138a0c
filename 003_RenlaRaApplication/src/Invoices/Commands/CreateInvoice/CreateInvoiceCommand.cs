/*
 * Declares the command that carries an invoice creation request and yields the new invoice's Guid.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Commands.CreateInvoice;

public record CreateInvoiceCommand(
    CreateInvoiceRequest Request
) : ICommand<Guid>;
