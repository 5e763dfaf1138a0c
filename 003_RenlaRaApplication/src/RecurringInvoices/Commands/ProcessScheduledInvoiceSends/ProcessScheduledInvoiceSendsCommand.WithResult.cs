/*
 * A MediatR request with no parameters for processing due scheduled sends, and its result: a count
 * per outcome plus error messages, which default to an empty list.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.ProcessScheduledInvoiceSends;

public record ProcessScheduledInvoiceSendsCommand : IRequest<ProcessScheduledInvoiceSendsResult>;

public record ProcessScheduledInvoiceSendsResult
{
    public int Sent { get; init; }
    public int Suppressed { get; init; }
    public int AwaitingConfirmation { get; init; }
    public int Failed { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = [];
};
