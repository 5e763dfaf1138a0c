using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Sub-ViewModel for an AI provider shown in the status panel
/// </summary>
public partial class AIProviderViewModel : ObservableObject
{
    [ObservableProperty]
    private int _priority;

    [ObservableProperty]
    private bool _isActive;

    /// <summary>
    /// Indicates whether the panel offers a setup action for this provider, independent of
    /// IsActive.
    /// </summary>
    [ObservableProperty]
    private bool _canSetup;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;
}
