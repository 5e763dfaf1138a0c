using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// Represents a spending item for category, amount, color, and percent display.
/// It is used by a ViewModel to populate display information for the UI.
/// </summary>
public partial class CategorySpendingItemViewModel : ObservableObject
{
    /// <summary>
    /// Plain display model with no validation. Percentage is an int, so any rounding happens in
    /// whatever fills it.
    /// </summary>
    [ObservableProperty]
    private string _category = string.Empty;
    [ObservableProperty]
    private decimal _amount;
    [ObservableProperty]
    private string _color = string.Empty;
    [ObservableProperty]
    private int _percentage;
}
