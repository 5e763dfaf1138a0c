/*
 * Creates a customer from a create request and returns its id. It builds the domain customer,
 * applies the optional fields and payment terms through its setters, attaches any address that
 * maps to a value, then stores the customer.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Commands.CreateCustomer;

/// <summary>
/// Command to create a customer; returns the new customer's ID.
/// </summary>
public record CreateCustomerCommand(CreateCustomerRequest Request) : ICommand<Guid>;

/// <summary>
/// Handler for the CreateCustomerCommand.
/// </summary>
public class CreateCustomerCommandHandler : IRequestHandler<CreateCustomerCommand, Guid>
{
    private readonly ICustomerRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateCustomerCommandHandler(ICustomerRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateCustomerCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // Create takes only the name and contact fields. Every other field goes through the
        // setters that follow, and each setter is called even when the request value is null.
        var customer = Customer.Create(request.Name, request.ContactName, request.Email, request.Phone);
        customer.UpdateWebsite(request.Website);
        customer.UpdateAccountNumber(request.AccountNumber);
        customer.UpdateTaxId(request.TaxId);
        customer.UpdateNotes(request.Notes);
        customer.SetDefaultPaymentTerms(request.DefaultPaymentTerms, request.CustomPaymentTermsDays);

        // The billing address is set only when ToAddress yields one. With the default
        // same-as-billing flag of true, the shipping request is never read.
        var billing = request.BillingAddress.ToAddress();
        if (billing != null)
            customer.SetBillingAddress(billing);
        if (!request.ShippingAddressSameAsBilling)
        {
            var shipping = request.ShippingAddress.ToAddress();
            if (shipping != null)
                customer.SetShippingAddress(shipping);
        }

        await _repository.AddAsync(customer, cancellationToken);
        // The customer is added and then saved through the unit of work, and its id is returned
        // only after the save has been awaited.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return customer.Id.Value;
    }
}
