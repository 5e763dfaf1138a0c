using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>Presentation row for one bar in the net worth trend chart.</summary>
public partial class NetWorthDataPointViewModel : ViewModelBase
{
    [ObservableProperty] private DateTime _date;
    /// <summary>
    /// Starts empty rather than null so the label binding has text before one is assigned.
    /// </summary>
    [ObservableProperty] private string _dateLabel = string.Empty;
    [ObservableProperty] private decimal _netWorth;
}
