/*
 * Holds one account's import counts for display, and the generated property setters raise change
 * notifications; changing either count also notifies ProgressPercent, so the derived percentage
 * refreshes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

public partial class AccountProgressViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _accountName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProgressPercent))]
    private int _transactionsImported;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProgressPercent))]
    private int _totalTransactions;

    [ObservableProperty]
    private bool _isComplete;

    /// <summary>
    /// Truncates toward zero and gives 0 when the total is 0; for example, 7 of 9 gives 77.
    /// </summary>
    public int ProgressPercent => TotalTransactions > 0 ? (int)((double)TransactionsImported / TotalTransactions * 100) : 0;
}
