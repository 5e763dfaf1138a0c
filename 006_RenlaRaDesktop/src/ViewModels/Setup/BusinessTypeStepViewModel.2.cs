using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Setup step for selecting the user's business type with intelligent defaults.
/// </summary>
public partial class BusinessTypeStepViewModel : SetupStepViewModel
{
    /// <summary>
    /// Four separate flags, none set by default; nothing in this class makes them exclusive.
    /// </summary>
    [ObservableProperty]
    private bool _isFreelancerSelected;

    [ObservableProperty]
    private bool _isSmallBusinessSelected;

    [ObservableProperty]
    private bool _isSideHustleSelected;

    [ObservableProperty]
    private bool _isPersonalOnlySelected;
}
