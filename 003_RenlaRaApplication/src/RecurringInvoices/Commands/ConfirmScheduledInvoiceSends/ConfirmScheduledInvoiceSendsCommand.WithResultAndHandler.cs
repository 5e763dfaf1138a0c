using System.Text.Json.Serialization;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.Services;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.ConfirmScheduledInvoiceSends;

/// <summary>
/// Confirms (sends) scheduled invoice-send requests. Each targeted request that can currently be
/// attempted is dispatched; the others are skipped. Ids of requests that no longer exist are counted
/// as skipped.
/// </summary>
[method: JsonConstructor]
public record ConfirmScheduledInvoiceSendsCommand(IReadOnlyCollection<Guid> SendIds) : IRequest<ConfirmScheduledInvoiceSendsResult>;

/// <summary>
/// Outcome of a confirmation pass: how many dispatches were Sent or Suppressed, how many Failed, how
/// many were Skipped, and the failure messages.
/// </summary>
public record ConfirmScheduledInvoiceSendsResult
{
    public int Sent { get; init; }

    public int Suppressed { get; init; }

    public int Failed { get; init; }

    public int Skipped { get; init; }

    public IReadOnlyList<string> Errors { get; init; } = [];
}

/// <summary>
/// Dispatches the confirmed requests one at a time (a failure doesn't reject the whole batch) and saves
/// the changes when anything was sent or failed. Requests that can't currently be attempted are not
/// dispatched.
/// </summary>
public class ConfirmScheduledInvoiceSendsCommandHandler(
    IScheduledInvoiceSendRepository repository,
    IScheduledInvoiceSendDispatcher dispatcher,
    IUnitOfWork unitOfWork)
    : IRequestHandler<ConfirmScheduledInvoiceSendsCommand, ConfirmScheduledInvoiceSendsResult>
{
    public async Task<ConfirmScheduledInvoiceSendsResult> Handle(ConfirmScheduledInvoiceSendsCommand command, CancellationToken cancellationToken)
    {
        // An empty id list returns all-zero counts and an empty Errors list without loading or
        // saving anything.
        if (command.SendIds.Count == 0)
        {
            return new ConfirmScheduledInvoiceSendsResult();
        }

        var sendIds = command.SendIds.Select(id => new ScheduledInvoiceSendId(id)).ToList();
        var requests = await repository.GetByIdsAsync(sendIds, cancellationToken);

        int sent = 0, failed = 0, suppressed = 0;
        var errors = new List<string>();

        // Requests that no longer exist are counted as skipped, as are any that can't currently be
        // attempted.
        int skipped = command.SendIds.Count - requests.Count;

        // Skipped starts at the count of ids not found. For example, 5 ids with 3 requests found
        // starts at 2, and each found request that can't be attempted adds one more.
        foreach (var request in requests)
        {
            if (!request.CanAttempt)
            {
                skipped++;
                continue;
            }

            // Each dispatch is awaited before the next starts, so requests go out one at a time
            // and a failure only counts against its own request.
            var outcome = await dispatcher.DispatchAsync(request, cancellationToken);

            switch (outcome.Result)
            {
                case ScheduledSendResult.Sent:
                    sent++;
                    break;
                case ScheduledSendResult.Suppressed:
                    suppressed++;
                    break;
                // Any result other than Sent or Suppressed counts as failed. A failure without a
                // message still raises Failed but adds nothing to Errors, so Errors can be shorter
                // than Failed.
                default:
                    failed++;
                    if (outcome.Error is not null)
                    {
                        errors.Add(outcome.Error);
                    }
                    break;
            }
        }

        // Changes are saved only when something was sent or failed. A pass with only suppressed or
        // skipped requests saves nothing.
        if (sent > 0 || failed > 0)
        {
            await unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return new ConfirmScheduledInvoiceSendsResult
        {
            Sent = sent,
            Suppressed = suppressed,
            Failed = failed,
            Skipped = skipped,
            Errors = errors
        };
    }
}
