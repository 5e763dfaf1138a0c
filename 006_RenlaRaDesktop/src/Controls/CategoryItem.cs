using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// One entry of the category pickers: a category (with its child categories) or a transfer
/// account, shown as "[Account]". Text search and the autocomplete show <see cref="FullPath"/>.
/// </summary>
public class CategoryItem : ObservableObject
{
    private bool _isExpanded;
    private bool _isSelected;

    public CategoryItem()
    {
        Children.CollectionChanged += OnChildrenChanged;
    }

    /// <summary>Leaf name, e.g. "Groceries".</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Colon-separated path, e.g. "Food:Groceries"; "[Savings]" for a transfer account.</summary>
    public string FullPath { get; init; } = string.Empty;

    /// <summary>Category id; null for transfer accounts and for group headers.</summary>
    public Guid? Id { get; init; }

    /// <summary>The category id under the name the register's path lookup reads.</summary>
    public Guid? CategoryId => Id;

    /// <summary>The account a transfer entry moves money to or from.</summary>
    public Guid? TransferAccountId { get; init; }

    /// <summary>The account of a transfer entry, as the picker reads it to leave out the current account.</summary>
    public Guid? AccountId => TransferAccountId;

    /// <summary>True for transfer accounts and for the transfer group header.</summary>
    public bool IsAccount { get; init; }

    /// <summary>True for an entry that selects a transfer account rather than a category.</summary>
    public bool IsTransfer => TransferAccountId.HasValue;

    public CategoryUsageType? UsageType { get; init; }

    public bool HasUsageType => UsageType.HasValue;

    public ObservableCollection<CategoryItem> Children { get; } = new();

    public bool HasChildren => Children.Count > 0;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (SetProperty(ref _isExpanded, value))
            {
                OnPropertyChanged(nameof(ExpandIcon));
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (SetProperty(ref _isSelected, value))
            {
                OnPropertyChanged(nameof(FontWeight));
            }
        }
    }

    /// <summary>Arrow before a group: down while expanded, right while collapsed.</summary>
    public string ExpandIcon => IsExpanded ? "▼" : "▶";

    /// <summary>Groups and the selected entry are SemiBold.</summary>
    public FontWeight FontWeight => HasChildren || IsSelected ? FontWeight.SemiBold : FontWeight.Normal;

    public string DisplayName => Name;

    /// <summary>Second line of a picker row; transfer accounts say so.</summary>
    public string? Subtitle => IsTransfer ? "Transfer" : null;

    /// <summary>The autocomplete box shows and matches this text.</summary>
    public override string ToString() => FullPath;

    private void OnChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasChildren));
        OnPropertyChanged(nameof(FontWeight));
    }
}
