using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateRecurringInvoice;

using RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Command to update a recurring invoice header. Only provided fields are updated (partial update).
/// </summary>
public record UpdateRecurringInvoiceCommand(Guid Id, UpdateRecurringInvoiceRequest Request) : IRequest<RecurringInvoiceDto>;
