/*
 * Pairs an account id and name with an observable selection flag for binding a per-account
 * checkbox.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// Represents a selectable account item
public partial class AccountSelectionItem : ObservableObject
{
    public Guid AccountId { get; init; }
    [ObservableProperty] private bool _isSelected;
    public string AccountName { get; init; } = string.Empty;
}
