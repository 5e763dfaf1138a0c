/*
 * Request naming by id the recurring invoice to resume.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.ResumeRecurringInvoice;

public record ResumeRecurringInvoiceCommand(Guid Id) : IRequest<Unit>;
