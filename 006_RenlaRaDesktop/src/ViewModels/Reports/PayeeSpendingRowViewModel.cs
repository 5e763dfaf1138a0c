/*
 * Describes a single per-payee spending row: generated observable properties supply its values to
 * a view, and an optional command, fixed at construction, receives a row to drill into.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class PayeeSpendingRowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _payeeName = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private decimal _percentage;

    [ObservableProperty]
    private string _color = "#64748B";

    [ObservableProperty]
    private int _transactionCount;

    public IRelayCommand<PayeeSpendingRowViewModel>? DrillDownCommand { get; init; }
}
