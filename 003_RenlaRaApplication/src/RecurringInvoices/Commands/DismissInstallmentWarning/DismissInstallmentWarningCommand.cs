using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.DismissInstallmentWarning;

/// <summary>
/// Clears the "you are under-billing a finite plan" flag on a template line. This is the
/// only way the flag comes down — no automatic path should clear it.
/// </summary>
public record DismissInstallmentWarningCommand(Guid RecurringInvoiceId, Guid LineItemId) : IRequest;

/// <summary>
/// Throws NotFoundException when the template does not exist. What happens for a line id that is
/// not on the template depends on SetInstallmentWarningDismissed.
/// </summary>
public class DismissInstallmentWarningCommandHandler : IRequestHandler<DismissInstallmentWarningCommand>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DismissInstallmentWarningCommandHandler(IRecurringInvoiceRepository recurringInvoiceRepository, IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DismissInstallmentWarningCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(new RecurringInvoiceId(command.RecurringInvoiceId), cancellationToken)
            ?? throw new NotFoundException(nameof(RecurringInvoice), command.RecurringInvoiceId);

        // Setting the flag to true only mutes the warning and does not change what gets billed.
        // Generation resets it to false once an installment is billed again.
        recurringInvoice.SetInstallmentWarningDismissed(new RecurringInvoiceLineItemId(command.LineItemId), true);

        await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
