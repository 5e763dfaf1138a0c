/*
 * Pauses one recurring invoice. It loads the invoice by id and fails if it is absent, calls the
 * domain pause, then updates it through the repository and commits through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.PauseRecurringInvoice;

public class PauseRecurringInvoiceCommandHandler : IRequestHandler<PauseRecurringInvoiceCommand, Unit>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public PauseRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(
        PauseRecurringInvoiceCommand command, CancellationToken cancellationToken)
    {
        // The raw Guid is wrapped in the typed id the repository expects.
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.Id), cancellationToken);
        if (recurringInvoice == null)
        {
            // A missing id ends the request here, before any change or save.
            throw new NotFoundException(nameof(RecurringInvoice), command.Id);
        }

        recurringInvoice.Pause();
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        // Runs after UpdateAsync, so the save includes the paused invoice.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
