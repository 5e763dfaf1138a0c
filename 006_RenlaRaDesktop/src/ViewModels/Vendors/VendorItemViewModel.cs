using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Desktop.ViewModels.Vendors;

/// <summary>
/// View model for a vendor item in the list with selection and action support.
/// </summary>
public partial class VendorItemViewModel : ViewModelBase
{
    /// <summary>
    /// Every list property reads through this DTO, so values only change when a new item is built.
    /// </summary>
    private readonly VendorListItemDto _dto;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Callback when the vendor is selected for viewing/editing.
    /// </summary>
    public Action<VendorItemViewModel>? OnSelected { get; set; }

    /// <summary>
    /// Callback when edit is requested.
    /// </summary>
    public Action<VendorItemViewModel>? OnEditRequested { get; set; }

    /// <summary>
    /// Callback when deactivate is requested.
    /// </summary>
    public Action<VendorItemViewModel>? OnDeactivateRequested { get; set; }

    /// <summary>
    /// Callback when reactivate is requested.
    /// </summary>
    public Action<VendorItemViewModel>? OnReactivateRequested { get; set; }

    /// <summary>
    /// Callback when delete is requested.
    /// </summary>
    public Action<VendorItemViewModel>? OnDeleteRequested { get; set; }

    public Guid Id => _dto.Id;
    public string Name => _dto.Name;
    public string? ContactName => _dto.ContactName;
    public string? Email => _dto.Email;
    public string? Phone => _dto.Phone;
    public string? Summary => _dto.Summary;
    public bool IsActive => _dto.IsActive;
    public bool Is1099Eligible => _dto.Is1099Eligible;
    public bool HasTaxId => _dto.HasTaxId;
    public bool NeedsTaxId => _dto.NeedsTaxId;
    public Domain.Vendors.TaxIdType? TaxIdType => _dto.TaxIdType;
    public string? MaskedTaxId => _dto.MaskedTaxId;
    public decimal YtdPayments => _dto.YtdPayments;
    public bool Requires1099 => _dto.Requires1099;
    public DateOnly? LastPaymentDate => _dto.LastPaymentDate;

    /// <summary>
    /// Whether the vendor has any payments.
    /// </summary>
    public bool HasPayments => YtdPayments > 0;

    /// <summary>
    /// Whether the vendor has an email address.
    /// </summary>
    public bool HasEmail => !string.IsNullOrEmpty(Email);

    /// <summary>
    /// Whether the vendor has a phone number.
    /// </summary>
    public bool HasPhone => !string.IsNullOrEmpty(Phone);

    /// <summary>
    /// Whether the vendor has a contact name.
    /// </summary>
    public bool HasContactName => !string.IsNullOrEmpty(ContactName);

    /// <summary>
    /// Display text for 1099 status.
    /// </summary>
    public string Status1099
    {
        get
        {
            // Ineligibility is checked first, so an ineligible vendor shows this text even when
            // the DTO reports Requires1099 or NeedsTaxId.
            if (!Is1099Eligible)
                return "Not 1099 eligible";
            if (Requires1099)
                return NeedsTaxId ? "1099 Required - Missing Tax ID" : "1099 Required";
            // Reached only when the vendor is eligible and Requires1099 is false; zero or negative
            // YTD payments both show "No payments".
            if (YtdPayments <= 0)
                return "No payments";
            // The $600 wording is fixed text; the threshold itself is not computed here and comes
            // in through the DTO's Requires1099 flag.
            return "Under $600 threshold";
        }
    }

    /// <summary>
    /// Status color for UI display (Green, Orange, Red, Gray).
    /// </summary>
    public string Status1099Color
    {
        get
        {
            if (!Is1099Eligible)
                return "Gray";
            // Must come before the plain Requires1099 check, or a vendor missing a tax ID would
            // show Red instead of Orange.
            if (Requires1099 && NeedsTaxId)
                return "Orange";
            if (Requires1099)
                return "Red";
            // Eligible vendors with no 1099 requirement are Green whether or not they have
            // payments, unlike Status1099, which tells those two cases apart.
            return "Green";
        }
    }

    /// <summary>
    /// Gets the initials for the avatar display.
    /// </summary>
    public string Initials
    {
        get
        {
            // RemoveEmptyEntries keeps repeated or edge spaces from producing empty parts, so
            // indexing [0] below cannot fail on an empty part.
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Uses the first letters of the first two words only, e.g. "acme tool supply" gives
            // "AT".
            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
            // A single word gives its first two characters, e.g. "globex" gives "GL".
            if (parts.Length == 1 && parts[0].Length >= 2)
                return parts[0][..2].ToUpperInvariant();
            if (parts.Length == 1)
                return parts[0][0].ToString().ToUpperInvariant();
            // An empty or all-space name has no parts, so this fallback is shown.
            return "?";
        }
    }

    public VendorItemViewModel(VendorListItemDto dto)
    {
        _dto = dto;
    }

    /// <summary>
    /// Gets the underlying DTO.
    /// </summary>
    public VendorListItemDto GetDto() => _dto;

    [RelayCommand]
    private void Select()
    {
        OnSelected?.Invoke(this);
    }

    [RelayCommand]
    private void Edit()
    {
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Deactivate()
    {
        OnDeactivateRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Reactivate()
    {
        OnReactivateRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }
}

/// <summary>
/// View model for vendor picker item in ComboBox.
/// </summary>
public class VendorPickerItemViewModel
{
    public Guid Id { get; }
    public string Name { get; }
    public bool Is1099Eligible { get; }
    public string? Summary { get; }

    public VendorPickerItemViewModel(Guid id, string name, bool is1099Eligible, string? summary)
    {
        Id = id;
        Name = name;
        Is1099Eligible = is1099Eligible;
        Summary = summary;
    }

    public VendorPickerItemViewModel(VendorLookupDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        Is1099Eligible = dto.Is1099Eligible;
        // Lookup entries get a summary only when eligible; otherwise it stays null.
        Summary = dto.Is1099Eligible ? "1099 Eligible" : null;
    }
}
