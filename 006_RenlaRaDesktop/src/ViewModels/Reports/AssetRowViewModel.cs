/*
 * Holds one asset's figures for a report row. The toolkit generates a change-notifying public
 * property from each private field, and gain, percent change and equity are computed from those
 * properties on every read.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class AssetRowViewModel : ViewModelBase
{
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _assetType = string.Empty;
    [ObservableProperty] private string _rawAccountType = string.Empty;
    [ObservableProperty] private decimal _purchasePrice;
    [ObservableProperty] private decimal _estimatedValue;
    [ObservableProperty] private string? _linkedLoanName;
    [ObservableProperty] private decimal _linkedLoanBalance;
    [ObservableProperty] private string? _address;
    [ObservableProperty] private string? _propertyType;
    [ObservableProperty] private string? _makeModelYear;
    [ObservableProperty] private int? _currentMileage;

    public decimal GainLoss => EstimatedValue - PurchasePrice;
    /// <summary>
    /// Percent change is rounded to one decimal, so a purchase of 200 valued at 250 gives 25.0. A
    /// zero or negative purchase price returns 0 rather than dividing.
    /// </summary>
    public decimal GainLossPercent => PurchasePrice > 0
        ? Math.Round((EstimatedValue - PurchasePrice) / PurchasePrice * 100, 1)
        : 0;
    /// <summary>
    /// The linked loan balance defaults to 0, so an asset with no loan has equity equal to its
    /// estimated value.
    /// </summary>
    public decimal NetEquity => EstimatedValue - LinkedLoanBalance;
    public bool HasLinkedLoan => !string.IsNullOrEmpty(LinkedLoanName);
}
