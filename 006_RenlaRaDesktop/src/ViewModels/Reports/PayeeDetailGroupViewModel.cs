/*
 * Models a payee report breakdown in two nested levels: a payee group owns category rows, and each
 * category row owns transaction rows. Each [ObservableProperty] field yields a generated property
 * that raises change notifications for bound views.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class PayeeDetailGroupViewModel : ViewModelBase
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

    [ObservableProperty]
    private bool _isExpanded;

    /// <summary>
    /// Get-only, so bindings keep one instance; rows are added in place.
    /// </summary>
    public ObservableCollection<PayeeCategoryRowViewModel> Categories { get; } = [];
}

public partial class PayeeCategoryRowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _categoryName = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private decimal _percentage;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private bool _isExpanded;

    public ObservableCollection<TransactionRowViewModel> Transactions { get; } = [];
}
