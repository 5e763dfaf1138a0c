/*
 * Wraps one customer list entry for display, exposing its fields read-only and deriving flags and
 * initials from them. Each command only passes this item to whichever callback the owner assigned,
 * so an unset callback turns that command into a no-op. Only the selection flag can change,
 * because the wrapped record is fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Desktop.ViewModels.Customers;

public partial class CustomerItemViewModel : ViewModelBase
{
    private readonly CustomerListItemDto _dto;
    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// The owning view model sets these after construction, and each one receives this item.
    /// </summary>
    public Action<CustomerItemViewModel>? OnSelected { get; set; }
    public Action<CustomerItemViewModel>? OnEditRequested { get; set; }
    public Action<CustomerItemViewModel>? OnDeactivateRequested { get; set; }
    public Action<CustomerItemViewModel>? OnReactivateRequested { get; set; }
    public Action<CustomerItemViewModel>? OnDeleteRequested { get; set; }

    public Guid Id => _dto.Id;
    public string Name => _dto.Name;
    public string? ContactName => _dto.ContactName;
    public string? Email => _dto.Email;
    public string? Phone => _dto.Phone;
    public string? Summary => _dto.Summary;
    public bool IsActive => _dto.IsActive;
    public decimal OutstandingBalance => _dto.OutstandingBalance;
    /// <summary>
    /// Zero and negative balances both count as having no outstanding balance.
    /// </summary>
    public bool HasOutstandingBalance => OutstandingBalance > 0;
    public DateOnly? LastInvoiceDate => _dto.LastInvoiceDate;
    public bool HasEmail => !string.IsNullOrEmpty(Email);
    public bool HasPhone => !string.IsNullOrEmpty(Phone);
    public bool HasContactName => !string.IsNullOrEmpty(ContactName);

    public string Initials
    {
        get
        {
            // Examples: "ada lovelace" gives "AL", "Acme" gives "AC", "X" gives "X", and an empty
            // or blank name gives "?".
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2) return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
            if (parts.Length == 1 && parts[0].Length >= 2) return parts[0][..2].ToUpperInvariant();
            return parts.Length == 1 ? parts[0][0].ToString().ToUpperInvariant() : "?";
        }
    }

    public CustomerItemViewModel(CustomerListItemDto dto)
    {
        _dto = dto;
    }

    public CustomerListItemDto GetDto() => _dto;

    /// <summary>
    /// The toolkit generates a SelectCommand property from this method, and likewise for the
    /// methods below.
    /// </summary>
    [RelayCommand] private void Select() => OnSelected?.Invoke(this);
    [RelayCommand] private void Edit() => OnEditRequested?.Invoke(this);
    [RelayCommand] private void Deactivate() => OnDeactivateRequested?.Invoke(this);
    [RelayCommand] private void Reactivate() => OnReactivateRequested?.Invoke(this);
    [RelayCommand] private void Delete() => OnDeleteRequested?.Invoke(this);
}
