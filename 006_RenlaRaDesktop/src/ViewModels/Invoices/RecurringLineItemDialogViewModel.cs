/*
 * View model for a dialog that adds, edits or renews one recurring invoice line item, talking to
 * the application layer only through the mediator. InitializeAsync fills the service and category
 * lookups concurrently. LoadForEdit or LoadForRenew then copies an existing item into the
 * observable fields, and picking a service fills them from that service's defaults. Generated
 * change hooks rerun validation and raise notifications for computed members such as Amount and
 * IsValid. Save validates, writes the fields back to the edited item or a new one, lets
 * Installment apply its settings, and hands the result to OnRenewSaved or OnSaved.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Queries.GetServiceById;
using RenlaRa.Application.Services.Queries.GetServiceLookup;
using RenlaRa.Application.Services.Queries.SearchServices;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class RecurringLineItemDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set by LoadForEdit. When it is set, Save writes into this same instance instead of creating
    /// a new one, and IsEditing and Title are derived from it.
    /// </summary>
    private RecurringInvoiceLineItemViewModel? _editingItem;

    /// <summary>
    /// Turning this off clears the selected service in OnUseServiceChanged. Save keeps the service
    /// id and name only while it is true.
    /// </summary>
    [ObservableProperty]
    private bool _useService = true;

    [ObservableProperty]
    private string _serviceSearchText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedService))]
    private Guid? _selectedServiceId;

    [ObservableProperty]
    private string? _selectedServiceName;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string? _details;

    /// <summary>
    /// Starts at 1 while Rate starts at 0, so Amount begins at 0.
    /// </summary>
    [ObservableProperty]
    private decimal _quantity = 1;

    [ObservableProperty]
    private string? _unitLabel;

    [ObservableProperty]
    private decimal _rate;

    /// <summary>
    /// Kept in step with SelectedCategory in both directions: the SelectedCategory setter writes
    /// here, and OnCategoryIdChanged maps a new id back to a Categories entry.
    /// </summary>
    [ObservableProperty]
    private Guid? _categoryId;

    [ObservableProperty]
    private bool _isTaxable = true;

    /// <summary>
    /// These three errors are filled only by the Validate methods. Until one of them runs they stay
    /// null, so IsValid then depends only on Description being non-blank.
    /// </summary>
    [ObservableProperty]
    private string? _descriptionError;

    [ObservableProperty]
    private string? _quantityError;

    [ObservableProperty]
    private string? _rateError;

    /// <summary>
    /// Installment billing configuration for this line item.
    /// </summary>
    public InstallmentSettingsViewModel Installment { get; } = new();

    /// <summary>
    /// RecentServices and AllServices come from LoadServicesAsync, while FilteredServices holds the
    /// results of the current search text.
    /// </summary>
    public ObservableCollection<ServiceLookupItem> RecentServices { get; } = [];
    public ObservableCollection<ServiceLookupItem> AllServices { get; } = [];
    public ObservableCollection<ServiceLookupItem> FilteredServices { get; } = [];
    public ObservableCollection<CategoryLookupItem> Categories { get; } = [];

    public RecurringLineItemDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;

        // Reacts only to IsEnabled. Enabling installments forces UseService off, which clears the
        // selected service. IsValid is re-announced because installment mode ignores the quantity
        // and rate errors.
        Installment.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(InstallmentSettingsViewModel.IsEnabled))
            {
                return;
            }

            if (Installment.IsEnabled)
            {
                UseService = false;
            }

            OnPropertyChanged(nameof(IsValid));
        };
    }

    public Action<RecurringInvoiceLineItemViewModel>? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }
    public Action<RecurringInvoiceLineItemViewModel>? OnRenewSaved { get; set; }

    public bool IsEditing => _editingItem != null;
    /// <summary>
    /// Renew mode wins over edit or add. LoadForRenew raises Title again after BeginRenew, because
    /// LoadForEdit raised it before renew mode was on.
    /// </summary>
    public string Title => Installment.IsRenewMode
        ? "Renew Installment Billing"
        : (IsEditing ? "Edit Line Item" : "Add Line Item");

    public bool HasServices => AllServices.Count > 0;
    public bool HasRecentServices => RecentServices.Count > 0;
    public bool ShowSearchResults => !string.IsNullOrWhiteSpace(ServiceSearchText);

    public CategoryLookupItem? SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            if (SetProperty(ref _selectedCategory, value))
            {
                CategoryId = value?.Id;
            }
        }
    }

    /// <summary>
    /// Example: Quantity 2.5 and Rate 40 give 100. The "C" format uses the current culture's
    /// currency.
    /// </summary>
    public decimal Amount => Quantity * Rate;
    public string FormattedAmount => Amount.ToString("C");
    public string FormattedRate => Rate.ToString("C");

    /// <summary>
    /// Example: Description "Hosting" with QuantityError set is invalid while installments are off.
    /// Enabling installments makes it valid, because the quantity and rate errors are then skipped.
    /// </summary>
    public bool IsValid => (Installment.IsEnabled || (string.IsNullOrEmpty(QuantityError) && string.IsNullOrEmpty(RateError)))
                           && string.IsNullOrEmpty(DescriptionError)
                           && !string.IsNullOrWhiteSpace(Description);

    public bool HasSelectedService => SelectedServiceId.HasValue;

    private CategoryLookupItem? _selectedCategory;

    [RelayCommand]
    public async Task InitializeAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Each loader catches its own exceptions, so a failed lookup leaves its collections
            // unfilled or partly filled without setting an error.
            await Task.WhenAll(
                LoadServicesAsync(),
                LoadCategoriesAsync()
            );
        }
        catch (Exception ex)
        {
            SetError($"Failed to initialize: {ex.Message}");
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
            // Includes inactive services and asks for the five most recently used.
            // SearchServicesAsync, by contrast, searches active services only.
            var query = new GetServiceLookupQuery(ActiveOnly: false, IncludeRecentlyUsed: true, RecentCount: 5);
            var result = await _mediator.Send(query);

            // Clearing first means calling InitializeAsync again does not duplicate entries. The
            // Has* flags are computed, so they are raised by hand afterwards.
            RecentServices.Clear();
            foreach (var service in result.RecentServices)
            {
                RecentServices.Add(CreateLookupItem(service));
            }

            AllServices.Clear();
            foreach (var service in result.AllServices)
            {
                AllServices.Add(CreateLookupItem(service));
            }

            OnPropertyChanged(nameof(HasServices));
            OnPropertyChanged(nameof(HasRecentServices));
        }
        catch
        {
            // Silently fail - services are optional
        }
    }

    private async Task LoadCategoriesAsync()
    {
        try
        {
            var query = new GetCategoryLookupQuery(IncomeOnly: true, ExpenseOnly: false);
            var categories = await _mediator.Send(query);

            Categories.Clear();
            // A null-id entry goes first so OnCategoryIdChanged can map a null CategoryId to a
            // visible choice.
            Categories.Add(new CategoryLookupItem(null, "No category"));
            foreach (var cat in categories)
            {
                Categories.Add(new CategoryLookupItem(cat.Id, cat.Name));
            }
        }
        catch
        {
            // Silently fail
        }
    }

    private ServiceLookupItem CreateLookupItem(ServiceLookupDto dto)
    {
        return new ServiceLookupItem(dto.Id, dto.Name, dto.DefaultRate, dto.RateType, dto.FormattedRate);
    }

    public void LoadForEdit(RecurringInvoiceLineItemViewModel lineItem)
    {
        _editingItem = lineItem;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        // Setting Description here triggers OnDescriptionChanged, which copies the text into
        // Installment and validates it before Installment.Load runs.
        SelectedServiceId = lineItem.ServiceId;
        SelectedServiceName = lineItem.ServiceName;
        Description = lineItem.Description;
        Details = lineItem.Details;
        Quantity = lineItem.Quantity;
        UnitLabel = lineItem.UnitLabel;
        Rate = lineItem.Rate;
        CategoryId = lineItem.CategoryId;
        IsTaxable = lineItem.IsTaxable;
        // When the item has no ServiceId this sets UseService to false, and the hook's clearing of
        // the service fields finds them already null.
        UseService = lineItem.ServiceId.HasValue;
        Installment.Load(lineItem);
    }

    public void LoadForRenew(RecurringInvoiceLineItemViewModel lineItem)
    {
        LoadForEdit(lineItem);
        Installment.BeginRenew();
        OnPropertyChanged(nameof(Title));
    }

    public async Task LoadFromServiceAsync(Guid serviceId)
    {
        IsLoading = true;
        try
        {
            var query = new GetServiceByIdQuery(serviceId);
            var service = await _mediator.Send(query);
            // A null result leaves every field unchanged. A found service overwrites Description
            // with its name but leaves Quantity and Details as they are.
            if (service != null)
            {
                SelectedServiceId = service.Id;
                SelectedServiceName = service.Name;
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
            SetError($"Failed to load service: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SearchServicesAsync()
    {
        try
        {
            // The text is captured before the await and compared afterwards, so stale results are
            // dropped. Example: if the query for "we" finishes after the text became "web", its
            // results are discarded.
            var searchText = ServiceSearchText;
            var query = new SearchServicesQuery(searchText, ActiveOnly: true);
            var results = await _mediator.Send(query);
            if (searchText != ServiceSearchText)
                return;

            FilteredServices.Clear();
            foreach (var service in results)
            {
                FilteredServices.Add(new ServiceLookupItem(
                    service.Id, service.Name, service.DefaultRate, service.RateType, service.FormattedRate));
            }
        }
        catch
        {
            // Silently fail
        }
    }

    [RelayCommand]
    public async Task SelectServiceAsync(ServiceLookupItem service)
    {
        await LoadFromServiceAsync(service.Id);
        // Emptying the search text also runs OnServiceSearchTextChanged, which clears
        // FilteredServices and raises ShowSearchResults.
        ServiceSearchText = string.Empty;
        FilteredServices.Clear();
    }

    [RelayCommand]
    private void ClearService()
    {
        // Quantity, Details and IsTaxable are kept. Emptying Description makes
        // OnDescriptionChanged set the "required" error, so the dialog is invalid until a new
        // description is typed.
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
        // Whitespace-only text is caught here before the length check, so the 500-character limit
        // applies only to non-blank text.
        if (string.IsNullOrWhiteSpace(Description))
        {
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
        // Zero is rejected for quantity, while ValidateRate still accepts a zero rate.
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
        // All three validators run so that untouched fields show their errors too. An installment
        // error is reported through SetError and stops the save before IsValid is checked.
        ValidateDescription();
        ValidateQuantity();
        ValidateRate();

        var installmentError = Installment.Validate();
        if (installmentError != null)
        {
            SetError(installmentError);
            return;
        }

        if (!IsValid)
        {
            return;
        }

        // Editing changes the caller's instance in place, and a new item is created otherwise.
        var lineItem = _editingItem ?? new RecurringInvoiceLineItemViewModel();

        // With UseService off the service link is dropped, even if ids are still set.
        lineItem.ServiceId = UseService ? SelectedServiceId : null;
        lineItem.ServiceName = UseService ? SelectedServiceName : null;
        lineItem.Description = Description;
        lineItem.Details = Details;
        lineItem.Quantity = Quantity;
        lineItem.UnitLabel = UnitLabel;
        lineItem.Rate = Rate;
        lineItem.CategoryId = CategoryId;
        lineItem.IsTaxable = IsTaxable;
        Installment.ApplyTo(lineItem);

        // A renew goes only to OnRenewSaved. If the matching callback is null, the saved item is
        // not handed anywhere.
        if (Installment.IsRenewMode)
        {
            OnRenewSaved?.Invoke(lineItem);
            return;
        }

        OnSaved?.Invoke(lineItem);
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    partial void OnUseServiceChanged(bool value)
    {
        if (!value)
        {
            SelectedServiceId = null;
            SelectedServiceName = null;
        }
        OnPropertyChanged(nameof(HasSelectedService));
    }

    partial void OnServiceSearchTextChanged(string value)
    {
        // Blank or whitespace text clears the results without running a query.
        if (string.IsNullOrWhiteSpace(value))
        {
            FilteredServices.Clear();
            OnPropertyChanged(nameof(ShowSearchResults));
            return;
        }

        // Fire-and-forget search; results of a query whose text is no longer current are dropped.
        _ = SearchServicesAsync();
        OnPropertyChanged(nameof(ShowSearchResults));
    }

    partial void OnDescriptionChanged(string value)
    {
        Installment.Description = value;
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

    partial void OnCategoryIdChanged(Guid? value)
    {
        // The id check ends the round trip: the SelectedCategory setter updates the field and then
        // sets CategoryId, and this hook then sees equal ids and does nothing.
        if (_selectedCategory?.Id != value)
        {
            // If no entry matches the id, _selectedCategory becomes null.
            _selectedCategory = value.HasValue
                ? Categories.FirstOrDefault(c => c.Id == value)
                : Categories.FirstOrDefault(c => c.Id == null);
            OnPropertyChanged(nameof(SelectedCategory));
        }
    }
}
