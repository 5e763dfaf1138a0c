/*
 * Runs a four-step marketplace account setup wizard in which one shared MarketplaceWizardState is
 * passed to every step view model. Each step view model is rebuilt every time the wizard moves to
 * that step, so entered values survive Back and Continue only through that state. GoNext saves the
 * current step, validates, then either advances or, on the last step, sends a
 * CreateMarketplaceAccountCommand built from the state and reports the new id through OnComplete.
 * Steps mirrors CurrentStep so the progress indicator knows which steps are done and which is
 * active.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace.WizardSteps;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// Wrapper ViewModel for the marketplace account creation wizard.
/// Chains together the 4 step ViewModels in sequence (Sage 50-style).
/// Fires OnComplete with marketplaceAccountId after successful creation.
/// </summary>
public partial class MarketplaceWizardViewModel : ViewModelBase
{
    private readonly ISender _mediator;
    private readonly IEnumerable<IMarketplaceSettlementParser> _parsers;
    /// <summary>
    /// Single state object shared by all step view models; it is the only place wizard input lives
    /// between steps and the sole source of the final create command.
    /// </summary>
    private readonly MarketplaceWizardState _state;
    private const int TotalStepCount = 4;

    /// <summary>
    /// One-based step number in the range 1 to TotalStepCount; the listed dependent properties are
    /// re-raised on every change, so the title, progress text and button text follow it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StepTitle), nameof(CanGoBack), nameof(IsLastStep), nameof(ProgressText), nameof(NextButtonText))]
    private int _currentStep = 1;

    [ObservableProperty]
    private ViewModelBase? _currentStepViewModel;

    public ObservableCollection<WizardStep> Steps { get; } = [];

    public Action<Guid>? OnComplete { get; set; }
    public Action? OnCancel { get; set; }

    public MarketplaceWizardViewModel(
        ISender mediator,
        IEnumerable<IMarketplaceSettlementParser> parsers)
    {
        _mediator = mediator;
        _parsers = parsers;
        _state = new MarketplaceWizardState();

        InitializeSteps();
        // The constructor ends on step 1, so a step view model is shown before any navigation
        // command runs.
        NavigateToStep(1);
    }

    public string StepTitle => CurrentStep switch
    {
        1 => "Select Platform",
        2 => "Account Mapping",
        3 => "Tax & Clearing",
        4 => "Test Drive",
        _ => "Marketplace Setup",
    };

    public int StepCount => TotalStepCount;
    public bool CanGoBack => CurrentStep > 1;
    /// <summary>
    /// The last step is step TotalStepCount.
    /// </summary>
    public bool IsLastStep => CurrentStep == TotalStepCount;
    public string ProgressText => $"Step {CurrentStep} of {StepCount}";
    public string NextButtonText => IsLastStep ? "Finish Setup" : "Continue";

    private void InitializeSteps()
    {
        Steps.Add(new WizardStep { StepNumber = 1, Title = "Platform", IsActive = true });
        Steps.Add(new WizardStep { StepNumber = 2, Title = "Mapping" });
        Steps.Add(new WizardStep { StepNumber = 3, Title = "Tax & Clearing" });
        Steps.Add(new WizardStep { StepNumber = 4, Title = "Test Drive", IsLast = true });
    }

    private void UpdateStepStates()
    {
        // Converts the one-based step to an index; for CurrentStep 3 the index is 2, so steps 1
        // and 2 are marked completed, step 3 active and step 4 neither.
        var arrayIndex = CurrentStep - 1;
        for (var i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsCompleted = i < arrayIndex;
            Steps[i].IsActive = i == arrayIndex;
        }
    }

    [RelayCommand]
    private async Task GoNextAsync()
    {
        ClearError();

        // Saving runs before validation because ValidateCurrentStep reads only the shared _state,
        // not the step view model.
        if (CurrentStepViewModel is IWizardStep currentStep)
        {
            await currentStep.SaveStateAsync();
        }

        // Only step 1 has a rule (a non-blank store name); every other step passes.
        var validationError = ValidateCurrentStep();
        if (validationError is not null)
        {
            SetError(validationError);
            return;
        }

        // On step 4 there is no further step, so Continue (shown as Finish Setup) creates the
        // account instead of advancing.
        if (CurrentStep < TotalStepCount)
        {
            // Incrementing first raises the dependent property notifications, then NavigateToStep
            // builds the new step view model and refreshes Steps.
            CurrentStep++;
            NavigateToStep(CurrentStep);
        }
        else
        {
            await CompleteAsync();
        }
    }

    [RelayCommand]
    private async Task GoBackAsync()
    {
        // Back also saves, so values entered on this step stay in _state when the user returns; no
        // validation runs on this path.
        if (CurrentStepViewModel is IWizardStep currentStep)
        {
            await currentStep.SaveStateAsync();
        }

        // On step 1 nothing happens beyond the save.
        if (CurrentStep > 1)
        {
            CurrentStep--;
            NavigateToStep(CurrentStep);
        }
    }

    [RelayCommand]
    private void Cancel() => OnCancel?.Invoke();

    [RelayCommand]
    private void DismissError() => ClearError();

    private string? ValidateCurrentStep()
    {
        return CurrentStep switch
        {
            1 when string.IsNullOrWhiteSpace(_state.StoreName) => "Store name is required.",
            _ => null,
        };
    }

    private void NavigateToStep(int stepNumber)
    {
        // A new step view model is created on every visit; a number outside 1 to 4 leaves no step
        // shown.
        CurrentStepViewModel = stepNumber switch
        {
            1 => new PlatformSelectionStepViewModel(_state),
            2 => new AccountMappingStepViewModel(_state),
            3 => new TaxClearingStepViewModel(_state),
            4 => new TestDriveStepViewModel(_state, _parsers),
            _ => null,
        };
        UpdateStepStates();
    }

    private async Task CompleteAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Every value comes from _state as the steps left it; nothing is read from the step
            // view models directly.
            var command = new CreateMarketplaceAccountCommand(
                _state.StoreName,
                _state.Platform,
                _state.SellerId,
                _state.StoreUrl,
                _state.CurrencyCode,
                _state.IsMarketplaceFacilitator,
                _state.DefaultSalesAccountId);

            // The mediator returns the new account id; if it throws, OnComplete is skipped and the
            // wizard stays on the last step with the error set.
            var accountId = await _mediator.Send(command);
            OnComplete?.Invoke(accountId);
        }
        catch (Exception ex)
        {
            SetError($"Failed to create marketplace account: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
