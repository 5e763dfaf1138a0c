/*
 * Applies an update request to an existing customer. It loads the customer by the request's Id,
 * overwrites every editable field through its setters, sets both addresses, then saves. Each field
 * is written whether or not the request changed it.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Commands.UpdateCustomer;

/// <summary>
/// Command to update an existing customer.
/// </summary>
public record UpdateCustomerCommand(UpdateCustomerRequest Request) : ICommand;

/// <summary>
/// Handler for the UpdateCustomerCommand.
/// </summary>
public class UpdateCustomerCommandHandler : IRequestHandler<UpdateCustomerCommand>
{
    private readonly ICustomerRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateCustomerCommandHandler(ICustomerRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateCustomerCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        // An unknown Id throws a DomainException before any setter runs.
        var customer = await _repository.GetByIdAsync(new CustomerId(request.Id), cancellationToken)
            ?? throw new Domain.Exceptions.DomainException($"Customer with ID {request.Id} not found.");

        customer.UpdateName(request.Name);
        customer.UpdateContactName(request.ContactName);
        customer.UpdateEmail(request.Email);
        customer.UpdatePhone(request.Phone);
        customer.UpdateWebsite(request.Website);
        customer.UpdateAccountNumber(request.AccountNumber);
        customer.UpdateTaxId(request.TaxId);
        customer.UpdateNotes(request.Notes);
        customer.SetDefaultPaymentTerms(request.DefaultPaymentTerms, request.CustomPaymentTermsDays);

        // Unlike creation, the billing setter is always called with whatever ToAddress returns,
        // with no null check. When the flag is true, the shipping request is not read and the
        // customer is marked same-as-billing. Otherwise SetShippingAddress receives the mapped
        // shipping request.
        customer.SetBillingAddress(request.BillingAddress.ToAddress());
        if (request.ShippingAddressSameAsBilling)
            customer.SetShippingAddressSameAsBilling(true);
        else
            customer.SetShippingAddress(request.ShippingAddress.ToAddress());

        await _repository.UpdateAsync(customer, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
