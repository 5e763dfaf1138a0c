/*
 * Holds the editable table layout for an import template: text pattern lists, column mappings and
 * row and format settings, all exposed for binding. Relay commands add and remove list entries,
 * each reading from a matching "New…" input property. ToTransactionTableConfig turns the current
 * state into a TransactionTableConfig. FromTransactionTableConfig loads one back in, replacing
 * every list and setting it carries.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Domain.Import.ValueObjects;

namespace RenlaRa.Desktop.ViewModels.Import.Templates;

public partial class TemplateTableConfigViewModel : ViewModelBase
{
    /// <summary>
    /// These lists change only through the add and remove commands or a config load. Each is copied
    /// out by ToTransactionTableConfig.
    /// </summary>
    public ObservableCollection<string> SectionPatterns { get; } = [];
    public ObservableCollection<string> HeaderPatterns { get; } = [];
    public ObservableCollection<TemplateColumnMappingViewModel> Columns { get; } = [];
    public ObservableCollection<string> SkipPatterns { get; } = [];
    public ObservableCollection<string> EndPatterns { get; } = [];

    /// <summary>
    /// The defaults here (3 minimum columns, header at index 0, data from row 1, "negative_debit")
    /// hold until a config is loaded over them.
    /// </summary>
    [ObservableProperty] private bool _multiLineFormat;
    [ObservableProperty] private int? _linesPerTransaction;
    [ObservableProperty] private int _minColumns = 3;
    [ObservableProperty] private int? _headerRowIndex = 0;
    [ObservableProperty] private int _dataStartRow = 1;
    [ObservableProperty] private string _amountSignConvention = "negative_debit";

    /// <summary>
    /// Of these, only IsDetected is set in this class, and only when a config is loaded.
    /// </summary>
    [ObservableProperty] private int _detectedColumnCount;
    [ObservableProperty] private string? _detectedHeaders;
    [ObservableProperty] private bool _isDetected;

    [ObservableProperty] private TemplateColumnMappingViewModel? _selectedColumn;
    /// <summary>
    /// Text boxes bound to these are read by the matching add command and reset to null after a
    /// successful add.
    /// </summary>
    [ObservableProperty] private string? _newSectionPattern;
    [ObservableProperty] private string? _newHeaderPattern;
    [ObservableProperty] private string? _newSkipPattern;
    [ObservableProperty] private string? _newEndPattern;

    /// <summary>
    /// A new template starts with four column mappings: date, description, amount and balance.
    /// </summary>
    public TemplateTableConfigViewModel()
    {
        // Add default columns
        Columns.Add(new TemplateColumnMappingViewModel("date", "Date"));
        Columns.Add(new TemplateColumnMappingViewModel("description", "Description"));
        Columns.Add(new TemplateColumnMappingViewModel("amount", "Amount"));
        Columns.Add(new TemplateColumnMappingViewModel("balance", "Balance"));
    }

    [RelayCommand]
    private void AddSectionPattern()
    {
        // Null, empty or whitespace-only input is ignored. Duplicate patterns are still accepted.
        if (!string.IsNullOrWhiteSpace(NewSectionPattern))
        {
            SectionPatterns.Add(NewSectionPattern);
            // Clearing the input after adding lets the next pattern be typed fresh.
            NewSectionPattern = null;
        }
    }

    [RelayCommand]
    private void RemoveSectionPattern(string pattern)
    {
        // Removes the first equal string, if there is one. A missing pattern leaves the list
        // unchanged.
        SectionPatterns.Remove(pattern);
    }

    [RelayCommand]
    private void AddHeaderPattern()
    {
        if (!string.IsNullOrWhiteSpace(NewHeaderPattern))
        {
            HeaderPatterns.Add(NewHeaderPattern);
            NewHeaderPattern = null;
        }
    }

    [RelayCommand]
    private void RemoveHeaderPattern(string pattern)
    {
        HeaderPatterns.Remove(pattern);
    }

    [RelayCommand]
    private void AddSkipPattern()
    {
        if (!string.IsNullOrWhiteSpace(NewSkipPattern))
        {
            SkipPatterns.Add(NewSkipPattern);
            NewSkipPattern = null;
        }
    }

    [RelayCommand]
    private void RemoveSkipPattern(string pattern)
    {
        SkipPatterns.Remove(pattern);
    }

    [RelayCommand]
    private void AddEndPattern()
    {
        if (!string.IsNullOrWhiteSpace(NewEndPattern))
        {
            EndPatterns.Add(NewEndPattern);
            NewEndPattern = null;
        }
    }

    [RelayCommand]
    private void RemoveEndPattern(string pattern)
    {
        EndPatterns.Remove(pattern);
    }

    [RelayCommand]
    private void AddColumn()
    {
        // The key and label come from the count before adding, so with the four defaults present
        // the new column is "column5" / "Column 5".
        var newColumn = new TemplateColumnMappingViewModel($"column{Columns.Count + 1}", $"Column {Columns.Count + 1}");
        Columns.Add(newColumn);
        // Selecting the new column lets its mapping be edited right away.
        SelectedColumn = newColumn;
    }

    [RelayCommand]
    private void RemoveColumn(TemplateColumnMappingViewModel column)
    {
        Columns.Remove(column);
        // If the removed column was selected, selection moves to the first remaining column, or to
        // null when none remain.
        if (SelectedColumn == column)
            SelectedColumn = Columns.FirstOrDefault();
    }

    /// <summary>
    /// ToList creates new lists, so later edits in this view model do not change a config already
    /// built.
    /// </summary>
    public TransactionTableConfig ToTransactionTableConfig() => new()
    {
        SectionPatterns = SectionPatterns.ToList(),
        HeaderPatterns = HeaderPatterns.ToList(),
        MultiLineFormat = MultiLineFormat,
        LinesPerTransaction = LinesPerTransaction,
        Columns = Columns.Select(c => c.ToColumnMapping()).ToList(),
        SkipPatterns = SkipPatterns.ToList(),
        EndPatterns = EndPatterns.ToList(),
        MinColumns = MinColumns,
        HeaderRowIndex = HeaderRowIndex,
        DataStartRow = DataStartRow,
        AmountSignConvention = AmountSignConvention
    };

    public void FromTransactionTableConfig(TransactionTableConfig config)
    {
        // Each collection is cleared before refilling, so a load replaces the earlier entries
        // instead of appending to them.
        SectionPatterns.Clear();
        foreach (var p in config.SectionPatterns)
            SectionPatterns.Add(p);

        HeaderPatterns.Clear();
        foreach (var p in config.HeaderPatterns)
            HeaderPatterns.Add(p);

        MultiLineFormat = config.MultiLineFormat;
        LinesPerTransaction = config.LinesPerTransaction;
        MinColumns = config.MinColumns;
        HeaderRowIndex = config.HeaderRowIndex;
        DataStartRow = config.DataStartRow;
        AmountSignConvention = config.AmountSignConvention;

        Columns.Clear();
        foreach (var c in config.Columns)
        {
            // Each mapping gets a new column view model filled from the config entry. The default
            // columns from the constructor are discarded.
            var vm = new TemplateColumnMappingViewModel();
            vm.FromColumnMapping(c);
            Columns.Add(vm);
        }

        SkipPatterns.Clear();
        foreach (var p in config.SkipPatterns)
            SkipPatterns.Add(p);

        EndPatterns.Clear();
        foreach (var p in config.EndPatterns)
            EndPatterns.Add(p);

        // Marks the layout as known once a config has been applied.
        IsDetected = true;
    }
}
