/*
 * This setup wizard step lets the user choose one of four business types through four boolean
 * flags. Setting any flag to true records its type in SelectedBusinessType and clears the other
 * three, so the flags behave like a radio group. The choice is restored from the shared
 * WizardState in the constructor. It is written back only when SaveStateAsync runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Setup;

public partial class BusinessTypeStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;

    [ObservableProperty]
    private BusinessType? _selectedBusinessType;

    [ObservableProperty]
    private bool _isFreelancerSelected;

    [ObservableProperty]
    private bool _isSmallBusinessSelected;

    [ObservableProperty]
    private bool _isSideHustleSelected;

    [ObservableProperty]
    private bool _isPersonalOnlySelected;

    public BusinessTypeStepViewModel(WizardState state)
    {
        _state = state;

        // Restore selection from state
        if (state.SelectedBusinessType.HasValue)
        {
            SelectedBusinessType = state.SelectedBusinessType;
            // Setting the matching flag to true fires its change handler, which sets
            // SelectedBusinessType to the same value again and clears the other flags.
            UpdateSelectionState(state.SelectedBusinessType.Value);
        }
    }

    /// <summary>
    /// Each of the four listed values turns exactly one flag on. Any other value turns all four
    /// off.
    /// </summary>
    private void UpdateSelectionState(BusinessType type)
    {
        IsFreelancerSelected = type == BusinessType.Freelancer;
        IsSmallBusinessSelected = type == BusinessType.SmallBusiness;
        IsSideHustleSelected = type == BusinessType.SideHustle;
        IsPersonalOnlySelected = type == BusinessType.PersonalOnly;
    }

    public Task SaveStateAsync()
    {
        // If nothing was ever chosen, null is written back.
        _state.SelectedBusinessType = SelectedBusinessType;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only a true value does anything. For example, with Freelancer chosen, picking SmallBusiness
    /// sets the type and turns IsFreelancerSelected off. That false value is then ignored, so
    /// unchecking every flag keeps the last chosen type.
    /// </summary>
    partial void OnIsFreelancerSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedBusinessType = BusinessType.Freelancer;
            IsSmallBusinessSelected = false;
            IsSideHustleSelected = false;
            IsPersonalOnlySelected = false;
        }
    }

    partial void OnIsSmallBusinessSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedBusinessType = BusinessType.SmallBusiness;
            IsFreelancerSelected = false;
            IsSideHustleSelected = false;
            IsPersonalOnlySelected = false;
        }
    }

    partial void OnIsSideHustleSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedBusinessType = BusinessType.SideHustle;
            IsFreelancerSelected = false;
            IsSmallBusinessSelected = false;
            IsPersonalOnlySelected = false;
        }
    }

    partial void OnIsPersonalOnlySelectedChanged(bool value)
    {
        if (value)
        {
            SelectedBusinessType = BusinessType.PersonalOnly;
            IsFreelancerSelected = false;
            IsSmallBusinessSelected = false;
            IsSideHustleSelected = false;
        }
    }
}
