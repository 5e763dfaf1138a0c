/*
 * Delivers one scheduled invoice send by passing it to the email invoice command through the
 * mediator, then records the result on the send and saves it through the repository. Ineligible
 * sends and paused sending return early without any write. Cancellation is rethrown untouched, and
 * any other exception is recorded as a failed attempt and returned as a failure outcome.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Invoices.Commands.EmailInvoice;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Services;

/// <summary>
/// Delivers one scheduled invoice send through the email system, recording the outcome.
/// </summary>
public class ScheduledInvoiceSendDispatcher : IScheduledInvoiceSendDispatcher
{
    private readonly IMediator _mediator;
    private readonly IScheduledInvoiceSendRepository _repository;
    private readonly IEmailConfigurationProvider? _emailConfiguration;
    private readonly ILogger<ScheduledInvoiceSendDispatcher>? _logger;

    public ScheduledInvoiceSendDispatcher(
        IMediator mediator,
        IScheduledInvoiceSendRepository repository,
        IEmailConfigurationProvider? emailConfiguration = null,
        ILogger<ScheduledInvoiceSendDispatcher>? logger = null)
    {
        _mediator = mediator;
        _repository = repository;
        _emailConfiguration = emailConfiguration;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<ScheduledSendOutcome> DispatchAsync(
        ScheduledInvoiceSend send,
        CancellationToken cancellationToken = default)
    {
        // Rejected before any email or repository call, so the record is left unchanged.
        if (!send.CanAttempt)
        {
            return ScheduledSendOutcome.Failure(
                $"Delivery is no longer eligible (status {send.Status}, {send.AttemptCount} attempts).");
        }

        // A missing provider gives null here, which is not equal to false, so sending goes ahead;
        // only an explicit false pauses it.
        if (_emailConfiguration?.AutomaticInvoiceSendingEnabled == false)
        {
            _logger?.LogInformation(
                "SENDING PAUSED: would deliver invoice {InvoiceId} to {Recipient}{Cc} (send {SendId}). Nothing was emailed.",
                send.InvoiceId.Value,
                send.RecipientEmail,
                string.IsNullOrWhiteSpace(send.CcEmail) ? "" : " cc " + send.CcEmail,
                send.Id.Value);

            // Leave the record untouched so it can be delivered once sending is turned back on.
            return ScheduledSendOutcome.Suppressed();
        }

        try
        {
            // Delivery goes through the existing email invoice use case.
            await _mediator.Send(
                new EmailInvoiceCommand(
                    send.InvoiceId.Value,
                    send.RecipientEmail,
                    send.CcEmail,
                    send.BccEmail),
                cancellationToken);

            // The send is marked sent only after the email command returns. If UpdateAsync then
            // throws, the catch below records a failure on the same send.
            send.RecordSent(DateTime.UtcNow);
            await _repository.UpdateAsync(send, cancellationToken);

            _logger?.LogInformation(
                "Delivered scheduled invoice send {SendId} to {Recipient}",
                send.Id.Value, send.RecipientEmail);

            return ScheduledSendOutcome.Success();
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown ahead of the general catch so it is not recorded as a
            // failed attempt.
            throw;
        }
        catch (Exception ex)
        {
            send.RecordFailure(ex.Message, DateTime.UtcNow);
            // An exception from this save is not caught here and reaches the caller.
            await _repository.UpdateAsync(send, cancellationToken);

            _logger?.LogWarning(
                ex,
                "Failed to deliver scheduled invoice send {SendId} to {Recipient}",
                send.Id.Value, send.RecipientEmail);

            return ScheduledSendOutcome.Failure(ex.Message);
        }
    }
}
