/*
 * Backs a dialog that creates or edits a service record. Its fields are bound observable
 * properties, and each change reruns the matching validator and raises change notices for derived
 * display values such as RatePreview and IsValid. The constructor starts a category lookup through
 * the mediator without waiting for it. LoadForEdit stores an id, which switches the dialog into
 * edit mode, then fills the fields from a query; after that, SaveAsync sends an update command
 * instead of a create command. Success and cancellation reach the host only through the OnSaved
 * and OnCancelled callbacks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Application.Services.Commands.CreateService;
using RenlaRa.Application.Services.Commands.UpdateService;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Queries.GetServiceById;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Services;

namespace RenlaRa.Desktop.ViewModels.Services;

public partial class ServiceEditorDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Null means create mode. Only LoadForEdit sets it, and it decides both IsEditing/Title and
    /// which command SaveAsync sends.
    /// </summary>
    private Guid? _editingId;

    public ObservableCollection<CategoryLookupItem> Categories { get; } = new();
    /// <summary>
    /// Filled in step with Categories by LoadCategoriesAsync, in the same order. Every real
    /// category gets a fixed "Income" third value, and the "No category" entry gets an empty one.
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = new();

    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _description;

    [ObservableProperty]
    private decimal _rate = 0;

    [ObservableProperty]
    private RateType _rateType = RateType.Hourly;

    [ObservableProperty]
    private string? _unitLabel;

    [ObservableProperty]
    private Guid? _defaultCategoryId;

    [ObservableProperty]
    private string? _code;

    [ObservableProperty]
    private bool _isTaxable = true;

    [ObservableProperty]
    private bool _isActive = true;

    [ObservableProperty]
    private int _sortOrder = 0;

    [ObservableProperty]
    private string? _nameError;

    [ObservableProperty]
    private string? _rateError;

    [ObservableProperty]
    private string? _codeError;

    public bool IsEditing => _editingId.HasValue;

    public string Title => IsEditing ? "Edit Service" : "New Service";

    public string RateText
    {
        // Zero shows as empty text so the field starts blank; "0.##" drops trailing zeros, so
        // 12.50 shows as "12.5".
        get => Rate == 0 ? string.Empty : Rate.ToString("0.##");
        set
        {
            // Blank text resets Rate to 0. Text that fails to parse or is negative leaves Rate
            // unchanged, so "abc" or "-5" keeps the previous value.
            if (string.IsNullOrWhiteSpace(value))
            {
                Rate = 0;
            }
            else if (decimal.TryParse(value, out var parsed) && parsed >= 0)
            {
                Rate = parsed;
            }
            // Raised even when Rate did not change, so bindings re-read the getter, which returns
            // the formatted current Rate.
            OnPropertyChanged(nameof(RateText));
        }
    }

    public string EffectiveUnitLabel => string.IsNullOrWhiteSpace(UnitLabel)
        ? RateType.GetDefaultUnitLabel()
        : UnitLabel;

    /// <summary>
    /// Fixed rates omit the unit. For example, Rate 40 with Hourly and a blank UnitLabel gives
    /// "$40.00 / " followed by Hourly's default label. N2 follows the current culture, so 1234.5
    /// becomes "$1,234.50" under en-US.
    /// </summary>
    public string RatePreview => RateType == RateType.Fixed
        ? $"${Rate:N2}"
        : $"${Rate:N2} / {EffectiveUnitLabel}";

    /// <summary>
    /// Name is also checked directly because NameError stays null until Name is first changed, so a
    /// fresh dialog is still invalid.
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty(NameError)
                        && string.IsNullOrEmpty(RateError)
                        && string.IsNullOrEmpty(CodeError)
                        && !string.IsNullOrWhiteSpace(Name);

    public IReadOnlyList<RateTypeOption> RateTypeOptions { get; } = new[]
    {
        new RateTypeOption(RateType.Hourly, "Hourly", "Rate × Hours"),
        new RateTypeOption(RateType.Fixed, "Fixed Price", "Flat fee"),
        new RateTypeOption(RateType.PerUnit, "Per Unit", "Rate × Quantity"),
    };

    public string UnitLabelPlaceholder => RateType switch
    {
        RateType.Hourly => "e.g., hour",
        RateType.Fixed => "e.g., project, flat",
        RateType.PerUnit => "e.g., each, session, unit",
        _ => "unit",
    };

    public ServiceEditorDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
        // The task is discarded, so both lists stay empty until the query finishes. Any exception
        // is swallowed in LoadCategoriesAsync, leaving whatever had been added by then.
        _ = LoadCategoriesAsync();
    }

    private async Task LoadCategoriesAsync()
    {
        try
        {
            var result = await _mediator.Send(new GetCategoryLookupQuery(true, false));
            Categories.Clear();
            CategoryItems.Clear();
            // The null-id entry comes first so a null DefaultCategoryId has a selectable item.
            Categories.Add(new CategoryLookupItem(null, "No category"));
            CategoryItems.Add(new CategoryLookupItemWrapper(null, "No category", ""));
            foreach (var cat in result)
            {
                Categories.Add(new CategoryLookupItem(cat.Id, cat.Name));
                CategoryItems.Add(new CategoryLookupItemWrapper(cat.Id, cat.Name, "Income"));
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Edit mode is set before the query, so the title reads "Edit Service" even if the load fails
    /// or returns null; the fields then keep their defaults. Callers cannot await this method, so
    /// the fields fill in later.
    /// </summary>
    public async void LoadForEdit(Guid serviceId)
    {
        _editingId = serviceId;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));

        IsLoading = true;
        try
        {
            var service = await _mediator.Send(new GetServiceByIdQuery(serviceId));
            if (service != null)
            {
                // Assigning through the properties fires the On*Changed hooks, so validation runs
                // and the derived display values refresh.
                Name = service.Name;
                Description = service.Description;
                Rate = service.DefaultRate;
                RateType = service.RateType;
                // Must follow the RateType assignment, because OnRateTypeChanged may overwrite
                // UnitLabel with a default; setting UnitLabel afterwards restores the stored
                // label.
                UnitLabel = service.UnitLabel;
                DefaultCategoryId = service.DefaultCategoryId;
                Code = service.Code;
                IsTaxable = service.IsTaxable;
                IsActive = service.IsActive;
                SortOrder = service.SortOrder;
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

    partial void OnNameChanged(string value) => ValidateName();
    partial void OnRateChanged(decimal value) { ValidateRate(); OnPropertyChanged(nameof(RatePreview)); OnPropertyChanged(nameof(RateText)); }
    partial void OnRateTypeChanged(RateType value)
    {
        // Only a blank label, or one equal to any of the three defaults, is replaced. A label that
        // matches no default is kept when the type changes.
        if (string.IsNullOrWhiteSpace(UnitLabel) ||
            UnitLabel == RateType.Hourly.GetDefaultUnitLabel() ||
            UnitLabel == RateType.Fixed.GetDefaultUnitLabel() ||
            UnitLabel == RateType.PerUnit.GetDefaultUnitLabel())
        {
            UnitLabel = value.GetDefaultUnitLabel();
        }

        OnPropertyChanged(nameof(EffectiveUnitLabel));
        OnPropertyChanged(nameof(RatePreview));
        OnPropertyChanged(nameof(UnitLabelPlaceholder));
    }
    partial void OnUnitLabelChanged(string? value)
    {
        OnPropertyChanged(nameof(EffectiveUnitLabel));
        OnPropertyChanged(nameof(RatePreview));
    }
    partial void OnCodeChanged(string? value) => ValidateCode();

    private void ValidateName()
    {
        // The length limit applies to the raw text, including leading and trailing spaces.
        if (string.IsNullOrWhiteSpace(Name))
            NameError = "Service name is required";
        else if (Name.Length > 200)
            NameError = "Name cannot exceed 200 characters";
        else
            NameError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateRate()
    {
        if (Rate < 0)
            RateError = "Rate cannot be negative";
        else
            RateError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    private void ValidateCode()
    {
        // Code is optional; only a length over 50 counts as an error.
        if (!string.IsNullOrWhiteSpace(Code) && Code.Length > 50)
            CodeError = "Code cannot exceed 50 characters";
        else
            CodeError = null;
        OnPropertyChanged(nameof(IsValid));
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // All three validators run here because a property that was never changed has no error set
        // yet.
        ValidateName();
        ValidateRate();
        ValidateCode();

        if (!IsValid) return;

        IsLoading = true;
        ClearError();

        try
        {
            // The create request has no IsActive, so that flag is sent only on update.
            if (_editingId.HasValue)
            {
                var request = new UpdateServiceRequest
                {
                    Id = _editingId.Value,
                    Name = Name,
                    Description = Description,
                    Rate = Rate,
                    RateType = RateType,
                    UnitLabel = UnitLabel,
                    DefaultCategoryId = DefaultCategoryId,
                    Code = Code,
                    IsTaxable = IsTaxable,
                    IsActive = IsActive,
                    SortOrder = SortOrder
                };
                await _mediator.Send(new UpdateServiceCommand(request));
            }
            else
            {
                var request = new CreateServiceRequest
                {
                    Name = Name,
                    Description = Description,
                    Rate = Rate,
                    RateType = RateType,
                    UnitLabel = UnitLabel,
                    DefaultCategoryId = DefaultCategoryId,
                    Code = Code,
                    IsTaxable = IsTaxable,
                    SortOrder = SortOrder
                };
                await _mediator.Send(new CreateServiceCommand(request));
            }

            // Called only after the command completes without throwing. On failure the error is
            // set and the dialog stays open.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to save service: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Only signals the host; field values and edit mode are left as they are.
        OnCancelled?.Invoke();
    }
}

public record RateTypeOption(RateType Value, string Name, string Description);
