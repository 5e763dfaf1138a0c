/*
 * Backs a dialog that creates or edits one vendor. Bindable fields hold the form, and generated
 * change hooks re-run the matching validation as each value changes. SaveAsync validates
 * everything again before sending either an update or a create command through the mediator.
 * Calling LoadForEdit first puts the dialog in edit mode and fills the fields from the by-id
 * query; without it, saving creates a new vendor. The owner learns the outcome only through the
 * OnSaved and OnCancelled callbacks, while IsLoading, SetError and ClearError report progress and
 * failures.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Vendors.Commands.CreateVendor;
using RenlaRa.Application.Vendors.Commands.UpdateVendor;
using RenlaRa.Application.Vendors.Queries.GetVendorById;
using RenlaRa.Domain.Vendors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Vendors;

public partial class VendorEditorDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Null means create mode. Only LoadForEdit sets it, and it decides IsEditing, Title and which
    /// command SaveAsync sends.
    /// </summary>
    private Guid? _editingId;

    public VendorEditorDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Runs only after the create or update command finishes without throwing; OnCancelled runs
    /// only from the Cancel command.
    /// </summary>
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    public bool IsEditing => _editingId.HasValue;
    public string Title => IsEditing ? "Edit Vendor" : "New Vendor";

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _contactName = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _phone = string.Empty;

    [ObservableProperty]
    private string _website = string.Empty;

    [ObservableProperty]
    private string _accountNumber = string.Empty;

    [ObservableProperty]
    private string _notes = string.Empty;

    [ObservableProperty]
    private bool _is1099Eligible;

    [ObservableProperty]
    private TaxIdType? _taxIdType;

    [ObservableProperty]
    private string? _taxId;

    /// <summary>
    /// Only the update request carries this flag; the create request never reads it.
    /// </summary>
    [ObservableProperty]
    private bool _clearTaxId;

    [ObservableProperty]
    private Guid? _defaultCategoryId;

    [ObservableProperty]
    private PaymentMethod? _defaultPaymentMethod;

    // Address fields
    [ObservableProperty]
    private string _addressLine1 = string.Empty;

    [ObservableProperty]
    private string _addressLine2 = string.Empty;

    [ObservableProperty]
    private string _addressCity = string.Empty;

    [ObservableProperty]
    private string _addressState = string.Empty;

    [ObservableProperty]
    private string _addressPostalCode = string.Empty;

    [ObservableProperty]
    private string _addressCountry = string.Empty;

    /// <summary>
    /// Uses the same Line1 test that SaveAsync applies when deciding whether to send an address at
    /// all.
    /// </summary>
    public bool HasAddress => !string.IsNullOrWhiteSpace(AddressLine1);

    // Dropdown options
    public IReadOnlyList<TaxIdType> TaxIdTypeOptions { get; } = new[]
    {
        Domain.Vendors.TaxIdType.EIN,
        Domain.Vendors.TaxIdType.SSN
    };

    public IReadOnlyList<PaymentMethod> PaymentMethodOptions { get; } = new[]
    {
        PaymentMethod.Check,
        PaymentMethod.Wire,
        PaymentMethod.ACH,
        PaymentMethod.CreditCard
    };

    // Validation
    [ObservableProperty]
    private string? _nameError;

    [ObservableProperty]
    private string? _emailError;

    [ObservableProperty]
    private string? _taxIdError;

    /// <summary>
    /// This is computed, so OnIs1099EligibleChanged raises its change notice by hand.
    /// </summary>
    public bool ShowTaxIdFields => Is1099Eligible;

    /// <summary>
    /// The direct Name check keeps a fresh dialog invalid even before ValidateName has ever run and
    /// NameError is still null.
    /// </summary>
    public bool IsValid =>
        string.IsNullOrEmpty(NameError) &&
        string.IsNullOrEmpty(EmailError) &&
        string.IsNullOrEmpty(TaxIdError) &&
        !string.IsNullOrWhiteSpace(Name);

    /// <summary>
    /// OnTaxIdTypeChanged raises the change notice for this property, so the hint follows the
    /// selected type.
    /// </summary>
    public string TaxIdPlaceholder => TaxIdType switch
    {
        Domain.Vendors.TaxIdType.EIN => "XX-XXXXXXX",
        Domain.Vendors.TaxIdType.SSN => "XXX-XX-XXXX",
        _ => "Enter Tax ID"
    };

    /// <summary>
    /// This is async void, so callers cannot await it. Failures inside the try become an error
    /// message instead of propagating. TaxId and ClearTaxId are never filled from the loaded
    /// vendor.
    /// </summary>
    public async void LoadForEdit(Guid vendorId)
    {
        // The id is set and announced before the query runs, so the title switches to edit mode
        // right away.
        _editingId = vendorId;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        IsLoading = true;
        try
        {
            var query = new GetVendorByIdQuery(vendorId);
            var vendor = await _mediator.Send(query);

            // A null result leaves every field at its current value.
            if (vendor != null)
            {
                Name = vendor.Name;
                ContactName = vendor.ContactName;
                Email = vendor.Email;
                Phone = vendor.Phone;
                Website = vendor.Website;
                AccountNumber = vendor.AccountNumber;
                Notes = vendor.Notes;
                // The flag is assigned before TaxIdType. Turning it off clears the type in the
                // hook, so setting the flag first lets the loaded type be applied last. Each
                // assignment also fires its change hook, which runs name and email validation
                // during loading.
                Is1099Eligible = vendor.Is1099Eligible;
                TaxIdType = vendor.TaxIdType;
                DefaultCategoryId = vendor.DefaultCategoryId;
                DefaultPaymentMethod = vendor.DefaultPaymentMethod;

                // Without an address, the address fields keep whatever they held before.
                if (vendor.Address != null)
                {
                    AddressLine1 = vendor.Address.Line1;
                    AddressLine2 = vendor.Address.Line2;
                    AddressCity = vendor.Address.City;
                    AddressState = vendor.Address.State;
                    AddressPostalCode = vendor.Address.PostalCode;
                    AddressCountry = vendor.Address.Country;
                }
            }
        }
        catch (Exception ex)
        {
            SetError("Failed to load vendor: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Real-time validation
    partial void OnNameChanged(string value) => ValidateName();
    partial void OnEmailChanged(string value) => ValidateEmail();
    /// <summary>
    /// When eligibility is turned off, setting TaxIdType to null fires OnTaxIdTypeChanged.
    /// ValidateTaxId then returns early because the vendor is no longer eligible.
    /// </summary>
    partial void OnIs1099EligibleChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowTaxIdFields));
        if (!value)
        {
            TaxIdType = null;
            TaxId = null;
            TaxIdError = null;
        }
    }

    partial void OnTaxIdTypeChanged(TaxIdType? value)
    {
        OnPropertyChanged(nameof(TaxIdPlaceholder));
        ValidateTaxId();
    }

    partial void OnTaxIdChanged(string? value) => ValidateTaxId();

    /// <summary>
    /// Example: a blank or whitespace name gets the required error, and a 201-character name gets
    /// the length error.
    /// </summary>
    private void ValidateName()
    {
        if (string.IsNullOrWhiteSpace(Name))
            NameError = "Vendor name is required";
        else if (Name.Length > 200)
            NameError = "Name cannot exceed 200 characters";
        else
            NameError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateEmail()
    {
        if (!string.IsNullOrWhiteSpace(Email))
        {
            if (!Email.Contains('@') || !Email.Contains('.'))
                EmailError = "Invalid email format";
            else if (Email.Length > 255)
                EmailError = "Email cannot exceed 255 characters";
            else
                EmailError = null;
        }
        else
            EmailError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateTaxId()
    {
        // The tax ID is optional. A vendor that is not eligible, or a blank ID, clears the error.
        if (!Is1099Eligible || string.IsNullOrWhiteSpace(TaxId))
        {
            TaxIdError = null;
            OnPropertyChanged(nameof(IsValid));
            return;
        }

        if (!TaxIdType.HasValue)
        {
            TaxIdError = "Tax ID type is required";
            OnPropertyChanged(nameof(IsValid));
            return;
        }

        // Example: "12-345 6789" becomes "123456789", which has nine digits and passes, while
        // "12-34" fails. TaxIdType is non-null at this point, so the default message arm covers
        // only other enum values.
        var digitsOnly = TaxId.Replace("-", "").Replace(" ", "").Trim();
        if (digitsOnly.Length != 9 || !digitsOnly.All(char.IsDigit))
        {
            TaxIdError = TaxIdType switch
            {
                Domain.Vendors.TaxIdType.EIN => "EIN must be 9 digits (XX-XXXXXXX)",
                Domain.Vendors.TaxIdType.SSN => "SSN must be 9 digits (XXX-XX-XXXX)",
                _ => "Invalid Tax ID format"
            };
        }
        else
            TaxIdError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    /// <summary>
    /// The toolkit generates a SaveCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        // All three checks run again here. The change hooks fire only when a value changes, so an
        // untouched field would otherwise carry no error.
        ValidateName();
        ValidateEmail();
        ValidateTaxId();

        if (!IsValid)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            AddressRequest? address = null;
            // Address fields are dropped unless Line1 is non-blank. For example, a city with no
            // Line1 sends no address.
            if (!string.IsNullOrWhiteSpace(AddressLine1))
            {
                address = new AddressRequest
                {
                    Line1 = AddressLine1,
                    Line2 = AddressLine2,
                    City = AddressCity,
                    State = AddressState,
                    PostalCode = AddressPostalCode,
                    Country = AddressCountry
                };
            }

            // The update request also carries Id and ClearTaxId; the create request has neither.
            if (_editingId.HasValue)
            {
                var updateRequest = new Application.Vendors.DTOs.UpdateVendorRequest
                {
                    Id = _editingId.Value,
                    Name = Name,
                    ContactName = ContactName,
                    Email = Email,
                    Phone = Phone,
                    Website = Website,
                    AccountNumber = AccountNumber,
                    Notes = Notes,
                    Is1099Eligible = Is1099Eligible,
                    TaxIdType = TaxIdType,
                    TaxId = TaxId,
                    ClearTaxId = ClearTaxId,
                    DefaultCategoryId = DefaultCategoryId,
                    DefaultPaymentMethod = DefaultPaymentMethod,
                    Address = address
                };

                var command = new UpdateVendorCommand(updateRequest);
                await _mediator.Send(command);
            }
            else
            {
                var createRequest = new Application.Vendors.DTOs.CreateVendorRequest
                {
                    Name = Name,
                    ContactName = ContactName,
                    Email = Email,
                    Phone = Phone,
                    Website = Website,
                    AccountNumber = AccountNumber,
                    Notes = Notes,
                    Is1099Eligible = Is1099Eligible,
                    TaxIdType = TaxIdType,
                    TaxId = TaxId,
                    DefaultCategoryId = DefaultCategoryId,
                    DefaultPaymentMethod = DefaultPaymentMethod,
                    Address = address
                };

                var command = new CreateVendorCommand(createRequest);
                await _mediator.Send(command);
            }

            // The callback runs inside the try, so an exception it throws is reported as a save
            // failure.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError("Failed to save vendor: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    /// <summary>
    /// Turning the flag on wipes the typed ID. Turning it off does not restore the ID.
    /// </summary>
    [RelayCommand]
    private void ToggleClearTaxId()
    {
        ClearTaxId = !ClearTaxId;
        if (ClearTaxId)
        {
            TaxId = null;
            // Clearing TaxId usually re-runs validation through its hook. The explicit reset and
            // notice also cover the case where TaxId was already null, when no hook fires.
            TaxIdError = null;
            OnPropertyChanged(nameof(IsValid));
        }
    }
}
