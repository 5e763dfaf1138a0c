using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// ViewModel for the setup wizard that manages step navigation and wizard orchestration.
/// </summary>
public partial class SetupWizardViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _desktopSettingsService;
    private readonly Func<WizardState, BusinessTypeStepViewModel> _businessTypeFactory;
    private readonly Func<WizardState, FeatureSelectionStepViewModel> _featureSelectionFactory;
    private readonly Func<WizardState, AmazonSetupStepViewModel> _amazonSetupFactory;
    private readonly Func<WizardState, CategorizationAssistantIntroStepViewModel> _categorizationIntroFactory;
    private readonly Func<WizardState, BankSyncStepViewModel> _bankSyncFactory;
    private readonly Func<WizardState, InvestmentSyncStepViewModel> _investmentSyncFactory;
    private readonly Func<WizardState, AICategoryStepViewModel> _aiCategoryFactory;
    private readonly Func<WizardState, ImportDataStepViewModel> _importDataFactory;
    private readonly Func<WizardState, BackupSetupStepViewModel> _backupSetupFactory;
    private readonly Func<WizardState, PrivacySetupStepViewModel> _privacySetupFactory;
    private readonly Func<WizardState, MarketplaceSetupStepViewModel> _marketplaceSetupFactory;

    [ObservableProperty]
    private int _currentStep;

    [ObservableProperty]
    private bool _canGoBack;

    [ObservableProperty]
    private bool _canContinue = true;

    [ObservableProperty]
    private bool _isOnWelcomeScreen = true;

    [ObservableProperty]
    private ViewModelBase? _currentStepViewModel;

    [ObservableProperty]
    private string _stepTitle = "Welcome to OtterLedger";

    [ObservableProperty]
    private bool _isOnCompletionScreen;

    [ObservableProperty]
    private bool _dontShowAgain;

    /// <summary>
    /// Gets the total number of applicable steps based on wizard state.
    /// </summary>
    public int TotalSteps => GetApplicableSteps().Count;

    /// <summary>
    /// Gets the display step number (1-based position among applicable steps).
    /// </summary>
    public int DisplayStep => GetApplicableSteps().IndexOf(CurrentStep) + 1;

    /// <summary>
    /// Gets the progress indicator text showing current step.
    /// </summary>
    public string ProgressText => IsOnWelcomeScreen
        ? "Welcome"
        : IsOnCompletionScreen
            ? "Complete!"
            : $"Step {DisplayStep} of {TotalSteps}";

    /// <summary>
    /// Gets the wizard state that tracks all user selections.
    /// </summary>
    public WizardState State { get; }

    /// <summary>
    /// Event raised when the wizard is completed or skipped.
    /// </summary>
    public event EventHandler<SetupWizardCompletedEventArgs>? WizardCompleted;

    public event EventHandler? OpenSimpleFINSettingsRequested;
    public event EventHandler? OpenSnapTradeSettingsRequested;

    public SetupWizardViewModel(
        IDesktopSettingsService desktopSettingsService,
        Func<WizardState, BusinessTypeStepViewModel> businessTypeFactory,
        Func<WizardState, FeatureSelectionStepViewModel> featureSelectionFactory,
        Func<WizardState, AmazonSetupStepViewModel> amazonSetupFactory,
        Func<WizardState, CategorizationAssistantIntroStepViewModel> categorizationIntroFactory,
        Func<WizardState, BankSyncStepViewModel> bankSyncFactory,
        Func<WizardState, InvestmentSyncStepViewModel> investmentSyncFactory,
        Func<WizardState, AICategoryStepViewModel> aiCategoryFactory,
        Func<WizardState, ImportDataStepViewModel> importDataFactory,
        Func<WizardState, BackupSetupStepViewModel> backupSetupFactory,
        Func<WizardState, PrivacySetupStepViewModel> privacySetupFactory,
        Func<WizardState, MarketplaceSetupStepViewModel> marketplaceSetupFactory)
    {
        _desktopSettingsService = desktopSettingsService;
        _businessTypeFactory = businessTypeFactory;
        _featureSelectionFactory = featureSelectionFactory;
        _amazonSetupFactory = amazonSetupFactory;
        _categorizationIntroFactory = categorizationIntroFactory;
        _bankSyncFactory = bankSyncFactory;
        _investmentSyncFactory = investmentSyncFactory;
        _aiCategoryFactory = aiCategoryFactory;
        _importDataFactory = importDataFactory;
        _backupSetupFactory = backupSetupFactory;
        _privacySetupFactory = privacySetupFactory;
        _marketplaceSetupFactory = marketplaceSetupFactory;

        State = new WizardState
        {
            StartedAt = DateTime.UtcNow,
            CurrentStep = 0
        };
    }

    /// <summary>
    /// Command to begin the setup wizard from the welcome screen.
    /// </summary>
    [RelayCommand]
    private void GetStarted()
    {
        // Hide the welcome screen first so UpdateNavigationState, called from NavigateToStep,
        // enables Back.
        IsOnWelcomeScreen = false;
        CurrentStep = 1;
        NavigateToStep(1);
    }

    /// <summary>
    /// Command to skip the entire setup wizard.
    /// </summary>
    [RelayCommand]
    private void SkipSetup()
    {
        // The don't-show-again choice is saved on every way out of the wizard, this skip included,
        // but only when it is ticked; unticking never turns the wizard back on.
        SaveDontShowAgainSetting();
        WizardCompleted?.Invoke(this, new SetupWizardCompletedEventArgs(wasSkipped: true, nextAction: WizardNextAction.Dashboard));
    }

    /// <summary>
    /// Command to continue to the next step.
    /// </summary>
    [RelayCommand]
    private async Task GoNextAsync()
    {
        // Save current step state before navigating
        if (CurrentStepViewModel is IWizardStep currentStep)
        {
            await currentStep.SaveStateAsync();
        }

        // Step numbers are ids, not positions: marketplace is step 11 but shown after Amazon, so
        // moving forward must go through the applicable-step list rather than CurrentStep + 1.
        var nextStep = GetNextApplicableStep(CurrentStep);
        if (nextStep is not null)
        {
            CurrentStep = nextStep.Value;
            NavigateToStep(CurrentStep);
        }
        else
        {
            CompleteWizard();
        }
    }

    /// <summary>
    /// Command to go back to the previous step.
    /// </summary>
    [RelayCommand]
    private void GoBack()
    {
        var previousStep = GetPreviousApplicableStep(CurrentStep);
        if (previousStep is not null)
        {
            CurrentStep = previousStep.Value;
            NavigateToStep(CurrentStep);
        }
        else
        {
            // Go back to welcome screen
            IsOnWelcomeScreen = true;
            // Step 0 is not in the applicable list, so DisplayStep becomes 0; ProgressText shows
            // "Welcome" in this state instead.
            CurrentStep = 0;
            CurrentStepViewModel = null;
            StepTitle = "Welcome to OtterLedger";
            UpdateNavigationState();
        }
    }

    /// <summary>
    /// Command to skip the current optional step (e.g., Amazon Setup).
    /// </summary>
    [RelayCommand]
    private async Task SkipStepAsync()
    {
        // Unlike GoNextAsync, nothing is saved here, so entries made on the skipped step do not
        // reach WizardState.
        var nextStep = GetNextApplicableStep(CurrentStep);
        if (nextStep is not null)
        {
            CurrentStep = nextStep.Value;
            NavigateToStep(CurrentStep);
        }
        else
        {
            CompleteWizard();
        }
    }

    /// <summary>
    /// Gets the list of applicable step numbers based on current wizard state.
    /// Steps are dynamically included/excluded based on feature selections.
    /// </summary>
    private List<int> GetApplicableSteps()
    {
        // List order is the display order and ids stay fixed per screen. With every feature on the
        // order is 1,2,3,11,4,5,6,7,8,9,10 and TotalSteps is 11; with all optional ones off it is
        // 1,2,4,7,8,9,10 and TotalSteps is 7.
        var steps = new List<int> { 1, 2 }; // Business type + Feature selection always included

        if (State.WantsAmazon)
            steps.Add(3); // Amazon Setup

        // Marketplace Setup uses id 11 but sits right after Amazon, so DisplayStep comes from its
        // list index, not from the id.
        if (State.WantsMarketplaces)
            steps.Add(11); // Marketplace Setup

        steps.Add(4); // Categorization Intro

        if (State.WantsBanking)
            steps.Add(5); // Bank Sync

        if (State.WantsInvestments)
            steps.Add(6); // Investment Sync

        // Core steps - always included
        steps.Add(7);  // AI Category Assistant
        steps.Add(8);  // Import Data
        steps.Add(9);  // Backup Setup
        steps.Add(10); // Privacy Setup

        return steps;
    }

    /// <summary>
    /// Gets the next applicable step after the current step, or null if at the end.
    /// </summary>
    private int? GetNextApplicableStep(int currentStep)
    {
        var applicableSteps = GetApplicableSteps();
        // The list is rebuilt on each call, so feature choices saved on step 2 decide the steps
        // that follow it. An id not in the list gives index -1 and a null result, which sends
        // GoNextAsync to the completion screen.
        var currentIndex = applicableSteps.IndexOf(currentStep);
        
        if (currentIndex >= 0 && currentIndex < applicableSteps.Count - 1)
        {
            return applicableSteps[currentIndex + 1];
        }
        
        return null;
    }

    /// <summary>
    /// Gets the previous applicable step before the current step, or null if at the beginning.
    /// </summary>
    private int? GetPreviousApplicableStep(int currentStep)
    {
        var applicableSteps = GetApplicableSteps();
        var currentIndex = applicableSteps.IndexOf(currentStep);
        
        // Index 0 (step 1) and a missing id both give null, which GoBack treats as a return to the
        // welcome screen.
        if (currentIndex > 0)
        {
            return applicableSteps[currentIndex - 1];
        }
        
        return null;
    }

    /// <summary>
    /// Command to complete setup and show the completion screen.
    /// </summary>
    [RelayCommand]
    private void FinishSetup()
    {
        CompleteWizard();
    }

    /// <summary>
    /// Command to sync bank transactions and exit the wizard.
    /// </summary>
    [RelayCommand]
    private void SyncBankTransactions()
    {
        SaveDontShowAgainSetting();
        WizardCompleted?.Invoke(this, new SetupWizardCompletedEventArgs(wasSkipped: false, nextAction: WizardNextAction.SyncBank));
    }

    /// <summary>
    /// Command to start the guided tour immediately.
    /// </summary>
    [RelayCommand]
    private void TakeQuickTour()
    {
        SaveDontShowAgainSetting();
        WizardCompleted?.Invoke(this, new SetupWizardCompletedEventArgs(wasSkipped: false, nextAction: WizardNextAction.StartTour));
    }

    /// <summary>
    /// Command to go to the dashboard after completion.
    /// </summary>
    [RelayCommand]
    private void GoToDashboard()
    {
        SaveDontShowAgainSetting();
        WizardCompleted?.Invoke(this, new SetupWizardCompletedEventArgs(wasSkipped: false, nextAction: WizardNextAction.Dashboard));
    }

    private void NavigateToStep(int stepNumber)
    {
        // Update state
        State.CurrentStep = stepNumber;

        // Create the appropriate step ViewModel
        var stepViewModel = stepNumber switch
        {
            1 => _businessTypeFactory(State) as ViewModelBase,
            2 => _featureSelectionFactory(State),
            3 => _amazonSetupFactory(State),
            4 => _categorizationIntroFactory(State),
            5 => CreateBankSyncStep(),
            6 => CreateInvestmentSyncStep(),
            7 => _aiCategoryFactory(State),
            8 => _importDataFactory(State),
            9 => _backupSetupFactory(State),
            10 => _privacySetupFactory(State),
            11 => _marketplaceSetupFactory(State),
            _ => null
        };

        CurrentStepViewModel = stepViewModel;

        // Update title
        StepTitle = stepNumber switch
        {
            1 => "Tell us about yourself",
            2 => "Which features do you need?",
            3 => "Amazon Purchases",
            4 => "Meet Your Categorization Assistant",
            5 => "Connect Your Bank",
            6 => "Investment Accounts",
            7 => "Smart Categorization",
            8 => "Import Existing Data",
            9 => "Protect Your Data",
            10 => "Privacy Settings",
            11 => "Marketplace Sales",
            _ => "Setup"
        };
        
        UpdateNavigationState();
        // ProgressText is also computed, so it is raised here after CurrentStep and the flags have
        // changed.
        OnPropertyChanged(nameof(ProgressText));
    }

    private BankSyncStepViewModel CreateBankSyncStep()
    {
        var vm = _bankSyncFactory(State);
        // Each visit to step 5 makes a new view model and subscribes again; the wizard re-raises
        // the request as its own event with itself as the sender.
        vm.LaunchSimpleFINSetupRequested += OnSimpleFINSetupRequested;
        return vm;
    }

    private InvestmentSyncStepViewModel CreateInvestmentSyncStep()
    {
        var vm = _investmentSyncFactory(State);
        // Same forwarding as the bank step: each visit to step 6 makes a new view model and
        // subscribes again.
        vm.LaunchSnapTradeSetupRequested += OnSnapTradeSetupRequested;
        return vm;
    }

    private void OnSimpleFINSetupRequested(object? sender, EventArgs e)
    {
        OpenSimpleFINSettingsRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnSnapTradeSetupRequested(object? sender, EventArgs e)
    {
        OpenSnapTradeSettingsRequested?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateNavigationState()
    {
        // Back is off on both the welcome and completion screens; Continue is off only on
        // completion.
        CanGoBack = !IsOnWelcomeScreen && !IsOnCompletionScreen;
        CanContinue = !IsOnCompletionScreen;
        // TotalSteps and DisplayStep are computed properties with no backing field, so they must
        // be announced by hand after each step or feature change.
        OnPropertyChanged(nameof(TotalSteps));
        OnPropertyChanged(nameof(DisplayStep));
    }

    private void CompleteWizard()
    {
        State.IsComplete = true;
        State.CompletedAt = DateTime.UtcNow;

        // Save all feature preferences to settings
        SaveFeaturePreferences();

        IsOnCompletionScreen = true;
        CurrentStepViewModel = null;
        StepTitle = "You're all set!";
        UpdateNavigationState();
        OnPropertyChanged(nameof(ProgressText));
    }

    private void SaveFeaturePreferences()
    {
        _desktopSettingsService.FeatureMileageEnabled = State.WantsMileageTracking;
        _desktopSettingsService.FeatureInvoicesEnabled = State.WantsInvoicing;
        _desktopSettingsService.FeatureInvestmentsEnabled = State.WantsInvestments;
        _desktopSettingsService.FeatureBankingEnabled = State.WantsBanking;
        _desktopSettingsService.FeatureAmazonEnabled = State.WantsAmazon;
        _desktopSettingsService.FeatureBudgetsEnabled = State.WantsBudgets;
        _desktopSettingsService.FeatureScheduledEnabled = State.WantsScheduledPayments;
        _desktopSettingsService.FeatureBillsEnabled = State.WantsBills;
        _desktopSettingsService.FeatureSubscriptionsEnabled = State.WantsSubscriptions;
        _desktopSettingsService.FeatureMarketplacesEnabled = State.WantsMarketplaces;

        // Save privacy/telemetry selection from the privacy step
        if (CurrentStepViewModel is PrivacySetupStepViewModel privacyStep)
        {
            var telemetryLevel = privacyStep.GetSelectedLevel();
            _desktopSettingsService.TelemetryLevel = telemetryLevel;
            // Crash reporting follows the privacy level, turned on at CrashReports or above.
            _desktopSettingsService.CrashReportingEnabled = telemetryLevel >= TelemetryLevel.CrashReports;
        }
    }

    private void SaveDontShowAgainSetting()
    {
        if (DontShowAgain)
        {
            _desktopSettingsService.ShowSetupWizardOnFileCreation = false;
        }
    }
}

/// <summary>
/// Event arguments for when the setup wizard is completed.
/// </summary>
public class SetupWizardCompletedEventArgs : EventArgs
{
    /// <summary>
    /// Gets whether the wizard was skipped (as opposed to completed).
    /// </summary>
    public bool WasSkipped { get; }

    /// <summary>
    /// Gets the action the user chose after completion.
    /// </summary>
    public WizardNextAction NextAction { get; }

    /// <summary>
    /// NextAction defaults to Dashboard when only wasSkipped is passed.
    /// </summary>
    public SetupWizardCompletedEventArgs(bool wasSkipped, WizardNextAction nextAction = WizardNextAction.Dashboard)
    {
        WasSkipped = wasSkipped;
        NextAction = nextAction;
    }
}
