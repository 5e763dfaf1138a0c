/*
 * Shows a year-to-date mileage summary on the dashboard and offers commands to open the mileage
 * log. LoadDataAsync sends one query for the current year through MediatR, copies the totals into
 * observable properties and refills the per-vehicle collection. The display strings and
 * empty-state flags are computed from those totals. IsLoading and the error state, shared with the
 * base class, frame each load.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Application.Mileage.Queries.GetMileageYtdSummary;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Mileage;

/// <summary>
/// ViewModel for mileage summary widget on dashboard.
/// </summary>
public partial class MileageSummaryWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null, both navigation commands do nothing.
    /// </summary>
    private readonly INavigationService? _navigationService;

    [ObservableProperty]
    private decimal _totalMiles;

    [ObservableProperty]
    private decimal _totalDeduction;

    [ObservableProperty]
    private int _tripCount;

    [ObservableProperty]
    private decimal _currentRate;

    /// <summary>
    /// Current year.
    /// </summary>
    public int Year { get; } = DateTime.Today.Year;

    /// <summary>
    /// Breakdown by vehicle.
    /// </summary>
    public ObservableCollection<VehicleMileageSummaryDto> ByVehicle { get; } = [];

    /// <summary>
    /// Display string for total miles.
    /// </summary>
    public string TotalMilesString => $"{TotalMiles:N0}";

    /// <summary>
    /// Display string for total deduction.
    /// </summary>
    public string TotalDeductionString => TotalDeduction.ToString("C2");

    /// <summary>
    /// Display string for current rate.
    /// </summary>
    public string RateString => $"{CurrentRate:C2}/mile";

    /// <summary>
    /// Whether there are any trips logged.
    /// </summary>
    public bool HasData => TripCount > 0;

    /// <summary>
    /// Whether to show empty state.
    /// </summary>
    public bool ShowEmptyState => !HasData && !IsLoading;

    public MileageSummaryWidgetViewModel(
        IMediator mediator,
        INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Year is fixed when the view model is created, so every reload queries that same
            // year.
            var summary = await _mediator.Send(new GetMileageYtdSummaryQuery
            {
                Year = Year
            });

            TotalMiles = summary.TotalMiles;
            TotalDeduction = summary.TotalDeduction;
            TripCount = summary.TripCount;
            CurrentRate = summary.CurrentRate;

            // Clearing first makes each reload replace the breakdown instead of appending to it;
            // an empty result leaves the collection empty.
            ByVehicle.Clear();
            foreach (var v in summary.ByVehicle)
            {
                ByVehicle.Add(v);
            }

            // These properties are computed and have no backing field, so the generated setters
            // above do not notify for them; without these calls, bound text would keep showing the
            // old values.
            OnPropertyChanged(nameof(TotalMilesString));
            OnPropertyChanged(nameof(TotalDeductionString));
            OnPropertyChanged(nameof(RateString));
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            // If the query throws, the totals and vehicle list from the previous load remain as
            // they were.
            SetError($"Failed to load data: {ex.Message}");
        }
        finally
        {
            // Runs after both success and failure, so the loading flag is always reset.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void NavigateToMileageLog()
    {
        _navigationService?.NavigateTo("MileageLog", null);
    }

    [RelayCommand]
    private void AddTrip()
    {
        // Goes to the same destination as NavigateToMileageLog, but passes a parameter object
        // whose Action is "AddTrip".
        _navigationService?.NavigateTo("MileageLog", new { Action = "AddTrip" });
    }
}
