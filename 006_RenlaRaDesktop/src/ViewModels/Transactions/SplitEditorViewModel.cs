/*
 * Lets the user divide one transaction amount among category rows that must add up to it. Each
 * SplitViewModel row reports amount and category edits through callbacks that AddSplit wires to
 * the editor. The editor then re-raises its derived totals and passes validation changes to its
 * own ValidationChangedCallback. InitializeSplits sets the total and seeds the rows. The editor
 * keeps at least two rows: it pads up to two and refuses to delete below two.
 */
namespace RenlaRa.Desktop.ViewModels.Transactions;

using System.Collections.ObjectModel;
using System.Windows.Input;
using Application.Categories.DTOs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public record SplitTooltipItem(string CategoryName, decimal Amount, string? Memo, string? CategoryUsageType);

public partial class SplitViewModel : ViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string? _category;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private decimal _amount;

    [ObservableProperty]
    private string? _memo;

    [ObservableProperty]
    private bool _isBusiness;

    [ObservableProperty]
    private bool _canDelete = true;

    /// <summary>
    /// A row is valid with any nonzero amount, negative included, and a non-blank category.
    /// </summary>
    public bool IsValid => Amount != 0 && !string.IsNullOrWhiteSpace(Category);
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// The editor sets these hooks when it creates a row, and each is invoked null-safely.
    /// </summary>
    public Action<SplitViewModel>? OnRemoveRequested { get; set; }
    public Action? AmountChangedCallback { get; set; }
    public Action? ValidationChangedCallback { get; set; }

    public SplitViewModel() { }

    public SplitViewModel(string? category, decimal amount, string? memo = null, bool isBusiness = false)
    {
        _category = category;
        _amount = amount;
        _memo = memo;
        _isBusiness = isBusiness;
    }

    [RelayCommand]
    private void Remove() => OnRemoveRequested?.Invoke(this);

    partial void OnCategoryChanged(string? value)
    {
        ValidationChangedCallback?.Invoke();
    }

    /// <summary>
    /// An amount edit triggers both the balance refresh and the validation notice, because both
    /// depend on Amount.
    /// </summary>
    partial void OnAmountChanged(decimal value)
    {
        AmountChangedCallback?.Invoke();
        ValidationChangedCallback?.Invoke();
    }
}

public partial class SplitEditorViewModel : ViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Remaining))]
    [NotifyPropertyChangedFor(nameof(IsBalanced))]
    [NotifyPropertyChangedFor(nameof(BalanceError))]
    private decimal _totalAmount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAskAICommand))]
    private ICommand? _askAIForSplitsCommand;

    public ObservableCollection<SplitViewModel> Splits { get; } = new();
    public ObservableCollection<CategorySummaryDto> Categories { get; } = new();

    public decimal SplitTotal => Splits.Sum(s => s.Amount);
    /// <summary>
    /// Splits are compared with the absolute total, so an outflow is split with positive amounts.
    /// For example, a total of -100 with splits of 60 and 30 leaves 10.
    /// </summary>
    public decimal Remaining => Math.Abs(TotalAmount) - SplitTotal;
    /// <summary>
    /// The total counts as balanced within one cent, so a remaining amount of 0.005 passes.
    /// </summary>
    public bool IsBalanced => Math.Abs(Remaining) < 0.01m;
    public bool AllSplitsValid => Splits.All(s => s.IsValid) && Splits.Count >= 2;
    public string? BalanceError => IsBalanced
        ? null
        : $"Split amounts must equal transaction total (${Math.Abs(TotalAmount):N2})";
    /// <summary>
    /// A row can always be added while there are fewer than two, even when nothing remains.
    /// </summary>
    public bool CanAddSplit => Remaining > 0 || Splits.Count < 2;
    public bool HasAskAICommand => AskAIForSplitsCommand != null;
    public Action? ValidationChangedCallback { get; set; }

    public SplitEditorViewModel()
    {
        // AddSplit and RemoveSplit also call UpdateSplitState, so the refresh runs twice per
        // change.
        Splits.CollectionChanged += (s, e) => UpdateSplitState();
    }

    public void InitializeSplits(decimal totalAmount, IEnumerable<(string? Category, decimal Amount, string? Memo, bool IsBusiness)>? existingSplits = null)
    {
        TotalAmount = totalAmount;
        Splits.Clear();

        if (existingSplits is not null)
        {
            foreach (var (cat, amt, memo, isBusiness) in existingSplits)
                AddSplit(cat, amt, memo, isBusiness);
        }

        // Pads to two rows. With no existing splits, the first new row takes the whole absolute
        // total and the second takes what remains, which is 0. Any negative remainder is clamped
        // to 0.
        while (Splits.Count < 2)
        {
            var amtForNew = Splits.Count == 0 ? Math.Abs(totalAmount) : Remaining;
            AddSplit(null, amtForNew > 0 ? amtForNew : 0);
        }

        UpdateSplitState();
    }

    [RelayCommand]
    private void AddSplit()
        => AddSplit(null, Remaining > 0 ? Remaining : 0);

    private void AddSplit(string? category, decimal amount, string? memo = null, bool isBusiness = false)
    {
        // The row's validation hook raises AllSplitsValid here and then forwards the notice
        // outward.
        var item = new SplitViewModel(category, amount, memo, isBusiness)
        {
            OnRemoveRequested = RemoveSplit,
            AmountChangedCallback = RecalculateBalance,
            ValidationChangedCallback = () => { OnPropertyChanged(nameof(AllSplitsValid)); ValidationChangedCallback?.Invoke(); }
        };
        Splits.Add(item);
        UpdateSplitState();
    }

    private void RemoveSplit(SplitViewModel split)
    {
        // Removal is silently ignored at two rows, which matches CanDelete being false.
        if (Splits.Count > 2)
        {
            Splits.Remove(split);
            UpdateSplitState();
        }
    }

    private void RecalculateBalance()
    {
        OnPropertyChanged(nameof(SplitTotal));
        OnPropertyChanged(nameof(Remaining));
        OnPropertyChanged(nameof(IsBalanced));
        OnPropertyChanged(nameof(BalanceError));
        OnPropertyChanged(nameof(CanAddSplit));
        ValidationChangedCallback?.Invoke();
    }

    private void UpdateSplitState()
    {
        foreach (var split in Splits)
            split.CanDelete = Splits.Count > 2;

        RecalculateBalance();
        OnPropertyChanged(nameof(AllSplitsValid));
    }

    public IEnumerable<(string? Category, decimal Amount, string? Memo, bool IsBusiness)> GetSplits()
        => Splits.Select(s => (s.Category, s.Amount, s.Memo, s.IsBusiness));

    [RelayCommand]
    private void AutoCalculateLast()
    {
        if (Splits.Count == 0) return;
        var lastSplit = Splits.Last();
        var otherSum = Splits.Where(s => s != lastSplit).Sum(s => s.Amount);
        var expected = Math.Abs(TotalAmount) - otherSum;
        if (expected >= 0)
            lastSplit.Amount = expected;
    }
}
