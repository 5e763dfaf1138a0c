/*
 * Deletes one recurring invoice template, chosen by its Guid, through MediatR. The handler wraps
 * the Guid in a RecurringInvoiceId, loads the template, and throws NotFoundException when it is
 * absent. The repository delete comes before the unit-of-work save.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.DeleteRecurringInvoice;

public record DeleteRecurringInvoiceCommand(Guid Id) : IRequest<Unit>;

public class DeleteRecurringInvoiceCommandHandler : IRequestHandler<DeleteRecurringInvoiceCommand, Unit>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeleteRecurringInvoiceCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(new RecurringInvoiceId(command.Id), cancellationToken);
        if (recurringInvoice is null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.Id);
        }

        await _recurringInvoiceRepository.DeleteAsync(recurringInvoice, cancellationToken);
        // Commits the delete; skipping this call would leave the repository change unsaved.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Unit.Value is MediatR's empty result for a command that returns nothing.
        return Unit.Value;
    }
}
