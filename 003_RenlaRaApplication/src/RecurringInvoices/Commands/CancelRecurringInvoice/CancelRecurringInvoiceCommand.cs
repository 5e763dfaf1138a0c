using MediatR;
using System.Text.Json.Serialization;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.CancelRecurringInvoice;

/// <summary>
/// Manually cancels a recurring invoice. The Id comes from the route, not the body, so the JSON request
/// shape is just { reason }; model binding supplies the Id.
/// </summary>
/// <param name="Id">RecurringInvoice id — bound from the route.</param>
/// <param name="Reason">Why the recurring invoice was cancelled.</param>
public record CancelRecurringInvoiceCommand(Guid Id, string? Reason = null) : IRequest<Unit>;

/// <summary>
/// Handles CancelRecurringInvoiceCommand by loading the recurring invoice and running the domain
/// Cancel() transition, then persisting.
/// </summary>
public class CancelRecurringInvoiceCommandHandler(
    IRecurringInvoiceRepository recurringInvoiceRepository,
    IUnitOfWork unitOfWork)
    : IRequestHandler<CancelRecurringInvoiceCommand, Unit>
{
    public async Task<Unit> Handle(CancelRecurringInvoiceCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.Id), cancellationToken);

        // A missing id throws NotFoundException before any change, so nothing is updated or saved.
        if (recurringInvoice is null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.Id);
        }

        // Reason is passed through as given, including null.
        recurringInvoice.Cancel(command.Reason);
        // If Cancel throws, neither the update nor the save runs. The change is persisted only
        // once SaveChangesAsync completes.
        await recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
