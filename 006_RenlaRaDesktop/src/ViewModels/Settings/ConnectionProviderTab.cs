using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Represents a connection provider tab in settings.
/// </summary>
public partial class ConnectionProviderTab : ObservableObject
{
    /// <summary>
    /// Gets or sets the tab identifier.
    /// </summary>
    [ObservableProperty]
    private string _id = string.Empty;

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    [ObservableProperty]
    private string _description = string.Empty;

    /// <summary>
    /// Gets or sets the provider type.
    /// </summary>
    [ObservableProperty]
    private ConnectionProviderType _providerType;

    /// <summary>
    /// Gets or sets a value indicating whether the tab is visible.
    /// </summary>
    [ObservableProperty]
    private bool _isVisible = true;

    /// <summary>
    /// Gets or sets a value indicating whether the tab is selected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;
}
