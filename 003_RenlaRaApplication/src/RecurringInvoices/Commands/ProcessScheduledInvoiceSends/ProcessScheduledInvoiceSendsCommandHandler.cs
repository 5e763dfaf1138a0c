/*
 * Processes the scheduled invoice sends due today. It fetches them from the repository, holds back
 * overdue ones, passes the rest to the dispatcher and tallies each outcome. The unit of work saves
 * at most once, after the loop, and the counts and collected messages come back in the result.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.Services;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.ProcessScheduledInvoiceSends;

public class ProcessScheduledInvoiceSendsCommandHandler
    : IRequestHandler<ProcessScheduledInvoiceSendsCommand, ProcessScheduledInvoiceSendsResult>
{
    private readonly IScheduledInvoiceSendRepository _repository;
    private readonly IScheduledInvoiceSendDispatcher _dispatcher;
    private readonly IUnitOfWork _unitOfWork;

    public ProcessScheduledInvoiceSendsCommandHandler(
        IScheduledInvoiceSendRepository repository,
        IScheduledInvoiceSendDispatcher dispatcher,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _dispatcher = dispatcher;
        _unitOfWork = unitOfWork;
    }

    public async Task<ProcessScheduledInvoiceSendsResult> Handle(
        ProcessScheduledInvoiceSendsCommand command, CancellationToken cancellationToken)
    {
        // DateTime.Today is the host's local date, so which sends count as due follows the
        // server's time zone.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var dueSends = await _repository.GetDueAsync(today, cancellationToken);

        var sent = 0;
        var failed = 0;
        var suppressed = 0;
        var awaitingConfirmation = 0;
        var errors = new List<string>();

        foreach (var send in dueSends)
        {
            // Overdue sends are not dispatched; they wait for manual confirmation.
            if (send.IsOverdueOn(today))
            {
                awaitingConfirmation++;
                continue;
            }

            var outcome = await _dispatcher.DispatchAsync(send, cancellationToken);

            switch (outcome.Result)
            {
                case ScheduledSendResult.Sent:
                    sent++;
                    break;

                case ScheduledSendResult.Suppressed:
                    suppressed++;
                    break;

                // Any result other than Sent or Suppressed counts as a failure. A failure without
                // a message still raises Failed, so Errors can be shorter than Failed.
                default:
                    failed++;
                    if (outcome.Error is not null)
                    {
                        errors.Add(outcome.Error);
                    }
                    break;
            }
        }

        // The save runs only if something was sent or failed. For example, two suppressed sends
        // and one overdue send give no save.
        if (sent > 0 || failed > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return new ProcessScheduledInvoiceSendsResult
        {
            Sent = sent,
            Suppressed = suppressed,
            AwaitingConfirmation = awaitingConfirmation,
            Failed = failed,
            Errors = errors
        };
    }
}
