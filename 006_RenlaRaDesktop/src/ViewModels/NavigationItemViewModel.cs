using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;

namespace RenlaRa.Desktop.ViewModels;

/// <summary>
/// Represents a single menu entry in the sidebar navigation.
/// Supports expandable child items for hierarchical navigation.
/// </summary>
public partial class NavigationItemViewModel : ObservableObject
{
    /// <summary>
    /// Creates a leaf navigation item that targets a specific view model.
    /// </summary>
    public NavigationItemViewModel(string label, Symbol icon, Type targetViewModelType, string? tooltip = null)
    {
        // Key is the label, so two items with the same label share a key and can't be told apart
        // during change detection.
        Label = label;
        Icon = icon;
        TargetViewModelType = targetViewModelType;
        Tooltip = tooltip ?? label;
        Key = label;
    }

    /// <summary>
    /// Creates a group item that contains child items and doesn't directly target a view model.
    /// </summary>
    public NavigationItemViewModel(string label, Symbol icon, string? tooltip = null)
    {
        Label = label;
        Icon = icon;
        TargetViewModelType = null;
        Tooltip = tooltip ?? label;
        Key = label;
    }

    [ObservableProperty]
    private string _label = string.Empty;

    [ObservableProperty]
    private Symbol _icon;

    [ObservableProperty]
    private string _tooltip = string.Empty;

    [ObservableProperty]
    private string _iconColorKey = "TextSecondaryBrush";

    [ObservableProperty]
    private int _badgeCount;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isExpanded;

    public bool HasBadge => BadgeCount > 0;

    public Type? TargetViewModelType { get; }

    /// <summary>
    /// Child navigation items for expandable groups.
    /// </summary>
    public ObservableCollection<NavigationItemViewModel> Children { get; } = new();

    /// <summary>
    /// Whether this item has child items that can be expanded.
    /// </summary>
    public bool HasChildren => Children.Count > 0;

    /// <summary>
    /// Whether this item is a child (nested) within another expandable item.
    /// </summary>
    public bool IsChild { get; set; }

    /// <summary>
    /// Stable key used for change-detection across navigation rebuilds.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Callback invoked when this item is clicked in the sidebar.
    /// Set by the parent sidebar view model so child items can
    /// trigger navigation without depending on the shell.
    /// </summary>
    public Action<NavigationItemViewModel>? OnSelected { get; set; }

    /// <summary>
    /// Adds a child navigation item to this expandable group.
    /// </summary>
    public NavigationItemViewModel AddChild(NavigationItemViewModel child)
    {
        // Children copy the parent's OnSelected when they are added, so set the parent's callback
        // before adding children. A callback set on the parent later won't reach them.
        child.IsChild = true;
        child.OnSelected = OnSelected;
        Children.Add(child);
        // Children is a plain collection and doesn't raise HasChildren itself, so adding a child
        // has to raise it here.
        OnPropertyChanged(nameof(HasChildren));
        return this;
    }

    [RelayCommand]
    private void Select()
    {
        // A group with children only expands or collapses when clicked and never invokes
        // OnSelected. A label-only item with no children still calls the callback.
        if (HasChildren)
        {
            IsExpanded = !IsExpanded;
            return;
        }

        OnSelected?.Invoke(this);
    }

    [RelayCommand]
    private void ToggleExpand()
    {
        IsExpanded = !IsExpanded;
    }

    /// <summary>
    /// Re-raises selection and icon color notifications for this item and all its children.
    /// </summary>
    public void RefreshAppearance()
    {
        // These notifications are raised again even when the values haven't changed, which makes
        // bindings whose brushes depend on external state re-evaluate.
        OnPropertyChanged(nameof(IsSelected));
        OnPropertyChanged(nameof(IconColorKey));
        foreach (var child in Children)
        {
            child.RefreshAppearance();
        }
    }

    /// <summary>
    /// HasBadge is computed from BadgeCount, so it only refreshes when BadgeCount changes. A zero
    /// or negative count hides the badge.
    /// </summary>
    partial void OnBadgeCountChanged(int value)
    {
        OnPropertyChanged(nameof(HasBadge));
    }
}
