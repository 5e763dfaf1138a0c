/*
 * Takes a set of account mappings, sorts them into bank, credit-card and other groups by each
 * mapping's inferred category, and keeps running totals of the accounts and transactions picked
 * for import. Initialize must run first: it fills the three collections and subscribes to each
 * item's changes, so that later selection or action edits re-run UpdateCounts. The select and
 * deselect commands only flip IsSelected and leave the totals to that subscription. GetMappings
 * then converts every item back to a DTO.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

public partial class QboAccountMappingStepViewModel : ViewModelBase
{
    [ObservableProperty]
    private QboMigrationAnalysisDto? _analysis;

    [ObservableProperty]
    private bool _hasBankAccounts;

    [ObservableProperty]
    private bool _hasCreditCards;

    [ObservableProperty]
    private bool _hasOtherAccounts;

    /// <summary>
    /// Counts only items that are selected and whose action is not Skip, so a selected but skipped
    /// account leaves this at zero and keeps CanProceed false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed), nameof(Summary))]
    private int _selectedAccountCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    private int _selectedTransactionCount;

    public ObservableCollection<AccountMappingItemViewModel> BankAccounts { get; }
    public ObservableCollection<AccountMappingItemViewModel> CreditCards { get; }
    public ObservableCollection<AccountMappingItemViewModel> OtherAccounts { get; }

    public bool CanProceed => SelectedAccountCount > 0;
    /// <summary>
    /// With N0 formatting, 1234 transactions shows as "1,234" under a culture that uses commas as
    /// group separators.
    /// </summary>
    public string Summary => $"{SelectedAccountCount} accounts selected, {SelectedTransactionCount:N0} transactions will be imported";

    public ObservableCollection<AccountType> AccountTypes { get; } =
    [
        AccountType.Checking,
        AccountType.CreditCard,
        AccountType.OtherLiability
    ];

    public ObservableCollection<AccountMappingAction> MappingActions { get; } =
    [
        AccountMappingAction.CreateNew,
        AccountMappingAction.MapToExisting,
        AccountMappingAction.Skip
    ];

    public QboAccountMappingStepViewModel()
    {
        BankAccounts = [];
        CreditCards = [];
        OtherAccounts = [];
    }

    public void Initialize(QboMigrationAnalysisDto analysis, IEnumerable<AccountMappingDto> mappings)
    {
        // The three collections are cleared here, so calling Initialize again replaces the groups
        // instead of appending to them.
        Analysis = analysis;

        BankAccounts.Clear();
        CreditCards.Clear();
        OtherAccounts.Clear();

        foreach (var mapping in mappings)
        {
            var item = new AccountMappingItemViewModel(mapping);
            // Without this subscription, edits made in the UI or by the select commands would
            // never reach the totals.
            item.PropertyChanged += OnMappingPropertyChanged;

            // Any category other than bank or credit card, including ones added later, falls into
            // OtherAccounts.
            switch (mapping.AccountInfo.InferredCategory)
            {
                case QboAccountCategory.BankAccount:
                    BankAccounts.Add(item);
                    break;
                case QboAccountCategory.CreditCard:
                    CreditCards.Add(item);
                    break;
                default:
                    OtherAccounts.Add(item);
                    break;
            }
        }

        // Counts are computed once from the initial state, because adding items fires no item
        // PropertyChanged events.
        UpdateCounts();

        // These flags are set only here, after the groups are filled, and are not recalculated
        // later.
        HasBankAccounts = BankAccounts.Count > 0;
        HasCreditCards = CreditCards.Count > 0;
        HasOtherAccounts = OtherAccounts.Count > 0;
    }

    private void OnMappingPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Changes to other properties are ignored, since only selection and action affect the
        // totals.
        if (e.PropertyName is nameof(AccountMappingItemViewModel.IsSelected) or nameof(AccountMappingItemViewModel.Action))
        {
            UpdateCounts();
        }
    }

    private void UpdateCounts()
    {
        // For example, three selected items with 100, 50 and 20 transactions, where the 50 is set
        // to Skip, give 2 accounts and 120 transactions.
        var allMappings = BankAccounts.Concat(CreditCards).Concat(OtherAccounts);
        SelectedAccountCount = allMappings.Count(m => m.IsSelected && m.Action != AccountMappingAction.Skip);
        SelectedTransactionCount = allMappings.Where(m => m.IsSelected && m.Action != AccountMappingAction.Skip).Sum(m => m.TransactionCount);
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Each IsSelected change that raises PropertyChanged re-runs UpdateCounts through the
        // subscription, once per item.
        foreach (var item in BankAccounts.Concat(CreditCards).Concat(OtherAccounts))
        {
            item.IsSelected = true;
        }
    }

    [RelayCommand]
    private void DeselectAll()
    {
        foreach (var item in BankAccounts.Concat(CreditCards).Concat(OtherAccounts))
        {
            item.IsSelected = false;
        }
    }

    [RelayCommand]
    private void SelectAllBankAccounts()
    {
        foreach (var item in BankAccounts)
        {
            item.IsSelected = true;
        }
    }

    [RelayCommand]
    private void DeselectAllBankAccounts()
    {
        foreach (var item in BankAccounts)
        {
            item.IsSelected = false;
        }
    }

    [RelayCommand]
    private void SelectAllCreditCards()
    {
        foreach (var item in CreditCards)
        {
            item.IsSelected = true;
        }
    }

    [RelayCommand]
    private void DeselectAllCreditCards()
    {
        foreach (var item in CreditCards)
        {
            item.IsSelected = false;
        }
    }

    [RelayCommand]
    private void SelectAllOtherAccounts()
    {
        foreach (var item in OtherAccounts)
        {
            item.IsSelected = true;
        }
    }

    [RelayCommand]
    private void DeselectAllOtherAccounts()
    {
        foreach (var item in OtherAccounts)
        {
            item.IsSelected = false;
        }
    }

    public IReadOnlyList<AccountMappingDto> GetMappings()
    {
        // Unselected and skipped items are returned too, in bank, credit-card, other order, with
        // each item's own state carried in its DTO.
        return BankAccounts.Concat(CreditCards).Concat(OtherAccounts)
            .Select(vm => vm.ToDto())
            .ToList();
    }
}
