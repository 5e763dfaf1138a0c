using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Investments.Queries.GetPortfolioSummary;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for the portfolio summary widget.
/// </summary>
public partial class PortfolioSummaryWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    /// <summary>
    /// Each field becomes a generated property (for example TotalValue), which the code below uses.
    /// </summary>
    [ObservablePropertyAttribute]
    private decimal _totalValue;

    [ObservablePropertyAttribute]
    private decimal _totalGainLoss;

    [ObservablePropertyAttribute]
    private decimal _totalGainLossPercent;

    [ObservablePropertyAttribute]
    private decimal _dayChange;

    [ObservablePropertyAttribute]
    private decimal _dayChangePercent;

    [ObservablePropertyAttribute]
    private int _holdingsCount;

    /// <summary>
    /// The widget starts expanded. ToggleExpanded flips this for the view to bind to.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _isExpanded = true;

    /// <summary>
    /// Top holdings for display.
    /// </summary>
    public ObservableCollection<TopHoldingViewModel> TopHoldings { get; } = [];

    /// <summary>
    /// Asset allocation by type.
    /// </summary>
    public ObservableCollection<AssetAllocationViewModel> AssetAllocation { get; } = [];

    /// <summary>
    /// Formatted total value.
    /// </summary>
    public string TotalValueDisplay => $"${TotalValue:N2}";

    /// <summary>
    /// Formatted total gain/loss.
    /// </summary>
    public string TotalGainLossDisplay => $"{(TotalGainLoss >= 0 ? "+" : "")}{TotalGainLoss:C2}";

    /// <summary>
    /// Formatted total gain/loss percentage.
    /// </summary>
    public string TotalGainLossPercentDisplay => $"{(TotalGainLossPercent >= 0 ? "+" : "")}{TotalGainLossPercent:N2}%";

    /// <summary>
    /// Formatted day change.
    /// </summary>
    public string DayChangeDisplay => $"{(DayChange >= 0 ? "+" : "")}{DayChange:C2}";

    /// <summary>
    /// Formatted day change percentage.
    /// </summary>
    public string DayChangePercentDisplay => $"{(DayChangePercent >= 0 ? "+" : "")}{DayChangePercent:N2}%";

    /// <summary>
    /// Whether total gain.
    /// </summary>
    public bool HasTotalGain => TotalGainLoss > 0;

    /// <summary>
    /// Whether total loss.
    /// </summary>
    public bool HasTotalLoss => TotalGainLoss < 0;

    /// <summary>
    /// Whether day gain.
    /// </summary>
    public bool HasDayGain => DayChange > 0;

    /// <summary>
    /// Whether day loss.
    /// </summary>
    public bool HasDayLoss => DayChange < 0;

    /// <summary>
    /// Whether has holdings.
    /// </summary>
    public bool HasHoldings => HoldingsCount > 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="PortfolioSummaryWidgetViewModel"/> class.
    /// </summary>
    public PortfolioSummaryWidgetViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Toggles expanded state.
    /// </summary>
    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    /// <summary>
    /// Loads portfolio summary.
    /// </summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        IsLoading = true;
        // Clears any earlier failure message so a successful reload doesn't keep showing it.
        ClearError();

        try
        {
            // The widget asks for five holdings, and TopHoldings gets one entry per item the
            // result returns.
            var query = new GetPortfolioSummaryQuery
            {
                TopHoldingsCount = 5
            };

            // If Send throws, none of the fields below are assigned, so the widget keeps the
            // values from the previous load.
            var result = await _mediator.Send(query);

            // Each assignment fires its own hook. Reading the paired display values mid-sequence
            // can mix old and new figures until all six are set.
            TotalValue = result.TotalValue;
            TotalGainLoss = result.TotalUnrealizedGainLoss;
            TotalGainLossPercent = result.TotalUnrealizedGainLossPercent;
            DayChange = result.DayChange;
            DayChangePercent = result.DayChangePercent;
            HoldingsCount = result.HoldingsCount;

            // The collections are cleared before refilling so repeated loads replace entries
            // instead of appending. Zero results leave them empty.
            TopHoldings.Clear();
            foreach (var holding in result.TopHoldings)
            {
                TopHoldings.Add(new TopHoldingViewModel(holding));
            }

            AssetAllocation.Clear();
            foreach (var allocation in result.AssetAllocation)
            {
                AssetAllocation.Add(new AssetAllocationViewModel(allocation));
            }
        }
        catch (Exception ex)
        {
            // Catches every exception so a failed load shows a message in the widget instead of
            // propagating out of the command.
            SetError($"Failed to load portfolio: {ex.Message}");
        }
        finally
        {
            // Runs on both success and failure, so the loading indicator is never left on after an
            // exception.
            IsLoading = false;
        }
    }

    /// <summary>
    /// The generated properties raise change notifications only for their own names. These partial
    /// hooks also raise them for the display strings and flags computed from each value, so the
    /// bound view refreshes them. A new computed property needs its source's hook updated too.
    /// </summary>
    partial void OnTotalValueChanged(decimal value) => OnPropertyChanged(nameof(TotalValueDisplay));
    /// <summary>
    /// A single change can move the sign across zero, so both gain and loss flags are raised along
    /// with the display string.
    /// </summary>
    partial void OnTotalGainLossChanged(decimal value)
    {
        OnPropertyChanged(nameof(TotalGainLossDisplay));
        OnPropertyChanged(nameof(HasTotalGain));
        OnPropertyChanged(nameof(HasTotalLoss));
    }
    partial void OnTotalGainLossPercentChanged(decimal value) => OnPropertyChanged(nameof(TotalGainLossPercentDisplay));
    /// <summary>
    /// Same as the total gain/loss hook: the display string and both sign flags depend on
    /// DayChange.
    /// </summary>
    partial void OnDayChangeChanged(decimal value)
    {
        OnPropertyChanged(nameof(DayChangeDisplay));
        OnPropertyChanged(nameof(HasDayGain));
        OnPropertyChanged(nameof(HasDayLoss));
    }
    partial void OnDayChangePercentChanged(decimal value) => OnPropertyChanged(nameof(DayChangePercentDisplay));
    partial void OnHoldingsCountChanged(int value) => OnPropertyChanged(nameof(HasHoldings));
}

/// <summary>
/// ViewModel for a top holding entry.
/// </summary>
public class TopHoldingViewModel
{
    /// <summary>Symbol or ticker.</summary>
    public string Symbol { get; }

    /// <summary>Holding name.</summary>
    public string Name { get; }

    /// <summary>Current value.</summary>
    public decimal Value { get; }

    /// <summary>Formatted value.</summary>
    public string ValueDisplay => $"${Value:N2}";

    /// <summary>Percentage of portfolio.</summary>
    public decimal Percentage { get; }

    /// <summary>Formatted percentage.</summary>
    public string PercentageDisplay => $"{Percentage:N1}%";

    /// <summary>Gain/loss percentage.</summary>
    public decimal? GainLossPercent { get; }

    /// <summary>Formatted gain/loss.</summary>
    public string GainLossDisplay => GainLossPercent.HasValue
        ? $"{(GainLossPercent >= 0 ? "+" : "")}{GainLossPercent:N2}%"
        : "N/A";

    /// <summary>Whether gain.</summary>
    public bool HasGain => GainLossPercent > 0;

    /// <summary>Whether loss.</summary>
    public bool HasLoss => GainLossPercent < 0;

    /// <summary>
    /// Initializes from DTO.
    /// </summary>
    public TopHoldingViewModel(Application.Investments.DTOs.TopHoldingDto dto)
    {
        // The values are copied once at construction. This type raises no change notifications, so
        // a reload replaces the entries instead of updating them.
        Symbol = dto.Symbol;
        Name = dto.Name;
        Value = dto.Value;
        Percentage = dto.Percentage;
        // GainLossPercent stays nullable. When it is null, GainLossDisplay shows "N/A", and both
        // HasGain and HasLoss are false because lifted comparisons with null return false.
        GainLossPercent = dto.GainLossPercent;
    }
}

/// <summary>
/// ViewModel for asset allocation.
/// </summary>
public class AssetAllocationViewModel
{
    /// <summary>Asset type.</summary>
    public string TypeName { get; }

    /// <summary>Value.</summary>
    public decimal Value { get; }

    /// <summary>Formatted value.</summary>
    public string ValueDisplay => $"${Value:N2}";

    /// <summary>Percentage.</summary>
    public decimal Percentage { get; }

    /// <summary>Formatted percentage.</summary>
    public string PercentageDisplay => $"{Percentage:N1}%";

    /// <summary>
    /// Initializes from DTO.
    /// </summary>
    public AssetAllocationViewModel(Application.Investments.DTOs.AssetAllocationDto dto)
    {
        TypeName = dto.TypeName;
        Value = dto.Value;
        Percentage = dto.Percentage;
    }
}
