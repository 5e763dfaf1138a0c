/*
 * Backs a dialog that creates a new customer or edits an existing one, sending MediatR requests
 * for the load and the save. Calling LoadForEdit first sets the editing id, which switches the
 * title and makes saving send an update instead of a create. Toolkit-generated change hooks
 * validate the name and email as they are typed, keep dependent flags such as IsValid and
 * ShowCustomDays notified, and clear custom days when the terms stop being Custom. SaveAsync
 * validates again, turns the flat address fields into optional address requests, sends the
 * command, and reports the result to the host through OnSaved or an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Customers.Commands.CreateCustomer;
using RenlaRa.Application.Customers.Commands.UpdateCustomer;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomerById;
using RenlaRa.Domain.Customers;
using MediatR;

namespace RenlaRa.Desktop.ViewModels.Customers;

/// <summary>
/// ViewModel for the customer editor dialog.
/// </summary>
public partial class CustomerEditorDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Sends the load query and the create or update command; the dialog has no other path to
    /// storage.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Null means create mode; LoadForEdit sets it and nothing in this class clears it, so the save
    /// branch depends only on whether an edit was started.
    /// </summary>
    private Guid? _editingId;

    public CustomerEditorDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>Action to invoke when customer is saved.</summary>
    public Action? OnSaved { get; set; }

    /// <summary>Action to invoke when dialog is cancelled.</summary>
    public Action? OnCancelled { get; set; }

    /// <summary>Gets whether editing an existing customer.</summary>
    public bool IsEditing => _editingId.HasValue;

    /// <summary>Gets the dialog title.</summary>
    public string Title => IsEditing ? "Edit Customer" : "New Customer";

    // Customer Details
    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _contactName;

    [ObservableProperty]
    private string? _email;

    [ObservableProperty]
    private string? _phone;

    [ObservableProperty]
    private string? _website;

    [ObservableProperty]
    private string? _accountNumber;

    [ObservableProperty]
    private string? _taxId;

    [ObservableProperty]
    private string? _notes;

    // Payment Terms
    [ObservableProperty]
    private PaymentTerms _defaultPaymentTerms = PaymentTerms.Net30;

    [ObservableProperty]
    private int? _customPaymentTermsDays;

    /// <summary>Available payment terms options.</summary>
    public IReadOnlyList<PaymentTerms> PaymentTermsOptions { get; } = new[]
    {
        PaymentTerms.DueOnReceipt,
        PaymentTerms.Net15,
        PaymentTerms.Net30,
        PaymentTerms.Net45,
        PaymentTerms.Net60,
        PaymentTerms.Net90,
        PaymentTerms.Custom
    };

    /// <summary>Gets whether to show custom days field.</summary>
    public bool ShowCustomDays => DefaultPaymentTerms == PaymentTerms.Custom;

    // Billing Address
    [ObservableProperty]
    private bool _shippingAddressSameAsBilling = true;

    [ObservableProperty]
    private string? _billingLine1;

    [ObservableProperty]
    private string? _billingLine2;

    [ObservableProperty]
    private string? _billingCity;

    [ObservableProperty]
    private string? _billingState;

    [ObservableProperty]
    private string? _billingPostalCode;

    [ObservableProperty]
    private string? _billingCountry;

    /// <summary>Gets whether billing address has any content.</summary>
    public bool HasBillingAddress => !string.IsNullOrWhiteSpace(BillingLine1);

    // Shipping Address
    [ObservableProperty]
    private string? _shippingLine1;

    [ObservableProperty]
    private string? _shippingLine2;

    [ObservableProperty]
    private string? _shippingCity;

    [ObservableProperty]
    private string? _shippingState;

    [ObservableProperty]
    private string? _shippingPostalCode;

    [ObservableProperty]
    private string? _shippingCountry;

    // Validation
    [ObservableProperty]
    private string? _nameError;

    [ObservableProperty]
    private string? _emailError;

    /// <summary>Gets whether the form is valid.</summary>
    public bool IsValid => string.IsNullOrEmpty(NameError) &&
        string.IsNullOrEmpty(EmailError) &&
        !string.IsNullOrWhiteSpace(Name);

    /// <summary>Gets whether to show shipping address fields.</summary>
    public bool ShowShippingAddress => !ShippingAddressSameAsBilling;

    /// <summary>
    /// Loads a customer for editing.
    /// </summary>
    public async void LoadForEdit(Guid customerId)
    {
        // The editing id and the notices for IsEditing and Title come before the await, so the
        // header switches to edit mode while the load is still running.
        _editingId = customerId;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));
        IsLoading = true;

        try
        {
            var query = new GetCustomerByIdQuery(customerId);
            // LoadForEdit is async void, so a caller cannot await it or catch its errors; every
            // failure has to be handled by the catch below.
            var customer = await _mediator.Send(query);

            // A null result leaves the form unchanged and raises no error.
            if (customer != null)
            {
                // Setting Name runs OnNameChanged, so loading the record validates the name and
                // refreshes IsValid too.
                Name = customer.Name;
                ContactName = customer.ContactName;
                Email = customer.Email;
                Phone = customer.Phone;
                Website = customer.Website;
                AccountNumber = customer.AccountNumber;
                TaxId = customer.TaxId;
                Notes = customer.Notes;
                // The terms are set before the days because a non-Custom value clears
                // CustomPaymentTermsDays; in this order the loaded day count is kept.
                DefaultPaymentTerms = customer.DefaultPaymentTerms;
                CustomPaymentTermsDays = customer.CustomPaymentTermsDays;
                ShippingAddressSameAsBilling = customer.ShippingAddressSameAsBilling;

                // The address fields are written only when the record has an address; otherwise
                // they keep whatever values they already held.
                if (customer.BillingAddress != null)
                {
                    BillingLine1 = customer.BillingAddress.Line1;
                    BillingLine2 = customer.BillingAddress.Line2;
                    BillingCity = customer.BillingAddress.City;
                    BillingState = customer.BillingAddress.State;
                    BillingPostalCode = customer.BillingAddress.PostalCode;
                    BillingCountry = customer.BillingAddress.Country;
                }

                if (customer.ShippingAddress != null)
                {
                    ShippingLine1 = customer.ShippingAddress.Line1;
                    ShippingLine2 = customer.ShippingAddress.Line2;
                    ShippingCity = customer.ShippingAddress.City;
                    ShippingState = customer.ShippingAddress.State;
                    ShippingPostalCode = customer.ShippingAddress.PostalCode;
                    ShippingCountry = customer.ShippingAddress.Country;
                }
            }
        }
        catch (Exception ex)
        {
            // The load error goes to the base class error message instead of escaping the async
            // void method.
            SetError($"Failed to load customer: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Generated hook that revalidates on every change of Name, including the changes made by
    /// LoadForEdit.
    /// </summary>
    partial void OnNameChanged(string value) => ValidateName();

    private void ValidateName()
    {
        // Blank or whitespace-only names fail; more than 200 characters also fails, so 200 is the
        // largest length allowed.
        if (string.IsNullOrWhiteSpace(Name))
        {
            NameError = "Customer name is required";
        }
        else if (Name.Length > 200)
        {
            NameError = "Name cannot exceed 200 characters";
        }
        else
        {
            NameError = null;
        }
        // IsValid is computed and has no stored field, so it has to be notified by hand after each
        // validation.
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnEmailChanged(string? value) => ValidateEmail();

    /// <summary>
    /// An empty email is allowed; only a non-blank one is checked.
    /// </summary>
    private void ValidateEmail()
    {
        if (!string.IsNullOrWhiteSpace(Email))
        {
            // Simple email validation
            if (!Email.Contains('@') || !Email.Contains('.'))
            {
                // The check looks only for '@' and '.' anywhere in the text, so "a.b@c" passes and
                // "a@b" fails; the 255-character limit is tested only after this check passes.
                EmailError = "Invalid email format";
            }
            else if (Email.Length > 255)
            {
                EmailError = "Email cannot exceed 255 characters";
            }
            else
            {
                EmailError = null;
            }
        }
        else
        {
            EmailError = null;
        }
        OnPropertyChanged(nameof(IsValid));
    }

    /// <summary>
    /// Also makes the custom days field appear or hide, and clears the days whenever another term
    /// is chosen, so a stale day count is not sent with fixed terms.
    /// </summary>
    partial void OnDefaultPaymentTermsChanged(PaymentTerms value)
    {
        OnPropertyChanged(nameof(ShowCustomDays));
        if (value != PaymentTerms.Custom)
        {
            CustomPaymentTermsDays = null;
        }
    }

    /// <summary>
    /// ShowShippingAddress is derived from this flag, so the view must be told when the flag
    /// changes.
    /// </summary>
    partial void OnShippingAddressSameAsBillingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowShippingAddress));
    }

    /// <summary>
    /// The toolkit generates a SaveCommand for the view to bind to.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        // A fresh form never ran the change hooks, so Name is empty while NameError is still null;
        // running the validators here makes the required-name message appear before IsValid
        // rejects the save.
        ValidateName();
        ValidateEmail();

        if (!IsValid)
        {
            return;
        }

        IsLoading = true;
        // Clears any message left from an earlier load or save that failed.
        ClearError();

        try
        {
            // Build addresses
            AddressRequest? billingAddress = null;
            // The billing address is sent only when Line1 is filled in; a billing address with
            // only a city and postal code is sent as null.
            if (!string.IsNullOrWhiteSpace(BillingLine1))
            {
                billingAddress = new AddressRequest
                {
                    Line1 = BillingLine1,
                    Line2 = BillingLine2,
                    City = BillingCity,
                    State = BillingState,
                    PostalCode = BillingPostalCode,
                    Country = BillingCountry
                };
            }

            AddressRequest? shippingAddress = null;
            // The shipping address is sent only when it differs from billing and its Line1 is
            // filled in; otherwise it is null even if other shipping fields still hold text.
            if (!ShippingAddressSameAsBilling && !string.IsNullOrWhiteSpace(ShippingLine1))
            {
                shippingAddress = new AddressRequest
                {
                    Line1 = ShippingLine1,
                    Line2 = ShippingLine2,
                    City = ShippingCity,
                    State = ShippingState,
                    PostalCode = ShippingPostalCode,
                    Country = ShippingCountry
                };
            }

            // The update and create requests carry the same fields; only the update carries the
            // id.
            if (_editingId.HasValue)
            {
                var request = new UpdateCustomerRequest
                {
                    Id = _editingId.Value,
                    Name = Name,
                    ContactName = ContactName,
                    Email = Email,
                    Phone = Phone,
                    Website = Website,
                    AccountNumber = AccountNumber,
                    TaxId = TaxId,
                    Notes = Notes,
                    DefaultPaymentTerms = DefaultPaymentTerms,
                    CustomPaymentTermsDays = CustomPaymentTermsDays,
                    ShippingAddressSameAsBilling = ShippingAddressSameAsBilling,
                    BillingAddress = billingAddress,
                    ShippingAddress = shippingAddress
                };
                await _mediator.Send(new UpdateCustomerCommand(request));
            }
            else
            {
                var request = new CreateCustomerRequest
                {
                    Name = Name,
                    ContactName = ContactName,
                    Email = Email,
                    Phone = Phone,
                    Website = Website,
                    AccountNumber = AccountNumber,
                    TaxId = TaxId,
                    Notes = Notes,
                    DefaultPaymentTerms = DefaultPaymentTerms,
                    CustomPaymentTermsDays = CustomPaymentTermsDays,
                    ShippingAddressSameAsBilling = ShippingAddressSameAsBilling,
                    BillingAddress = billingAddress,
                    ShippingAddress = shippingAddress
                };
                await _mediator.Send(new CreateCustomerCommand(request));
            }

            // OnSaved runs only after the command finishes without an exception, so when saving
            // fails the dialog stays open and shows the error.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to save customer: {ex.Message}");
        }
        finally
        {
            // Runs after both success and failure, so the busy state is always cleared.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Generates CancelCommand; it only notifies the host, and nothing in the form is reset or
    /// saved.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }
}
