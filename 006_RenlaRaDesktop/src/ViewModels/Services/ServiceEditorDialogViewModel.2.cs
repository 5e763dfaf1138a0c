/*
 * Holds the editable fields of a service form and keeps per-field validation in step with them.
 * One constructor seeds the fields from an existing ServiceDetail, and the other uses defaults for
 * a new service. Each constructor then calls the name, code and rate change handlers directly.
 * Each handler writes an error message, sets a private valid flag from whether a message remains,
 * and raises IsValid, which requires all three flags. Rate text and rate type changes also raise
 * the computed RatePreview, and rate type changes raise UnitLabelPlaceholder, because neither has
 * a backing field that would notify on its own.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Services.Queries;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Services;

namespace RenlaRa.Desktop.ViewModels.Services;

/// <summary>
/// Represents a rate type option for the dropdown.
/// </summary>
public class RateTypeOption
{
    public RateType Value { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// ViewModel for the service detail/edit dialog.
/// </summary>
public partial class ServiceEditorDialogViewModel : ObservableObject
{
    /// <summary>
    /// Guid.Empty marks a service that has not been saved yet, and IsEditing tests for exactly that
    /// value.
    /// </summary>
    private readonly Guid _serviceId;

    /// <summary>
    /// These flags start false and are written only by their matching change handler.
    /// </summary>
    private bool _isNameValid;
    private bool _isCodeValid;
    private bool _isRateValid;

    // ========================================================================
    // Rate Type Options
    // ========================================================================

    public IReadOnlyList<RateTypeOption> RateTypeOptions { get; } =
    [
        new RateTypeOption { Value = RateType.PerHour, Name = "$/hr", Description = "Per Hour" },
        new RateTypeOption { Value = RateType.PerAmount, Name = "$", Description = "Per Amount" },
        new RateTypeOption { Value = RateType.PerUnit, Name = "Unit", Description = "Per Unit" },
        new RateTypeOption { Value = RateType.Rate, Name = "%", Description = "Percentage Rate" },
    ];

    // ========================================================================
    // Observable Properties
    // ========================================================================

    [ObservableProperty]
    private string? _name;

    [ObservableProperty]
    private string? _nameError;

    [ObservableProperty]
    private string? _code;

    [ObservableProperty]
    private string? _codeError;

    [ObservableProperty]
    private string? _description;

    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; }

    [ObservableProperty]
    private Guid? _defaultCategoryId;

    [ObservableProperty]
    private RateType _rateType = RateType.PerHour;

    [ObservableProperty]
    private string? _rateText;

    [ObservableProperty]
    private string? _rateError;

    /// <summary>
    /// This placeholder is computed from RateType, so the view only sees a new value when
    /// OnRateTypeChanged raises its name.
    /// </summary>
    public string UnitLabelPlaceholder => RateType switch
    {
        RateType.PerHour => "/ hr",
        RateType.PerAmount => "/ $$",
        RateType.PerUnit => "per",
        RateType.Rate => "%",
        _ => "per"
    };

    [ObservableProperty]
    private string? _unitLabel;

    public string RatePreview
    {
        get
        {
            // The preview uses the same parse and the same positive check as rate validation, so
            // invalid text shows no preview. Parsing uses the current culture. For example,
            // "40.25" gives "$40/hr" as PerHour, because N0 drops the decimals, and "7.5" gives
            // "$7.50 each" as PerUnit and "7.5%" as Rate.
            if (!decimal.TryParse(RateText, out var rate) || rate <= 0)
                return string.Empty;
            return RateType switch
            {
                RateType.PerHour => $"${rate:N0}/hr",
                RateType.PerAmount => $"${rate:N2}/amount",
                RateType.PerUnit => $"${rate:N2} each",
                RateType.Rate => $"{rate:N1}%",
                _ => $"${rate:N2}"
            };
        }
    }

    [ObservableProperty]
    private bool _isTaxable;

    [ObservableProperty]
    private bool _isActive;

    public bool IsEditing => _serviceId != Guid.Empty;

    [ObservableProperty]
    private int _sortOrder;

    public IAsyncRelayCommand? SaveCommand { get; }

    // ========================================================================
    // This object indicates if the dialog is currently valid for saving
    // ========================================================================

    public bool IsValid => _isNameValid && _isCodeValid && _isRateValid;

    // ========================================================================
    // Life Cycle - constructor and event handlers
    // ========================================================================

    /// <summary>
    /// Creates a ViewModel for editing an existing service.
    /// </summary>
    public ServiceEditorDialogViewModel(ServiceDetail service, IEnumerable<CategoryLookupItemWrapper> categories)
    {
        _serviceId = service.Id;

        // Initialize observables with Existing data
        Name = service.Name;
        Code = service.Code;
        Description = service.Description;
        CategoryItems = new ObservableCollection<CategoryLookupItemWrapper>(categories);
        DefaultCategoryId = service.DefaultCategoryId;
        RateType = service.RateType;
        RateText = service.Rate.ToString();
        UnitLabel = service.UnitLabel;
        IsTaxable = service.IsTaxable;
        IsActive = service.IsActive;
        SortOrder = service.SortOrder;

        // Validate on Load
        OnNameChanged(Name);
        // The handlers are called explicitly because generated setters run them only when a value
        // changes. A null name, code or rate would otherwise leave its flag false with no message
        // shown.
        OnCodeChanged(Code);
        OnRateTextChanged(RateText);
    }

    /// <summary>
    /// Creates a ViewModel for adding a new service.
    /// </summary>
    public ServiceEditorDialogViewModel(IEnumerable<CategoryLookupItemWrapper> categories)
    {
        // An empty id makes IsEditing false, which marks this dialog as adding a new service.
        _serviceId = Guid.Empty;
        CategoryItems = new ObservableCollection<CategoryLookupItemWrapper>(categories);
        RateType = RateType.PerHour;
        IsActive = true;

        // Validate on Load
        OnNameChanged(Name);
        // Name, Code and RateText are still null here, so the setters never fired. These calls
        // show the required-field messages and keep IsValid false until the user types.
        OnCodeChanged(Code);
        OnRateTextChanged(RateText);
    }

    partial void OnNameChanged(string? value)
    {
        // Whitespace-only input counts as missing. The length check counts the raw string, so 201
        // characters fails even if some of them are spaces.
        NameError = string.IsNullOrWhiteSpace(value)
            ? "Service name is required"
            : value.Length > 200
                ? "Name must be 200 characters or less"
                : null;

        // The field is valid only when the handler left no error message, and IsValid is raised so
        // bound save controls re-evaluate.
        _isNameValid = string.IsNullOrWhiteSpace(NameError);
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnCodeChanged(string? value)
    {
        // Clearing first stops an earlier message from lingering once the value becomes
        // acceptable.
        CodeError = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            CodeError = "Service code is required";
        }
        else if (value.Length > 50)
        {
            CodeError = "Code must be 50 characters or less";
        }

        _isCodeValid = string.IsNullOrWhiteSpace(CodeError);
        OnPropertyChanged(nameof(IsValid));
    }

    partial void OnRateTextChanged(string? value)
    {
        RateError = null;

        if (string.IsNullOrWhiteSpace(value))
        {
            RateError = "Rate is required";
        }
        else if (!decimal.TryParse(value, out var rate) || rate <= 0)
        {
            // Unparsable text and values of zero or less share this message, so "abc", "0" and
            // "-3" all fail here.
            RateError = "Rate must be greater than 0";
        }

        _isRateValid = string.IsNullOrWhiteSpace(RateError);
        OnPropertyChanged(nameof(IsValid));
        // RatePreview is derived from RateText, so it must be re-announced on every edit.
        OnPropertyChanged(nameof(RatePreview));
    }

    partial void OnRateTypeChanged(RateType value)
    {
        // Both values depend on RateType but have no setter of their own, so they need these
        // explicit notifications.
        OnPropertyChanged(nameof(UnitLabelPlaceholder));
        OnPropertyChanged(nameof(RatePreview));
    }
}
