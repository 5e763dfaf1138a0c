using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using Serilog;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel for the QuickBooks Online migration wizard.
/// Orchestrates the multi-step import workflow.
/// </summary>
public partial class QboMigrationWizardViewModel : ViewModelBase, ICacheableViewModel
{
    private readonly QboMigrationService _migrationService;
    private readonly INavigationService? _navigationService;
    private readonly IFileManagementService? _fileManagementService;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly IBackupService? _backupService;
    private readonly IDesktopSettingsService? _settingsService;
    private readonly ILogger<QboMigrationWizardViewModel>? _logger;

    /// <summary>
    /// Gets the UI steps for the wizard indicator.
    /// </summary>
    public ObservableCollection<WizardStep> Steps { get; } = new();

    /// <summary>
    /// Gets or sets the current step index (0-based).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(IsLastStep))]
    [NotifyPropertyChangedFor(nameof(NextButtonText))]
    [NotifyPropertyChangedFor(nameof(CurrentStepContent))]
    [NotifyPropertyChangedFor(nameof(ShowNavigationButtons))]
    private int _currentStepIndex;

    /// <summary>
    /// Gets or sets whether an import is in progress.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNavigationButtons))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private bool _isImporting;

    /// <summary>
    /// Gets or sets whether the migration is complete (success or failure).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNavigationButtons))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    private bool _isComplete;

    /// <summary>
    /// Gets or sets whether the wizard is performing a navigation operation.
    /// Used to prevent double-clicks and show loading state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private bool _isNavigating;

    /// <summary>
    /// Gets or sets the user-friendly status message for the current navigation operation.
    /// Example: "Loading account mappings...", "Generating preview...", "Starting import..."
    /// </summary>
    [ObservableProperty]
    private string _navigationStatus = string.Empty;

    /// <summary>
    /// Gets or sets whether there is an error during navigation.
    /// </summary>
    [ObservableProperty]
    private bool _hasError;

    /// <summary>
    /// Gets or sets the error message to display to the user.
    /// </summary>
    [ObservableProperty]
    private string _errorMessage = string.Empty;

    /// <summary>
    /// Gets or sets the detailed error information for debugging.
    /// </summary>
    [ObservableProperty]
    private string _errorDetails = string.Empty;

    /// <summary>
    /// Gets or sets the analysis result from the file upload step.
    /// </summary>
    [ObservableProperty]
    private QboMigrationAnalysisDto? _analysisResult;

    /// <summary>
    /// Gets the account mappings for the current import.
    /// </summary>
    public ObservableCollection<AccountMappingDto> AccountMappings { get; } = new();

    /// <summary>
    /// Gets the category mappings for the current import.
    /// </summary>
    public ObservableCollection<CategoryMappingDto> CategoryMappings { get; } = new();

    /// <summary>
    /// Gets or sets the payee creation options.
    /// </summary>
    [ObservableProperty]
    private PayeeOptionsDto _payeeOptions = new() { AutoCreatePayees = true, LinkPayeesToCategories = true };

    /// <summary>
    /// Gets the back button enabled state.
    /// </summary>
    public bool CanGoBack => CurrentStepIndex > 0 && !IsImporting && !IsComplete && !IsNavigating;

    /// <summary>
    /// Gets the next button enabled state.
    /// </summary>
    public bool CanGoNext => ValidateCurrentStep() && !IsImporting && !IsNavigating;

    /// <summary>
    /// Gets whether the current step is the last step.
    /// </summary>
    public bool IsLastStep => CurrentStepIndex == 5; // Results step is last (6 steps: 0-5)

    /// <summary>
    /// Gets whether navigation buttons should be shown.
    /// </summary>
    public bool ShowNavigationButtons => !IsImporting && !IsComplete;

    /// <summary>
    /// Gets the next button text based on current step.
    /// </summary>
    public string NextButtonText => CurrentStepIndex switch
    {
        0 => "Analyze File",      // FileUpload step
        1 => "Next: Preview",     // AccountMapping step (auto-generates preview)
        3 => "Import Now",        // Preview step
        4 => "View Results",      // Progress step
        5 => "Done",              // Results step
        _ => "Next"
    };

    /// <summary>
    /// Gets the File Analysis step ViewModel.
    /// </summary>
    public QboFileAnalysisStepViewModel FileAnalysisStep { get; }

    /// <summary>
    /// Gets the Account Mapping step ViewModel.
    /// </summary>
    public QboAccountMappingStepViewModel AccountMappingStep { get; }

    /// <summary>
    /// Gets the Category Mapping step ViewModel.
    /// </summary>
    public QboCategoryMappingStepViewModel CategoryMappingStep { get; }

    /// <summary>
    /// Gets the Preview step ViewModel.
    /// </summary>
    public QboPreviewStepViewModel PreviewStep { get; }

    /// <summary>
    /// Gets the Progress step ViewModel.
    /// </summary>
    public QboImportProgressStepViewModel ProgressStep { get; }

    /// <summary>
    /// Gets the Results step ViewModel.
    /// </summary>
    public QboResultsStepViewModel ResultsStep { get; }

    /// <summary>
    /// Gets the currently selected step content for display.
    /// </summary>
    public object? CurrentStepContent => CurrentStepIndex switch
    {
        0 => FileAnalysisStep,
        1 => AccountMappingStep,
        2 => CategoryMappingStep,
        3 => PreviewStep,
        4 => ProgressStep,
        5 => ResultsStep,
        _ => null
    };

    /// <summary>
    /// Gets or sets the top level for file dialogs.
    /// </summary>
    public Avalonia.Controls.TopLevel? TopLevel
    {
        // The file dialog host lives on the analysis step, so this property only forwards to it
        // and keeps no state of its own.
        get => FileAnalysisStep.TopLevel;
        set => FileAnalysisStep.TopLevel = value;
    }

    /// <summary>
    /// Event raised when the wizard is complete and should be closed.
    /// </summary>
    public Action? OnComplete { get; set; }

    /// <summary>
    /// Event raised when the user cancels the wizard.
    /// </summary>
    public Action? OnCancel { get; set; }

    #region ICacheableViewModel Implementation

    /// <inheritdoc/>
    public bool ShouldCache => IsImporting || AnalysisResult != null || CurrentStepIndex > 0;

    /// <inheritdoc/>
    public void OnRestoredFromCache()
    {
        // Notify UI that state has been restored
        Log.Information("[QboMigrationWizard] OnRestoredFromCache called - CurrentStepIndex={StepIndex}, IsImporting={IsImporting}, IsComplete={IsComplete}",
            CurrentStepIndex, IsImporting, IsComplete);

        // Force re-evaluation of computed properties
        OnPropertyChanged(nameof(IsImporting));
        // Restoring does not change the backing fields, so dependent bindings are raised
        // explicitly to make a reattached view pick up the cached state.
        OnPropertyChanged(nameof(IsComplete));
        OnPropertyChanged(nameof(ShowNavigationButtons));
        OnPropertyChanged(nameof(CurrentStepContent));
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the QboMigrationWizardViewModel.
    /// </summary>
    public QboMigrationWizardViewModel(
        QboMigrationService migrationService,
        INavigationService? navigationService = null,
        IFileManagementService? fileManagementService = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        IBackupService? backupService = null,
        IDesktopSettingsService? settingsService = null,
        ILogger<QboMigrationWizardViewModel>? logger = null)
    {
        _migrationService = migrationService;
        _navigationService = navigationService;
        _fileManagementService = fileManagementService;
        _cacheInvalidationService = cacheInvalidationService;
        _backupService = backupService;
        _settingsService = settingsService;
        _logger = logger;

        // Initialize step ViewModels
        FileAnalysisStep = new QboFileAnalysisStepViewModel(migrationService);
        AccountMappingStep = new QboAccountMappingStepViewModel();
        CategoryMappingStep = new QboCategoryMappingStepViewModel();
        PreviewStep = new QboPreviewStepViewModel();
        ProgressStep = new QboImportProgressStepViewModel(migrationService);
        ResultsStep = new QboResultsStepViewModel();

        // Subscribe to step events
        FileAnalysisStep.OnAnalysisComplete = OnFileAnalysisComplete;
        ProgressStep.OnImportComplete = OnImportComplete;

        // Subscribe to child ViewModel property changes to update navigation state
        FileAnalysisStep.PropertyChanged += (s, e) =>
        {
            // CanGoNext reads each child's CanProceed, so a change in a child must be raised here
            // or the Next button keeps a stale enabled state.
            if (e.PropertyName == nameof(FileAnalysisStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        AccountMappingStep.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(AccountMappingStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        CategoryMappingStep.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(CategoryMappingStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        PreviewStep.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(PreviewStep.CanProceed))
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        };

        InitializeSteps();
    }

    /// <summary>
    /// Initializes a new instance of the QboMigrationWizardViewModel for design-time use.
    /// </summary>
    public QboMigrationWizardViewModel()
    {
        // The design-time constructor leaves the service null; the load, preview and import
        // helpers check for null and return without doing anything.
        _migrationService = null!;
        FileAnalysisStep = new QboFileAnalysisStepViewModel();
        AccountMappingStep = new QboAccountMappingStepViewModel();
        CategoryMappingStep = new QboCategoryMappingStepViewModel();
        PreviewStep = new QboPreviewStepViewModel();
        ProgressStep = new QboImportProgressStepViewModel();
        ResultsStep = new QboResultsStepViewModel();
        InitializeSteps();
    }

    /// <summary>
    /// Initializes the wizard step indicators.
    /// </summary>
    private void InitializeSteps()
    {
        Steps.Add(new WizardStep { StepNumber = 1, Title = "File Analysis", IsActive = true });
        Steps.Add(new WizardStep { StepNumber = 2, Title = "Accounts" });
        Steps.Add(new WizardStep { StepNumber = 3, Title = "Preview" });
        Steps.Add(new WizardStep { StepNumber = 4, Title = "Import" });
        Steps.Add(new WizardStep { StepNumber = 5, Title = "Results", IsLast = true });
    }

    /// <summary>
    /// Refreshes the back command and step content when the step changes.
    /// </summary>
    partial void OnCurrentStepIndexChanged(int value)
    {
        BackCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CurrentStepContent));
    }

    /// <summary>
    /// Updates the step states based on current step.
    /// </summary>
    private void UpdateStepStates()
    {
        // Step 2 (Category Mapping) is hidden in UI for simplicity
        var stepToIndicatorMap = CurrentStepIndex switch
        {
            0 => 0, // FileAnalysis
            1 => 1, // AccountMapping
            3 => 2, // Preview (index 3 but indicator 2)
            4 => 3, // Progress
            5 => 4, // Results
            _ => 0
        };

        // Six step indices map onto five indicators because index 2 (category mapping) has no
        // indicator; for example index 3 lights indicator 2 and marks indicators 0 and 1
        // completed. Any index outside the switch falls back to indicator 0.
        for (int i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsCompleted = i < stepToIndicatorMap;
            Steps[i].IsActive = i == stepToIndicatorMap;
        }
    }

    /// <summary>
    /// Determines if the current step allows proceeding.
    /// </summary>
    private bool ValidateCurrentStep() => CurrentStepIndex switch
    {
        0 => FileAnalysisStep.CanProceed,
        1 => AccountMappingStep.CanProceed,
        3 => PreviewStep.CanProceed,
        4 => false, // Import in progress
        5 => true,  // Can always close results
        _ => false
    };

    /// <summary>
    /// Called when file analysis completes.
    /// </summary>
    private void OnFileAnalysisComplete(QboMigrationAnalysisDto analysis)
    {
        AnalysisResult = analysis;
        // Note: Don't auto-advance - let the Back/Next buttons handle navigation
        OnPropertyChanged(nameof(CanGoNext));
    }

    /// <summary>
    /// Called when the import completes.
    /// </summary>
    private void OnImportComplete(MigrationResultDto result)
    {
        // Flags are cleared before CurrentStepIndex becomes 5 so that CanGoNext, CanGoBack and
        // ShowNavigationButtons are already correct when the Results step appears.
        IsImporting = false;
        // The import-in-progress marker set in StartImportAsync is released here on completion;
        // Cancel releases it on the other path.
        _fileManagementService?.SetImportInProgress(false);
        IsComplete = true;

        // Set results and navigate to results step
        ResultsStep.Initialize(result);
        CurrentStepIndex = 5; // Results step
        UpdateStepStates();

        // Invalidate caches on success for any accounts/transactions created
        _logger?.LogInformation(
            "[QboMigration] Import completed. Created {AccountCount} accounts, {TransactionCount} transactions. Invalidating caches.",
            result.AccountsCreated.Count,
            result.TransactionsImported);
        // The cache is invalidated on completion as well as in CompleteAsync, so views opened
        // before the user presses Done still reload the imported data.
        _cacheInvalidationService?.InvalidateAll("QboMigration:ImportComplete");
    }

    /// <summary>
    /// Navigates to the previous step.
    /// </summary>
    [RelayCommand]
    private void Back()
    {
        if (CurrentStepIndex > 0 && !IsImporting)
        {
            // Step 3 (Preview) should skip step 2 (CategoryMapping) and go back to step 1 (AccountMapping)
            if (CurrentStepIndex == 3)
            {
                // Back from Preview jumps straight to AccountMapping, mirroring Next, which skips
                // index 2; a plain decrement would land on the category step, which has no
                // indicator and whose CanGoNext is always false.
                CurrentStepIndex = 1; // AccountMapping step
            }
            else
            {
                CurrentStepIndex--;
            }
            UpdateStepStates();
        }
    }

    /// <summary>
    /// Navigates to the next step or performs the final action.
    /// </summary>
    [RelayCommand]
    private async Task NextAsync()
    {
        // IsNavigating guards against a second click while an awaited step is still running, since
        // both the step and the next click would act on the same CurrentStepIndex.
        if (!ValidateCurrentStep() || IsNavigating)
        {
            return;
        }

        try
        {
            // Clear any previous error and start loading
            HasError = false;
            IsNavigating = true;

            // Set specific status message based on current step
            NavigationStatus = GetNavigationStatusForStep(CurrentStepIndex);

            switch (CurrentStepIndex)
            {
                case 0: // FileUpload -> AccountMapping
                    // With no analysis result the index still advances to AccountMapping, but
                    // without mappings loaded or the step initialised.
                    if (AnalysisResult != null)
                    {
                        // Load default mappings
                        await LoadDefaultMappingsAsync();
                        // AccountMappingStep is initialised only after the default mappings are
                        // loaded, because it receives the AccountMappings collection filled by the
                        // awaited call.
                        AccountMappingStep.Initialize(AnalysisResult, AccountMappings);
                    }
                    break;

                case 1: // AccountMapping -> Preview (auto-generate)
                    await GeneratePreviewAsync();
                    // Next from AccountMapping skips index 2 entirely; category mappings still
                    // come from CategoryMappingStep, which LoadDefaultMappingsAsync already filled
                    // with defaults.
                    CurrentStepIndex = 3; // Go directly to Preview
                    UpdateStepStates();
                    // Returning here skips the shared increment below, which would otherwise move
                    // from 3 to 4 and start on the progress step without importing.
                    return; // Skip the default navigation

                case 3: // Preview -> Progress
                    await StartImportAsync();
                    // StartImportAsync sets index 4 itself, so falling through to the increment
                    // would push the wizard onto Results before the import finishes.
                    return; // Don't navigate, stay on progress

                case 5: // Results -> Done
                    NavigationStatus = "Loading your data...";
                    await CompleteAsync();
                    return;
            }

            CurrentStepIndex++;
            UpdateStepStates();
        }
        catch (Exception ex)
        {
            // Set error state with user-friendly message
            HasError = true;
            ErrorMessage = GetUserFriendlyErrorMessage(ex);
            ErrorDetails = FormatExceptionDetails(ex);
        }
        finally
        {
            // The finally block runs on every path, including the early returns from the switch,
            // so the loading state is always cleared.
            IsNavigating = false;
            NavigationStatus = string.Empty;
        }
    }

    /// <summary>
    /// Gets a user-friendly status message for the current navigation operation.
    /// </summary>
    private string GetNavigationStatusForStep(int stepIndex) => stepIndex switch
    {
        0 => "Loading account mappings...",
        1 => "Generating preview...",
        3 => "Starting import...",
        _ => "Processing..."
    };

    /// <summary>
    /// Gets a user-friendly error message from an exception.
    /// </summary>
    private static string GetUserFriendlyErrorMessage(Exception ex)
    {
        return ex switch
        {
            FileNotFoundException => "The selected file could not be found.",
            UnauthorizedAccessException => "Access to the file was denied.",
            RenlaRa.Application.Common.Exceptions.ValidationException => "Validation failed during import.",
            InvalidOperationException ioEx when ioEx.Message.Contains("amount") =>
                "Some transactions have invalid amounts and cannot be imported.",
            _ => "An error occurred during import. Please check the file format and try again."
        };
    }

    /// <summary>
    /// Formats detailed error information for debugging.
    /// Includes all validation errors if present.
    /// </summary>
    private static string FormatExceptionDetails(Exception ex)
    {
        // For ValidationException, show all error messages
        if (ex is RenlaRa.Application.Common.Exceptions.ValidationException validationEx && validationEx.Errors.Count > 0)
        {
            // Each validation error becomes one "key: message" line, so a key with three messages
            // gives three lines.
            return string.Join("\n", validationEx.Errors.SelectMany(kvp =>
                kvp.Value.Select(msg => $"{kvp.Key}: {msg}")));
        }

        // For other exceptions, return the message
        return ex.Message;
    }

    /// <summary>
    /// Dismisses the current error.
    /// </summary>
    [RelayCommand]
    private void DismissError()
    {
        HasError = false;
        ErrorMessage = string.Empty;
        ErrorDetails = string.Empty;
    }

    /// <summary>
    /// Loads default account and category mappings.
    /// </summary>
    private async Task LoadDefaultMappingsAsync()
    {
        if (AnalysisResult == null || _migrationService == null)
        {
            return;
        }

        // Default account mappings
        // Pass exported account list from parsed QBO file (if available)
        var exportedAccounts = FileAnalysisStep.ParsedAccounts;
        var accountMappings = await _migrationService.CreateDefaultAccountMappingsAsync(AnalysisResult, exportedAccounts);
        AccountMappings.Clear();
        foreach (var mapping in accountMappings)
        {
            AccountMappings.Add(mapping);
        }

        // Default category mappings
        var categoryMappings = await _migrationService.CreateDefaultCategoryMappingsAsync(AnalysisResult);
        _logger?.LogInformation("[QboMigration] Created {Count} default category mappings ({Hierarchical} hierarchical)",
            categoryMappings.Count,
            categoryMappings.Count(m => m.NewCategoryName.Contains(':')));
        CategoryMappings.Clear();
        foreach (var mapping in categoryMappings)
        {
            CategoryMappings.Add(mapping);
        }

        // Initialize ViewModels with data (auto-selects default actions)
        CategoryMappingStep.Initialize(AnalysisResult, categoryMappings);

        // Update payee options
        PayeeOptions = new PayeeOptionsDto
        {
            AutoCreatePayees = true,
            LinkPayeesToCategories = true,
            PayeeCount = AnalysisResult.UniquePayeeCount
        };
    }

    /// <summary>
    /// Generates a transaction preview.
    /// </summary>
    private async Task GeneratePreviewAsync()
    {
        if (AnalysisResult == null || _migrationService == null)
        {
            return;
        }

        var filePath = FileAnalysisStep.FilePath;
        var accountsFilePath = FileAnalysisStep.AccountsFilePath;
        var accountMappings = AccountMappingStep.GetMappings();
        var categoryMappings = CategoryMappingStep.GetMappings();

        // Generate preview using full transaction data directly from QBO file
        // This preserves raw transaction details (number, payee, amount, debit, credit, etc.)
        var preview = await _migrationService.GenerateTransactionDetailPreviewAsync(
            filePath,
            accountsFilePath,
            accountMappings,
            categoryMappings,
            PayeeOptions);

        PreviewStep.Initialize(preview);
    }

    /// <summary>
    /// Starts the import process.
    /// </summary>
    private async Task StartImportAsync()
    {
        if (AnalysisResult == null || _migrationService == null)
        {
            return;
        }

        // IsImporting is raised before the backup and the step change so Back, Next and the
        // navigation buttons are disabled for the whole backup and import.
        IsImporting = true;
        _fileManagementService?.SetImportInProgress(true);
        CurrentStepIndex = 4; // Move to progress step
        UpdateStepStates();

        // Create backup before migration (handled by Desktop layer)
        await CreatePreMigrationBackupAsync();

        // Start import with the categories
        var categoryMappings = CategoryMappingStep.GetMappings();

        // Use the same file path loaded in the ViewModel
        // The ViewModel already loaded the file and has the exact file path
        var filePath = FileAnalysisStep.FilePath;
        var accountsFilePath = FileAnalysisStep.AccountsFilePath;
        var accountMappings = AccountMappingStep.GetMappings();

        // The import runs unawaited so NextAsync can return and clear IsNavigating; completion
        // arrives through ProgressStep.OnImportComplete, which moves the wizard to Results.
        _ = ProgressStep.StartImportAsync(filePath, accountsFilePath, accountMappings, categoryMappings, PayeeOptions);
    }

    /// <summary>
    /// Creates a pre-migration backup to protect against data loss.
    /// </summary>
    private async Task CreatePreMigrationBackupAsync()
    {
        if (_backupService == null)
        {
            _logger?.LogWarning("[QboMigration] Backup service not available, skipping pre-migration backup");
            return;
        }

        try
        {
            // Get backup folder from settings or use default
            var backupFolder = _settingsService?.BackupFolder;
            if (string.IsNullOrEmpty(backupFolder))
            {
                backupFolder = _backupService.GetDefaultBackupFolder();
            }

            // Check if a backup was created recently (within 5 minutes)
            var latestBackup = await _backupService.GetLatestBackupAsync(backupFolder);
            // A backup younger than five minutes is reused rather than duplicated; for example one
            // made 120 seconds ago skips this step, and one made 301 seconds ago does not.
            if (latestBackup != null && (DateTime.Now - latestBackup.CreatedDate).TotalMinutes < 5)
            {
                _logger?.LogInformation("[QboMigration] Recent backup exists ({BackupFile}, {Age:F0}s ago), skipping pre-migration backup",
                    latestBackup.FileName,
                    (DateTime.Now - latestBackup.CreatedDate).TotalSeconds);
                return;
            }

            _logger?.LogInformation("[QboMigration] Creating pre-migration backup in {Folder}", backupFolder);

            var backupResult = await _backupService.CreateBackupAsync(backupFolder);

            if (backupResult.Success)
            {
                _logger?.LogInformation("[QboMigration] Pre-migration backup created: {Path}", backupResult.FilePath);

                // Save metadata for the backup
                if (backupResult.FilePath != null)
                {
                    await _backupService.SaveBackupMetadataAsync(backupFolder,
                        Path.GetFileName(backupResult.FilePath),
                        "Pre-migration backup",
                        "auto");
                }
            }
            else
            {
                _logger?.LogWarning("[QboMigration] Pre-migration backup failed: {Error}. Continuing with migration.",
                    backupResult.ErrorMessage);
            }
        }
        catch (Exception ex)
        {
            // Don't fail migration if backup fails - backup failure should not block user from importing
            _logger?.LogWarning(ex, "[QboMigration] Pre-migration backup failed. Continuing with migration.");
        }
    }

    /// <summary>
    /// Completes the wizard.
    /// </summary>
    private async Task CompleteAsync()
    {
        await Task.Yield();
        // OnComplete runs before the reset and navigation, so the handler still sees the finished
        // wizard state.
        OnComplete?.Invoke();

        // CRITICAL: Invalidate ALL caches so new tabs show the imported data
        _logger?.LogInformation("[QboMigration] Import complete. Invalidating all caches.");
        _cacheInvalidationService?.InvalidateAll("QboMigration");

        // Remove QBO Migration option from sidebar since migration is complete
        if (_settingsService != null)
        {
            // Hiding the sidebar option happens only on the Done path; Cancel and Close leave it
            // visible.
            _settingsService.ShowQboMigrationOption = false;
            _logger?.LogInformation("[QboMigration] QBO Migration option hidden after successful completion");
        }

        // Full reset of wizard state so next migration starts fresh
        ResetWizard();

        // Navigate back to Banking Center to trigger fresh data refresh
        _navigationService?.NavigateTo(typeof(Banking.BankingCenterViewModel), null);
    }

    /// <summary>
    /// Resets the wizard to its initial state.
    /// Called after successful migration or cancellation.
    /// </summary>
    public void ResetWizard()
    {
        // Clear mappings
        AccountMappings.Clear();
        CategoryMappings.Clear();

        // Clear analysis result
        AnalysisResult = null;

        // Reset payee options
        PayeeOptions = new PayeeOptionsDto { AutoCreatePayees = true, LinkPayeesToCategories = true };

        // Reset step index
        CurrentStepIndex = 0;

        // Reset status flags
        IsImporting = false;
        IsComplete = false;
        HasError = false;
        ErrorMessage = string.Empty;
        ErrorDetails = string.Empty;

        // Reset child step ViewModels
        if (FileAnalysisStep != null)
        {
            // Only the file paths of the analysis step are cleared; the other step view models
            // keep their data until they are initialised again.
            FileAnalysisStep.FilePath = null;
            FileAnalysisStep.AccountsFilePath = null;
        }
    }

    /// <summary>
    /// Cancels the wizard and closes the tab.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // If import is in progress, cancel it
        if (IsImporting)
        {
            // The cancel command runs before OnCancel and the reset, while the import state still
            // shows an active import.
            ProgressStep.CancelImportCommand.Execute(null);
            _fileManagementService?.SetImportInProgress(false);
        }

        OnCancel?.Invoke();

        // Full reset of wizard state
        ResetWizard();

        // Navigate back to Banking Center
        _navigationService?.NavigateTo(typeof(Banking.BankingCenterViewModel), null);
    }

    /// <summary>
    /// Closes the wizard and navigates away (same as Cancel).
    /// Used when user clicks the close button after completion.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        Cancel();
    }
}
