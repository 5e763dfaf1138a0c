using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.StatementExtractor.Commands.PublishParser;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Services;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// Main wizard view model that orchestrates the 6-step statement extractor flow:
/// SelectPdf → Verify → Generate → TestResults → Feedback (conditional) → Publish
/// </summary>
public partial class StatementExtractorWizardViewModel : ViewModelBase
{
    private readonly ILogger<StatementExtractorWizardViewModel>? _logger;
    private readonly INavigationService? _navigationService;

    /// <summary>Shared state across all wizard steps.</summary>
    public StatementExtractorWizardState State { get; } = new();

    // Wizard navigation state
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(IsLastStep))]
    [NotifyPropertyChangedFor(nameof(NextButtonText))]
    [NotifyPropertyChangedFor(nameof(CurrentStepContent))]
    [NotifyPropertyChangedFor(nameof(ShowNavigationButtons))]
    private int _currentStepIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNavigationButtons))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private bool _isWorking;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private string _errorDetails = string.Empty;

    /// <summary>Wizard step titles for the top bar.</summary>
    public ObservableCollection<WizardStep> Steps { get; } = [];

    // ── Computed navigation properties ─────────────────────────────────

    /// <summary>Whether the Back button is enabled.</summary>
    public bool CanGoBack => CurrentStepIndex > 0 && !IsWorking;

    /// <summary>Whether the Next button is enabled (current step passes validation).</summary>
    public bool CanGoNext => ValidateCurrentStep() && !IsWorking;

    /// <summary>Whether this is the final step 5 of the visible wizard.</summary>
    public bool IsLastStep => CurrentStepIndex == 5;

    /// <summary>Hide navigation buttons while a step is working.</summary>
    public bool ShowNavigationButtons => !IsWorking; // show unless working; each step handles its own buttons

    /// <summary>Label for the primary Next button based on current step.</summary>
    public string NextButtonText => CurrentStepIndex switch
    {
        0 => "Analyze",
        1 => "Generate Parser",
        2 => "Next",
        3 => "Looks Good!",
        4 => "Re-generate",
        5 => "Done",
        _ => "Next"
    };

    // ── Step view model instances ──────────────────────────────────────

    /// <summary>Step 0: PDF selection.</summary>
    public SelectPdfStepViewModel SelectPdfStep { get; }

    /// <summary>Step 1: Balance verification and Q&A interview.</summary>
    public VerifyBalancesStepViewModel VerifyBalancesStep { get; }

    /// <summary>Step 2: AI parser generation with thinking view.</summary>
    public GenerateParserStepViewModel GenerateParserStep { get; }

    /// <summary>Step 3: Test results display.</summary>
    public TestResultsStepViewModel TestResultsStep { get; }

    /// <summary>Step 4: AI feedback chat loop.</summary>
    public FeedbackStepViewModel FeedbackStep { get; }

    /// <summary>Step 5: Publish.</summary>
    public PublishStepViewModel PublishStep { get; }

    /// <summary>The view model for the currently displayed step.</summary>
    public object? CurrentStepContent => CurrentStepIndex switch
    {
        0 => SelectPdfStep,
        1 => VerifyBalancesStep,
        2 => GenerateParserStep,
        3 => TestResultsStep,
        4 => FeedbackStep,
        5 => PublishStep,
        _ => null
    };

    // ── Constructor ────────────────────────────────────────────────────

    /// <summary>Initializes the wizard view model with all step view models and dependencies.</summary>
    public StatementExtractorWizardViewModel(
        IMediator mediator,
        IParserGenerationService parserGenerationService,
        ILogger<StatementExtractorWizardViewModel> logger,
        INavigationService? navigationService = null,
        ILoggerFactory? loggerFactory = null)
    {
        _logger = logger;
        _navigationService = navigationService;
        SelectPdfStep = new SelectPdfStepViewModel(State);
        VerifyBalancesStep = new VerifyBalancesStepViewModel(State, parserGenerationService, mediator, loggerFactory?.CreateLogger<VerifyBalancesStepViewModel>());
        GenerateParserStep = new GenerateParserStepViewModel(State, parserGenerationService);
        TestResultsStep = new TestResultsStepViewModel(State);
        FeedbackStep = new FeedbackStepViewModel(State);
        PublishStep = new PublishStepViewModel(State, mediator);

        // Forward validation changes to wizard's own CanGoNext/Next properties
        SelectPdfStep.PropertyChanged += (_, e) =>
        {
            // Steps 0, 1 and 4 forward CanProceed here, so CanGoNext follows each step's
            // validation as well as index and IsWorking changes.
            if (e.PropertyName == nameof(SelectPdfStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        VerifyBalancesStep.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(VerifyBalancesStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        FeedbackStep.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(FeedbackStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        InitializeSteps();
    }

    /// <summary>Parameterless constructor for design-time use only.</summary>
    public StatementExtractorWizardViewModel()
    {
        _logger = null;
        SelectPdfStep = new SelectPdfStepViewModel(State);
        VerifyBalancesStep = new VerifyBalancesStepViewModel(State, null!, null!, null);
        GenerateParserStep = new GenerateParserStepViewModel(State, null!);
        TestResultsStep = new TestResultsStepViewModel(State);
        FeedbackStep = new FeedbackStepViewModel(State);
        PublishStep = new PublishStepViewModel(State, null!);
        InitializeSteps();
    }

    private void InitializeSteps()
    {
        // StepNumber is 1-based for display, while CurrentStepIndex and the list positions are
        // 0-based. Only the first step starts active, matching the default index 0.
        Steps.Add(new WizardStep { StepNumber = 1, Title = "Select PDF", IsActive = true });
        Steps.Add(new WizardStep { StepNumber = 2, Title = "Verify" });
        Steps.Add(new WizardStep { StepNumber = 3, Title = "Generate" });
        Steps.Add(new WizardStep { StepNumber = 4, Title = "Test" });
        Steps.Add(new WizardStep { StepNumber = 5, Title = "Feedback" });
        Steps.Add(new WizardStep { StepNumber = 6, Title = "Publish", IsLast = true });
    }

    /// <summary>Validates the current step's content before allowing Next.</summary>
    private bool ValidateCurrentStep() => CurrentStepIndex switch
    {
        0 => SelectPdfStep.CanProceed,
        1 => VerifyBalancesStep.CanProceed,
        2 => true,
        3 => true,
        4 => FeedbackStep.CanProceed,
        5 => true,
        _ => false
    };

    [RelayCommand]
    private async Task NextAsync()
    {
        _logger?.LogInformation("[Wizard] NextAsync called at step {Step} ({StepName})",
            CurrentStepIndex, Steps.Count > CurrentStepIndex ? Steps[CurrentStepIndex].Title : "?");

        // The command can run even when the button is disabled. Validation is repeated here so a
        // non-proceeding step never runs its transition work.
        if (!ValidateCurrentStep())
        {
            _logger?.LogWarning("[Wizard] Validation FAILED for step {Step} — cannot proceed", CurrentStepIndex);
            return;
        }

        try
        {
            // Setting IsWorking hides the navigation buttons and disables Back/Next for the whole
            // await. That stops a second Next or a Back from changing CurrentStepIndex
            // mid-operation.
            IsWorking = true;
            HasError = false;

            if (CurrentStepIndex == 0)
            {
                _logger?.LogInformation("[Wizard] Step 0→1: Select PDF → Verify. PDF={File}, Size={Size} bytes",
                    State.PdfFilename ?? "(null)", State.PdfBytes?.Length ?? 0);
                // The extraction and question building run before the index advances, so step 1
                // opens with its content ready. If this throws, the wizard stays on step 0 and the
                // error banner is shown.
                await VerifyBalancesStep.ExtractAndBuildQuestionsAsync();
                _logger?.LogInformation("[Wizard] Step 0→1 complete. ExtractionComplete={Complete}, Failed={Failed}, Questions={Count}",
                    VerifyBalancesStep.ExtractionComplete, VerifyBalancesStep.ExtractionFailed, VerifyBalancesStep.Questions.Count);
            }
            else if (CurrentStepIndex == 1)
            {
                _logger?.LogInformation("[Wizard] Step 1→2: Verify → Generate. Building interview result...");
                // Build the interview result from the step's Q&A state
                State.InterviewResult = VerifyBalancesStep.BuildInterviewResult();
                _logger?.LogInformation("[Wizard] Step 1→2: Interview result built. Starting parser generation. Bank={Bank}, Type={Type}, FP={FP}",
                    State.BankName, State.AccountType, State.BankFingerprint);

                // Step 2 (GenerateParserStep) handles the generation internally via GenerateAsync.
                await GenerateParserStep.GenerateAsync();
                _logger?.LogInformation("[Wizard] Step 1→2 complete. Parser generation finished.");
            }
            else if (CurrentStepIndex == 2)
            {
                // Generation step — move to test results
                _logger?.LogInformation("[Wizard] Step 2→3: Generate → Test Results. Loading results...");
                TestResultsStep.LoadResults();
                _logger?.LogInformation("[Wizard] Step 2→3 complete. Test results loaded.");
            }
            else if (CurrentStepIndex == 3)
            {
                // "Looks Good!" clicked — skip feedback, go to publish
                _logger?.LogInformation("[Wizard] Step 3→5: Test Results → Publish (skipping feedback — user said 'Looks Good!')");
                PublishStep.RefreshFromState();
                // Step 4 (Feedback) is skipped here, which is why this branch sets the index
                // directly and returns instead of falling through to the shared increment.
                // RefreshFromState runs first so the publish step shows current state when it
                // appears.
                CurrentStepIndex = 5;
                UpdateStepStates();
                return;
            }
            else if (CurrentStepIndex == 4)
            {
                // Feedback step — append to history, reset iteration, go back to generation
                _logger?.LogInformation("[Wizard] Step 4→2→3: Feedback → Re-generate loop. Feedback: \"{Feedback}\", Iteration={Iter}",
                    FeedbackStep.UserFeedback, State.IterationCount + 1);
                // The feedback is recorded and the iteration count bumped before regeneration, so
                // GenerateAsync sees this round's feedback in State. If generation then throws,
                // both changes stay in place and the wizard remains on step 2.
                State.FeedbackHistory.Add(FeedbackStep.UserFeedback);
                State.IterationCount++;

                // Reset to generation step, which will re-run
                CurrentStepIndex = 2;
                UpdateStepStates();
                await GenerateParserStep.GenerateAsync();

                // After re-generation, show results again
                CurrentStepIndex = 3;
                TestResultsStep.LoadResults();
                UpdateStepStates();
                _logger?.LogInformation("[Wizard] Re-generation loop complete. Now at step 3 (Test Results).");
                return; // Don't increment again
            }
            else if (CurrentStepIndex == 5)
            {
                // Done — navigate away
                _logger?.LogInformation("[Wizard] Step 5: Publish — Done. Navigating away.");
                // Navigation is skipped when no navigation service was supplied, as in the
                // design-time constructor.
                _navigationService?.NavigateTo(typeof(BankingCenterViewModel));
                return;
            }

            // Advance to next step
            CurrentStepIndex++;
            UpdateStepStates();
            _logger?.LogInformation("[Wizard] Advanced to step {Step} ({StepName})",
                CurrentStepIndex, Steps.Count > CurrentStepIndex ? Steps[CurrentStepIndex].Title : "?");
        }
        catch (Exception ex)
        {
            // Any failure keeps the current index, because the increment and direct assignments
            // are skipped or come after the awaited work. The user can retry Next or go Back once
            // IsWorking clears.
            _logger?.LogError(ex, "[Wizard] Step {Step} FAILED: {Message}", CurrentStepIndex, ex.Message);
            HasError = true;
            ErrorMessage = "Step failed";
            ErrorDetails = ex.Message;
        }
        finally
        {
            // This runs on every exit path, including validation-passing early returns and
            // exceptions. Without it the navigation buttons would stay hidden and
            // CanGoBack/CanGoNext would stay false.
            IsWorking = false;
        }
    }

    [RelayCommand]
    private void Back()
    {
        if (CurrentStepIndex > 0)
        {
            var previousIndex = CurrentStepIndex;
            // If on feedback, go back to test results (step 3)
            if (CurrentStepIndex == 4)
            {
                CurrentStepIndex = 3;
            }
            else
            {
                CurrentStepIndex--;
            }
            _logger?.LogInformation("[Wizard] Back: step {From} → step {To}", previousIndex, CurrentStepIndex);
            UpdateStepStates();
        }
    }

    /// <summary>Navigate to feedback step from test results.</summary>
    [RelayCommand]
    private void NeedsWork()
    {
        _logger?.LogInformation("[Wizard] NeedsWork: step 3 → step 4 (Feedback)");
        // Sets the index without running any step logic. The test results already loaded for step
        // 3 remain as they are.
        CurrentStepIndex = 4;
        UpdateStepStates();
    }

    [RelayCommand]
    private void DismissError()
    {
        HasError = false;
        ErrorMessage = string.Empty;
        ErrorDetails = string.Empty;
    }

    [RelayCommand]
    private void Cancel()
    {
        _logger?.LogInformation("[Wizard] Cancel requested — navigating away");
        _navigationService?.NavigateTo(typeof(BankingCenterViewModel));
    }

    [RelayCommand]
    private void Close()
    {
        Cancel();
    }

    /// <summary>
    /// Steps below the current index are marked completed and only the current one is active. On
    /// the 3→5 jump this also marks Feedback as completed.
    /// </summary>
    private void UpdateStepStates()
    {
        for (var i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsActive = i == CurrentStepIndex;
            Steps[i].IsCompleted = i < CurrentStepIndex;
        }
    }
}
