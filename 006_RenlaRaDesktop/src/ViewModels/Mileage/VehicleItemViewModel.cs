/*
 * Wraps one vehicle summary DTO for display as a list card. Its read-only properties format the
 * DTO values into text, icons and tooltips. Because the DTO is fixed at construction, these
 * properties raise no change notifications, so showing new data takes a new item. IsSelected is
 * the only observable state. The four commands pass this item to callbacks that the owning list
 * assigns, and a command does nothing if its callback is null.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Desktop.ViewModels.Mileage;

public partial class VehicleItemViewModel : ViewModelBase
{
    private readonly VehicleSummaryDto _dto;

    // Properties
    public Guid Id => _dto.Id;
    public string Name => _dto.Name;
    public string DisplayName => _dto.DisplayName;
    public string ShortDescription => _dto.ShortDescription;
    public bool IsActive => _dto.IsActive;
    public string StatusString => IsActive ? "Active" : "Inactive";
    public bool IsDefault => _dto.IsDefault;
    public decimal YtdMiles => _dto.YtdMiles;
    public decimal YtdDeduction => _dto.YtdDeduction;
    public int YtdTripCount => _dto.YtdTripCount;
    public decimal TotalMiles => _dto.TotalMiles;
    /// <summary>
    /// N0 rounds and groups digits by the current culture, so in an en-US culture 1234.5 becomes
    /// "1,235 miles".
    /// </summary>
    public string YtdMilesString => $"{YtdMiles:N0} miles";
    /// <summary>
    /// The currency symbol and separators come from the current culture, with two decimals.
    /// </summary>
    public string YtdDeductionString => YtdDeduction.ToString("C2");
    public string TotalMilesString => $"{TotalMiles:N0} miles";
    public string Description => ShortDescription;
    /// <summary>
    /// Mileage vehicles keep no registration number, so the card's registration line stays hidden.
    /// </summary>
    public string? DisplayRegistrationNumber => null;
    /// <summary>
    /// For example, 1 gives "1 trip this year" and 0 gives "0 trips this year".
    /// </summary>
    public string TripCountString => YtdTripCount == 1 ? "1 trip this year" : $"{YtdTripCount} trips this year";
    public string ToggleActiveTooltip => IsActive ? "Deactivate" : "Activate";
    /// <summary>
    /// Active vehicles show the delete symbol and inactive ones show the toggle symbol, matching
    /// the tooltip above.
    /// </summary>
    public Symbol ToggleActiveIcon => IsActive ? Symbol.Delete : Symbol.ToggleLeft;

    // State
    [ObservableProperty]
    private bool _isSelected;

    // Callbacks
    public Action<VehicleItemViewModel>? OnEditRequested { get; set; }
    public Action<VehicleItemViewModel>? OnSetDefaultRequested { get; set; }
    public Action<VehicleItemViewModel>? OnToggleActiveRequested { get; set; }
    public Action<VehicleItemViewModel>? OnDeleteRequested { get; set; }

    public VehicleItemViewModel(VehicleSummaryDto dto)
    {
        _dto = dto;
    }

    /// <summary>
    /// Returns the same DTO instance that was passed to the constructor.
    /// </summary>
    public VehicleSummaryDto GetDto() => _dto;

    [RelayCommand]
    private void Edit()
    {
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void SetAsDefault()
    {
        OnSetDefaultRequested?.Invoke(this);
    }

    [RelayCommand]
    private void ToggleActive()
    {
        OnToggleActiveRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }
}
