/*
 * A MediatR request naming the recurring invoice to pause; it returns nothing.
 */
using System;
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.PauseRecurringInvoice;

public record PauseRecurringInvoiceCommand(Guid Id) : IRequest<Unit>;
