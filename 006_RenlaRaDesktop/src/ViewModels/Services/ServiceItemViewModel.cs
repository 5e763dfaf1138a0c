/*
 * Wraps one service list DTO for display in a list, passing its fields through and deriving
 * display text such as a shortened description, usage wording and an icon key from the rate type.
 * The DTO is held read-only, so IsSelected is the only state the item itself can change. Each of
 * the six commands does nothing but pass this item to a callback that the owning list assigns, and
 * a command with no callback assigned does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Desktop.ViewModels.Services;

public partial class ServiceItemViewModel : ViewModelBase
{
    private readonly ServiceListItemDto _dto;

    [ObservableProperty]
    private bool _isSelected;

    public ServiceItemViewModel(ServiceListItemDto dto)
    {
        _dto = dto;
    }

    public Guid Id => _dto.Id;
    public string Name => _dto.Name;
    public string? Description => _dto.Description;
    /// <summary>
    /// Keeps the result within 80 characters: a 100-character description becomes its first 77
    /// characters plus "...", which is 80 in total. A description of exactly 80 characters is
    /// returned unchanged, and a null or empty one becomes an empty string.
    /// </summary>
    public string? TruncatedDescription {
        get {
            if (string.IsNullOrEmpty(Description))
                return string.Empty;
            if (Description.Length <= 80)
                return Description;

            return Description.Substring(0, 77) + "...";
        }
    }

    public bool HasDescription => !string.IsNullOrEmpty(Description);
    public decimal DefaultRate => _dto.DefaultRate;
    public RenlaRa.Domain.Services.RateType RateType => _dto.RateType;
    public string RateTypeDisplayName => _dto.RateTypeDisplayName;
    public string UnitLabel => _dto.UnitLabel;
    public string FormattedRate => _dto.FormattedRate;
    public string? CategoryName => _dto.CategoryName;
    public bool HasCategory => !string.IsNullOrEmpty(CategoryName);
    public bool IsActive => _dto.IsActive;
    public int UsageCount => _dto.UsageCount;
    /// <summary>
    /// Unlike UsageDisplay, a count of zero gives "Used 0 times" here rather than "Never used".
    /// </summary>
    public string UsageCountText {
        get {
            if (UsageCount == 1) return "Used 1 time";
            return $"Used {UsageCount} times";
        }
    }

    public bool HasUsage => UsageCount > 0;
    public string UsageDisplay {
        get {
            if (UsageCount == 0) return "Never used";
            if (UsageCount == 1) return "Used 1 time";
            return $"Used {UsageCount} times";
        }
    }

    /// <summary>
    /// Keyed on HasCategory, so an empty category name shows "No category" just as a null one does.
    /// </summary>
    public string CategoryDisplay => HasCategory ? $"Category: {CategoryName}" : "No category";
    public string? Code => _dto.Code;
    public bool HasCode => !string.IsNullOrEmpty(Code);
    public DateTime ModifiedAt => _dto.ModifiedAt;

    // Icon based on rate type
    public string Icon {
        // Rate types other than the three listed fall back to "Services".
        get {
            return RateType switch
            {
                RenlaRa.Domain.Services.RateType.Hourly => "Clock",
                RenlaRa.Domain.Services.RateType.Fixed => "Box",
                RenlaRa.Domain.Services.RateType.PerUnit => "Cube",
                _ => "Services"
            };
        }
    }

    /// <summary>
    /// Set by the owner after construction; these callbacks are how an item's commands reach
    /// whatever manages the list.
    /// </summary>
    public Action<ServiceItemViewModel>? OnSelected { get; set; }
    public Action<ServiceItemViewModel>? OnEditRequested { get; set; }
    public Action<ServiceItemViewModel>? OnDuplicateRequested { get; set; }
    public Action<ServiceItemViewModel>? OnDeactivateRequested { get; set; }
    public Action<ServiceItemViewModel>? OnReactivateRequested { get; set; }
    public Action<ServiceItemViewModel>? OnDeleteRequested { get; set;
    }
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
    private void Duplicate()
    {
        OnDuplicateRequested?.Invoke(this);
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

    /// <summary>
    /// Gets the underlying DTO for operations that need the full data.
    /// </summary>
    public ServiceListItemDto GetDto() => _dto;
}
