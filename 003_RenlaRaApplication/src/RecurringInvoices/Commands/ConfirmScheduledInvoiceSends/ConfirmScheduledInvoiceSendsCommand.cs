using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.ConfirmScheduledInvoiceSends;

/// <summary>
/// Command to confirm scheduled invoice sends.
/// </summary>
/// <param name="SendIds">The list of ScheduledInvoiceSend IDs to confirm.</param>
public record ConfirmScheduledInvoiceSendsCommand(
    IReadOnlyList<Guid> SendIds) : IRequest<ConfirmScheduledInvoiceSendsResult>;
