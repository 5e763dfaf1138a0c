/*
 * Immutable holders for the transaction filter UI: removable chips with a label, filter type and
 * optional remove command, plus option items pairing a display name with a filter value.
 */
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// Only this type derives from ViewModelBase, and its init-only properties fix a chip once it is
/// built.
/// </summary>
public class FilterChipViewModel : ViewModelBase
{
    public string Label { get; init; } = string.Empty;
    public FilterType FilterType { get; init; }
    /// <summary>
    /// Nullable, so a chip may be built with no remove action.
    /// </summary>
    public IRelayCommand? RemoveCommand { get; init; }
}

public class CategoryFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public string? Category { get; init; }
}

public class StatusFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public TransactionStatus? Status { get; init; }
}

public class CategoryTypeFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public string? CategoryUsageType { get; init; }
}

public class PageSizeOption
{
    public string DisplayName { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so an option may carry a display name with no size value.
    /// </summary>
    public int? Size { get; init; }
}

public class TransactionTypeFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public TransactionTypeFilter Value { get; init; }
}

public class CategoryMethodFilterItem
{
    public string DisplayName { get; init; } = string.Empty;
    public string? Method { get; init; }
}
