/*
 * Resumes a stored recurring invoice. The handler loads it by id, throws NotFoundException when it
 * is absent and calls the domain Resume method. It then updates the invoice through the repository
 * and saves through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.ResumeRecurringInvoice;

public class ResumeRecurringInvoiceCommandHandler : IRequestHandler<ResumeRecurringInvoiceCommand, Unit>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ResumeRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(ResumeRecurringInvoiceCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.Id),
            cancellationToken);

        // The null check comes before Resume, so a missing id ends the request without touching
        // storage.
        if (recurringInvoice == null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.Id);
        }

        // Whether resuming is allowed from the current state is decided inside Resume. An
        // exception there skips the update and the save.
        recurringInvoice.Resume();
        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Unit.Value;
    }
}
