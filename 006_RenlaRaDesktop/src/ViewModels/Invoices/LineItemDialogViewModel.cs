/*
 * View model for a dialog that adds or edits one invoice line item. InitializeAsync loads the
 * service and category lookups in parallel through the mediator. A service chosen from the typed
 * search or the lists fills in the description, rate, unit, category and tax flag, or the user can
 * enter those values by hand. Property-change hooks revalidate fields and refresh the computed
 * amount. Save writes the fields into the item given to LoadForEdit, or into a new item when none
 * was given, and passes it to OnSaved.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Queries.GetServiceById;
using RenlaRa.Application.Services.Queries.GetServiceLookup;
using RenlaRa.Application.Services.Queries.SearchServices;
using RenlaRa.Desktop.Controls;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class LineItemDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set only by LoadForEdit; while it is null, Save creates a new line item. IsEditing and Title
    /// are computed from it.
    /// </summary>
    private InvoiceLineItemViewModel? _editingItem;

    /// <summary>
    /// Host-supplied callbacks: Save passes the filled item to OnSaved and Cancel invokes
    /// OnCancelled; when unset, nothing is notified.
    /// </summary>
    public Action<InvoiceLineItemViewModel>? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    public bool IsEditing => _editingItem != null;
    public string Title => IsEditing ? "Edit Line Item" : "Add Line Item";

    public ObservableCollection<ServiceLookupItem> RecentServices { get; } = [];
    public ObservableCollection<ServiceLookupItem> AllServices { get; } = [];
    /// <summary>
    /// Filled by SearchServicesAsync and emptied when the search text becomes blank or a service is
    /// selected.
    /// </summary>
    public ObservableCollection<ServiceLookupItem> FilteredServices { get; } = [];
    public ObservableCollection<CategoryLookupItem> Categories { get; } = [];
    /// <summary>
    /// Built alongside Categories in the same order, and both start with a null-id "No category"
    /// entry.
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = [];

    public bool HasServices => AllServices.Count > 0;
    public bool HasRecentServices => RecentServices.Count > 0;

    [ObservableProperty]
    private bool _useService = true;

    [ObservableProperty]
    private Guid? _selectedServiceId;

    [ObservableProperty]
    private string? _selectedServiceName;

    [ObservableProperty]
    private string _serviceSearchText = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string? _details;

    [ObservableProperty]
    private decimal _quantity = 1;

    [ObservableProperty]
    private string? _unitLabel;

    [ObservableProperty]
    private decimal _rate;

    [ObservableProperty]
    private Guid? _categoryId;

    [ObservableProperty]
    private bool _isTaxable = true;

    public bool ShowSearchResults => !string.IsNullOrWhiteSpace(ServiceSearchText);

    /// <summary>
    /// Computed on each read, e.g. Quantity 2.5 and Rate 40 give 100; the Quantity and Rate change
    /// hooks raise its notifications, and "C" formats with the current culture's currency.
    /// </summary>
    public decimal Amount => Quantity * Rate;
    public string FormattedAmount => Amount.ToString("C");
    public string FormattedRate => Rate.ToString("C");

    /// <summary>
    /// The blank-description check is needed because DescriptionError starts null, so a fresh
    /// dialog with an empty description is still invalid before any validation has run.
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty(DescriptionError) &&
                          string.IsNullOrEmpty(QuantityError) &&
                          string.IsNullOrEmpty(RateError) &&
                          !string.IsNullOrWhiteSpace(Description);

    public bool HasSelectedService => SelectedServiceId.HasValue;

    [ObservableProperty]
    private string? _descriptionError;

    [ObservableProperty]
    private string? _quantityError;

    [ObservableProperty]
    private string? _rateError;

    public LineItemDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    [RelayCommand]
    public async Task InitializeAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Both loaders catch their own exceptions, so a failed lookup does not reach this
            // catch or set an error.
            await Task.WhenAll(
                LoadServicesAsync(),
                LoadCategoriesAsync());
        }
        catch (Exception ex)
        {
            SetError("Failed to initialize: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task LoadServicesAsync()
    {
        try
        {
            var query = new GetServiceLookupQuery(true, true, 5);
            var result = await _mediator.Send(query);

            // Clearing before refilling keeps repeated initialization from duplicating entries.
            RecentServices.Clear();
            foreach (var s in result.RecentServices)
                RecentServices.Add(CreateLookupItem(s));

            AllServices.Clear();
            foreach (var s in result.AllServices)
                AllServices.Add(CreateLookupItem(s));

            // HasServices and HasRecentServices are computed from collection counts, so they need
            // these manual notifications after the refill.
            OnPropertyChanged(nameof(HasServices));
            OnPropertyChanged(nameof(HasRecentServices));
        }
        catch
        {
            // Services may not be available
        }
    }

    private async Task LoadCategoriesAsync()
    {
        try
        {
            var query = new GetCategoryLookupQuery(true, false);
            var categories = await _mediator.Send(query);

            Categories.Clear();
            CategoryItems.Clear();
            // The null-id entry lets a line item without a CategoryId match a selectable entry.
            Categories.Add(new CategoryLookupItem(null, "No category"));
            CategoryItems.Add(new CategoryLookupItemWrapper(null, "No category", ""));
            
            foreach (var c in categories)
            {
                Categories.Add(new CategoryLookupItem(c.Id, c.Name));
                CategoryItems.Add(new CategoryLookupItemWrapper(c.Id, c.Name, "Income"));
            }
        }
        catch
        {
            // Categories may not be available
        }
    }

    private ServiceLookupItem CreateLookupItem(ServiceLookupDto dto) => new(
        dto.Id,
        dto.Name,
        dto.DefaultRate,
        dto.RateType,
        dto.FormattedRate);

    public void LoadForEdit(InvoiceLineItemViewModel lineItem)
    {
        _editingItem = lineItem;

        // Raised by hand because _editingItem is a plain field that the generated notifications do
        // not cover.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        // These go through the generated setters, so the Description, Quantity and Rate hooks
        // validate the loaded values.
        SelectedServiceId = lineItem.ServiceId;
        SelectedServiceName = lineItem.ServiceName;
        Description = lineItem.Description;
        Details = lineItem.Details;
        Quantity = lineItem.Quantity;
        UnitLabel = lineItem.UnitLabel;
        Rate = lineItem.Rate;
        CategoryId = lineItem.CategoryId;
        IsTaxable = lineItem.IsTaxable;
        // Set last: when the item has no service this becomes false, and the change hook clears
        // the service fields.
        UseService = lineItem.ServiceId.HasValue;
    }

    public async Task LoadFromServiceAsync(Guid serviceId)
    {
        IsLoading = true;
        try
        {
            var query = new GetServiceByIdQuery(serviceId);
            var service = await _mediator.Send(query);

            // A null result leaves every field as it was and sets no error.
            if (service != null)
            {
                SelectedServiceId = service.Id;
                SelectedServiceName = service.Name;
                // The service name replaces any typed description, while Quantity and Details keep
                // their current values.
                Description = service.Name;
                Rate = service.DefaultRate;
                UnitLabel = service.EffectiveUnitLabel;
                CategoryId = service.DefaultCategoryId;
                IsTaxable = service.IsTaxable;
                UseService = true;
            }
        }
        catch (Exception ex)
        {
            SetError("Failed to load service: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    partial void OnUseServiceChanged(bool value)
    {
        // Turning the service option off discards the selection; turning it back on does not
        // restore it.
        if (!value)
        {
            SelectedServiceId = null;
            SelectedServiceName = null;
        }

        OnPropertyChanged(nameof(HasSelectedService));
    }

    partial void OnServiceSearchTextChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            FilteredServices.Clear();
        }
        else
        {
            // Fire-and-forget, one search per keystroke. Results of a query whose text is no
            // longer current are dropped, and each search clears the list before it fills it.
            _ = SearchServicesAsync();
        }

        // ShowSearchResults is computed from the text, so it is notified on every change,
        // including the blank case.
        OnPropertyChanged(nameof(ShowSearchResults));
    }

    partial void OnDescriptionChanged(string value)
    {
        ValidateDescription();
    }

    partial void OnQuantityChanged(decimal value)
    {
        ValidateQuantity();
        OnPropertyChanged(nameof(Amount));
        OnPropertyChanged(nameof(FormattedAmount));
    }

    partial void OnRateChanged(decimal value)
    {
        ValidateRate();
        OnPropertyChanged(nameof(Amount));
        OnPropertyChanged(nameof(FormattedAmount));
        OnPropertyChanged(nameof(FormattedRate));
    }

    private async Task SearchServicesAsync()
    {
        try
        {
            // The text is captured before the await and compared afterwards: if "ab" is still
            // searching when the text becomes "abc", the "ab" results are discarded.
            var searchText = ServiceSearchText;
            var query = new SearchServicesQuery(searchText, true);
            var results = await _mediator.Send(query);
            if (searchText != ServiceSearchText)
                return;

            FilteredServices.Clear();
            foreach (var s in results)
            {
                FilteredServices.Add(new ServiceLookupItem(
                    s.Id,
                    s.Name,
                    s.DefaultRate,
                    s.RateType,
                    s.FormattedRate));
            }
        }
        catch
        {
            // Search failed
        }
    }

    [RelayCommand]
    public async Task SelectServiceAsync(ServiceLookupItem service)
    {
        // Clearing the search text afterwards also makes any search still in flight discard its
        // results, because its captured text no longer matches.
        await LoadFromServiceAsync(service.Id);
        ServiceSearchText = string.Empty;
        FilteredServices.Clear();
    }

    [RelayCommand]
    private void ClearService()
    {
        // Quantity, Details, IsTaxable and UseService are kept; emptying Description runs
        // validation, so the required-description error appears.
        SelectedServiceId = null;
        SelectedServiceName = null;
        Description = string.Empty;
        Rate = 0;
        UnitLabel = null;
        CategoryId = null;

        OnPropertyChanged(nameof(HasSelectedService));
    }

    private void ValidateDescription()
    {
        if (string.IsNullOrWhiteSpace(Description))
        {
            // Whitespace-only text counts as missing, and the 500 limit counts the whole string,
            // surrounding spaces included.
            DescriptionError = "Description is required";
        }
        else if (Description.Length > 500)
        {
            DescriptionError = "Description cannot exceed 500 characters";
        }
        else
        {
            DescriptionError = null;
        }

        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateQuantity()
    {
        // Zero and negative quantities are rejected, whereas a zero rate passes ValidateRate.
        if (Quantity <= 0)
        {
            QuantityError = "Quantity must be greater than zero";
        }
        else
        {
            QuantityError = null;
        }

        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateRate()
    {
        if (Rate < 0)
        {
            RateError = "Rate cannot be negative";
        }
        else
        {
            RateError = null;
        }

        OnPropertyChanged(nameof(IsValid));
    }

    [RelayCommand]
    private void Save()
    {
        // All validators run here because fields that were never edited still have null errors;
        // saving an untouched dialog therefore shows the description error.
        ValidateDescription();
        ValidateQuantity();
        ValidateRate();

        if (!IsValid)
        {
            return;
        }

        // When editing, the item passed to LoadForEdit is changed in place rather than copied.
        var lineItem = _editingItem ?? new InvoiceLineItemViewModel();

        // With the service option off, the service id and name are stored as null.
        lineItem.ServiceId = UseService ? SelectedServiceId : null;
        lineItem.ServiceName = UseService ? SelectedServiceName : null;
        lineItem.Description = Description;
        lineItem.Details = Details;
        lineItem.Quantity = Quantity;
        lineItem.UnitLabel = UnitLabel;
        lineItem.Rate = Rate;
        lineItem.CategoryId = CategoryId;
        lineItem.IsTaxable = IsTaxable;

        OnSaved?.Invoke(lineItem);
    }

    [RelayCommand]
    private void Cancel()
    {
        // Nothing is reset, so the entered values remain on this instance after cancelling.
        OnCancelled?.Invoke();
    }
}
