using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Tax;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model for a category to Schedule C
/// line-item mapping row.
/// </summary>
public partial class CategoryMappingViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private decimal _transactionTotal;

    /// <summary>
    /// Null means the category has no destination yet, which IsMapped and HasSuggestion both read.
    /// </summary>
    [ObservableProperty]
    private ScheduleCLine? _selectedLine;

    /// <summary>
    /// A suggestion is only offered while SelectedLine is null; once the user picks a line,
    /// HasSuggestion turns false even if a suggestion exists.
    /// </summary>
    [ObservableProperty]
    private ScheduleCLine? _suggestedLine;

    /// <summary>
    /// The options may include one whose Line is null, so choosing it leaves SelectedLine null and
    /// the row unmapped.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ScheduleCLineOption> _availableLines = new();

    /// <summary>
    /// Gets whether this mapping has an explicit line selection.
    /// When false, the category is considered "uncategorized" until the user picks a destination.
    /// </summary>
    public bool IsMapped => SelectedLine != null;

    /// <summary>
    /// Gets whether a suggestion is available (no line selected yet).
    /// </summary>
    public bool HasSuggestion => SuggestedLine != null && SelectedLine == null;
}

/// <summary>
/// Represents a selectable Schedule C line option, including an "(Ignore)" option.
/// </summary>
public class ScheduleCLineOption
{
    /// <summary>
    /// Null marks the "(Ignore)" choice rather than a real line.
    /// </summary>
    public ScheduleCLine? Line { get; init; }
    public string DisplayName { get; init; } = string.Empty;
}
