/*
 * Deletes one scheduled transaction by id. It loads the schedule first, so an unknown id surfaces
 * as NotFoundException. Otherwise it removes the schedule, commits through the unit of work and
 * logs the id. Transactions that were already generated from the schedule are not touched here.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Commands.DeleteScheduledTransaction;

/// <summary>Handles deleting scheduled transactions.</summary>
public class DeleteScheduledTransactionCommandHandler : IRequestHandler<DeleteScheduledTransactionCommand>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DeleteScheduledTransactionCommandHandler> _logger;

    public DeleteScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<DeleteScheduledTransactionCommandHandler> logger)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(DeleteScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        var scheduledTransactionId = ScheduledTransactionId.From(command.Id);
        var scheduledTransaction = await _scheduledTransactionRepository.GetByIdAsync(scheduledTransactionId, cancellationToken);
        // A missing schedule stops the handler before DeleteAsync, so nothing is staged for an
        // unknown id.
        if (scheduledTransaction is null)
            throw new NotFoundException("ScheduledTransaction", command.Id);

        await _scheduledTransactionRepository.DeleteAsync(scheduledTransaction, cancellationToken);
        // The removal becomes durable only at SaveChangesAsync; the log line follows it, so it
        // reports only committed deletes.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Deleted scheduled transaction {Id}", command.Id);
    }
}
