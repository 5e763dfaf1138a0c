/*
 * Pairs a recurring invoice id with its update fields as a MediatR request that returns a
 * RecurringInvoiceDto.
 */
using RenlaRa.Application.RecurringInvoices.DTOs;
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateRecurringInvoice;

public record UpdateRecurringInvoiceCommand(
    Guid Id,
    UpdateRecurringInvoiceRequest Request
) : IRequest<RecurringInvoiceDto>;
