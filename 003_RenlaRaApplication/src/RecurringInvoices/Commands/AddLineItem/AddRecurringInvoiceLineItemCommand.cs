using MediatR;
using System.Text.Json.Serialization;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.RecurringInvoices.Commands.AddLineItem;

/// <summary>
/// Appends one line item to a recurring invoice's template. RecurringInvoiceId comes from the route.
/// The request carries either a service reference or a free-form description.
/// </summary>
/// <param name="RecurringInvoiceId">RecurringInvoice id — bound from the route.</param>
/// <param name="LineItem">The line item to append.</param>
public record AddRecurringInvoiceLineItemCommand(Guid RecurringInvoiceId, CreateRecurringInvoiceLineItemRequest LineItem)
    : IRequest<RecurringInvoiceLineItemDto>;

/// <summary>
/// Handles AddRecurringInvoiceLineItemCommand: loads the recurring invoice, resolves a service-based
/// line by its catalog service (ad hoc otherwise), and appends it.
/// </summary>
public class AddRecurringInvoiceLineItemCommandHandler(
    IRecurringInvoiceRepository recurringInvoiceRepository,
    IServiceRepository serviceRepository,
    IUnitOfWork unitOfWork)
    : IRequestHandler<AddRecurringInvoiceLineItemCommand, RecurringInvoiceLineItemDto>
{
    public async Task<RecurringInvoiceLineItemDto> Handle(AddRecurringInvoiceLineItemCommand command, CancellationToken cancellationToken)
    {
        var recurringInvoice = await recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(command.RecurringInvoiceId), cancellationToken);

        if (recurringInvoice is null)
        {
            throw new NotFoundException(nameof(RecurringInvoice), command.RecurringInvoiceId);
        }

        var lineItemRequest = command.LineItem;
        // This holds the service used by a service-based line so the mapping can resolve it. It
        // stays empty for installment and ad hoc lines.
        var services = new Dictionary<Guid, Service>();

        // Select the domain overload by the line shape: an installment line (a total split across a
        // counted series), a service-based line (the request's rate is the optional override and its
        // quantity is passed along), or an ad hoc line (freeform description carrying no service
        // reference).
        RecurringInvoiceLineItem lineItem;
        // The installment check comes first, so an installment request that also carries a
        // ServiceId takes the installment path and is rejected there instead of becoming a service
        // line.
        if (lineItemRequest.IsInstallment)
        {
            lineItem = recurringInvoice.AddInstallmentLineItem(lineItemRequest);
        }
        else if (lineItemRequest.ServiceId is { } serviceId)
        {
            var service = await serviceRepository.GetByIdAsync(new ServiceId(serviceId), cancellationToken);

            // An unknown service id throws NotFoundException, so nothing is added or saved.
            if (service is null)
            {
                throw new NotFoundException(nameof(Service), serviceId);
            }

            // A Rate of zero or below means no override, and a blank Description passes null. For
            // example, Rate 0 gives null and Rate 150 gives Money.USD(150).
            lineItem = recurringInvoice.AddLineItemFromService(
                service,
                lineItemRequest.Quantity,
                lineItemRequest.Rate > 0 ? Money.USD(lineItemRequest.Rate) : null,
                string.IsNullOrWhiteSpace(lineItemRequest.Description) ? null : lineItemRequest.Description,
                lineItemRequest.Details);

            services[service.Id.Value] = service;
        }
        else
        {
            // The ad hoc path uses Rate as given, including zero, with no override rule.
            // Description is passed without the blank check used for service lines.
            lineItem = recurringInvoice.AddLineItem(
                lineItemRequest.Description,
                lineItemRequest.Quantity,
                Money.USD(lineItemRequest.Rate),
                lineItemRequest.UnitLabel,
                lineItemRequest.Details,
                lineItemRequest.CategoryId is { } categoryId ? new CategoryId(categoryId) : null,
                lineItemRequest.IsTaxable);
        }

        // The line is persisted only after both the update and the save. An exception from any
        // branch above leaves the template unsaved.
        await recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
        await unitOfWork.SaveChangesAsync(cancellationToken);

        return RecurringInvoiceMappings.ToDto(lineItem, services);
    }
}
