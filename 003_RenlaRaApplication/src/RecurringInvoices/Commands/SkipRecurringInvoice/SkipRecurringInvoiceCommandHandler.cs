/*
 * Loads a recurring invoice by id and calls its SkipNext method. It then updates the invoice
 * through the repository and saves through the unit of work. A missing invoice raises
 * NotFoundException before any change.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.SkipRecurringInvoice;

public class SkipRecurringInvoiceCommandHandler : IRequestHandler<SkipRecurringInvoiceCommand, Unit>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SkipRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(SkipRecurringInvoiceCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.Id),
            cancellationToken);

        // An unknown id saves nothing. The exception carries the type name and the requested id.
        if (recurringInvoice == null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.Id);
        }

        // The update and save run only after SkipNext returns, so a refusal inside it leaves
        // nothing saved.
        recurringInvoice.SkipNext();
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Unit.Value;
    }
}
