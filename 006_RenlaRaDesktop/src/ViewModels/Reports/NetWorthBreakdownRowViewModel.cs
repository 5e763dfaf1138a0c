using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>Presentation row for a single net worth breakdown line (asset or liability).</summary>
public partial class NetWorthBreakdownRowViewModel : ViewModelBase
{
    /// <summary>
    /// Starts empty rather than null so the generated Name property never hands bindings a null
    /// string.
    /// </summary>
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private decimal _amount;
    /// <summary>
    /// Separates asset rows from liability rows.
    /// </summary>
    [ObservableProperty] private bool _isAsset;
}
