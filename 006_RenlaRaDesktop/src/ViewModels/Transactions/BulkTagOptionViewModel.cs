namespace RenlaRa.Desktop.ViewModels.Transactions;

using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// Observable view-model for a tag option in the bulk-tag picker dialog.
/// </summary>
public partial class BulkTagOptionViewModel : ObservableObject
{
    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _color;

    /// <summary>
    /// Toggled by the picker; the caller reads selected options to decide which tags to apply.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;
}
