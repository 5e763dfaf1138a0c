using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.ProcessScheduledInvoiceSends;

/// <summary>
/// Triggers one poll of the scheduled-invoice-send ledger.
/// </summary>
public record ProcessScheduledInvoiceSendsCommand : IRequest<ProcessScheduledInvoiceSendsResult>;
