/*
 * Exposes one mileage journey list entry as read-only display properties taken from its DTO, and
 * passes select, edit and delete requests on to callbacks set by whoever owns the list. The item
 * never acts by itself: Select and the generated RequestEditCommand and RequestDeleteCommand each
 * hand this instance to the matching callback, and do nothing if that callback is unset.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Desktop.ViewModels.Mileage;

/// <summary>
/// ViewModel wrapping a mileage journey entry list item.
/// </summary>
public partial class MileageEntryItemViewModel : ViewModelBase
{
    private readonly MileageEntryListItemDto _dto;

    public Guid Id => _dto.Id;
    public Guid VehicleId => _dto.VehicleId;
    public string VehicleName => _dto.VehicleName;
    public DateOnly Date => _dto.Date;
    /// <summary>
    /// Abbreviated month, unpadded day and four-digit year, formatted with the current culture.
    /// </summary>
    public string DateString => _dto.Date.ToString("MMM d, yyyy");
    public string Purpose => _dto.Purpose;
    public string? Description => _dto.Description;
    public string MileageString => _dto.MileageString;
    public decimal EffectiveMiles => _dto.EffectiveMiles;
    public decimal DeductionAmount => _dto.DeductionAmount;
    /// <summary>
    /// Currency with two decimals in the current culture, so 12.5 shows as $12.50 under en-US.
    /// </summary>
    public string DeductionString => _dto.DeductionAmount.ToString("C2");
    public bool IsRoundTrip => _dto.IsRoundTrip;
    public string? ProjectName => _dto.ProjectName;
    /// <summary>
    /// False for both a null and an empty project name.
    /// </summary>
    public bool HasProject => !string.IsNullOrEmpty(ProjectName);

    /// <summary>
    /// Select does not set this flag, so whoever handles OnSelected must update it.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public Action<MileageEntryItemViewModel>? OnSelected { get; set; }
    public Action<MileageEntryItemViewModel>? OnEditRequested { get; set; }
    public Action<MileageEntryItemViewModel>? OnDeleteRequested { get; set; }

    public MileageEntryItemViewModel(MileageEntryListItemDto dto)
    {
        _dto = dto;
    }

    public MileageEntryListItemDto GetDto() => _dto;

    public void Select()
    {
        OnSelected?.Invoke(this);
    }

    [RelayCommand]
    private void RequestEdit()
    {
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void RequestDelete()
    {
        OnDeleteRequested?.Invoke(this);
    }
}
