/*
 * Request naming by id the recurring invoice passed to SkipNext.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.SkipRecurringInvoice;

public record SkipRecurringInvoiceCommand(Guid Id) : IRequest<Unit>;
