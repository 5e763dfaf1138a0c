/*
 * Runs a bank-statement import as a step-by-step wizard. It owns five child step view models,
 * wires their callbacks and PropertyChanged events into its own handlers, and maps one
 * CurrentStepIndex onto the child that should be shown. CSV files take five steps (file, account,
 * field mapping, preview, progress), while any other format skips mapping and takes four, so the
 * same index means different steps depending on IsCsvFile. Next runs a per-format handler that
 * initializes the following step with the file, account and mapping gathered so far, and at the
 * end hands the selected preview rows to the progress step. Finishing, closing or cancelling
 * resets all state and navigates to the banking center.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Application.Import.Templates.Interfaces;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Import.Templates;
using RenlaRa.Desktop.Views.Import.Templates;
using RenlaRa.Infrastructure.AI.WebResearch;

namespace RenlaRa.Desktop.ViewModels.Import
{
    /// <summary>
    /// Multi-step wizard for importing bank statement files.
    /// CSV files get an extra field mapping step.
    /// </summary>
    public partial class ImportWizardViewModel : ViewModelBase, ICacheableViewModel
    {
        /// <summary>
        /// The optional services default to null in the constructor, so uses here go through a null
        /// check or a ?. call, except where they are passed on to the template editor.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly INavigationService _navigationService;
        private readonly IFileManagementService _fileManagementService;
        private readonly ICacheInvalidationService _cacheInvalidationService;
        private readonly IPdfRendererService _pdfRendererService;
        private readonly ITemplateExecutionService _templateExecutionService;
        private readonly ILogger<ImportWizardViewModel> _logger;
        private readonly ILogger<TemplateEditorViewModel> _templateEditorLogger;

        /// <summary>
        /// Logical position in the wizard, not an index into Steps: for non-CSV files index 2 is
        /// Preview and 3 is Progress, while Steps still holds all five headers. Each change
        /// re-raises every derived navigation property listed here.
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
        /// The parsed file from the first step; its Format decides between the five-step CSV path
        /// and the four-step path, so a change re-raises IsCsvFile and TotalSteps.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCsvFile))]
        [NotifyPropertyChangedFor(nameof(TotalSteps))]
        private ImportFileInfo _selectedFile;

        /// <summary>
        /// Mirror of the account chosen in the account step, kept in sync by OnAccountSelected and
        /// OnAccountSelectionStepPropertyChanged; both preview and import need it non-null.
        /// </summary>
        [ObservableProperty]
        private ImportAccountOption _selectedAccount;

        /// <summary>
        /// Set when the user chooses to create an account; the handlers below keep it and
        /// SelectedAccount mutually exclusive.
        /// </summary>
        [ObservableProperty]
        private bool _createNewAccount;

        /// <summary>
        /// Shows the inline account-creation overlay; it is cleared when that dialog reports
        /// created or cancelled.
        /// </summary>
        [ObservableProperty]
        private bool _showQuickAccountDialog;

        /// <summary>
        /// Raised when preview rows flagged as duplicates are selected; the user then either
        /// confirms through ConfirmDuplicateImport or backs out through CancelDuplicateImport.
        /// </summary>
        [ObservableProperty]
        private bool _showDuplicateWarning;

        [ObservableProperty]
        private int _duplicateImportCount;

        /// <summary>
        /// Back is disabled on the first step and while an import runs.
        /// </summary>
        public bool CanGoBack => CurrentStepIndex > 0 && !IsImporting;

        /// <summary>
        /// Re-evaluated only when PropertyChanged for CanGoNext is raised, which the child-step
        /// handlers do whenever a child's readiness may have changed.
        /// </summary>
        public bool CanGoNext => ValidateCurrentStep() && !IsImporting;

        public bool IsLastStep => CurrentStepIndex == Steps.Count - 1;

        /// <summary>
        /// The navigation buttons hide during an import and once the progress step finishes or is
        /// cancelled, leaving only the progress step's own actions.
        /// </summary>
        public bool ShowNavigationButtons => !IsImporting && !ProgressStep.IsComplete && !ProgressStep.IsCancelled;

        public bool IsImporting => ProgressStep.IsImporting;

        public string NextButtonText
        {
            get
            {
                // Preview and progress sit one index later for CSV because of the mapping step.
                // Example: a CSV file at index 3 with zero rows selected shows Close, since Next
                // then completes without importing.
                int previewIndex = IsCsvFile ? 3 : 2;
                int progressIndex = IsCsvFile ? 4 : 3;

                if (CurrentStepIndex == previewIndex)
                {
                    return PreviewStep.SelectedCount <= 0 ? "Close" : "Import";
                }

                if (CurrentStepIndex == progressIndex)
                {
                    return "Close";
                }

                return "Next";
            }
        }

        public FileSelectionStepViewModel FileSelectionStep { get; }

        public AccountSelectionStepViewModel AccountSelectionStep { get; }

        public FieldMappingStepViewModel FieldMappingStep { get; }

        public PreviewStepViewModel PreviewStep { get; }

        public ImportProgressViewModel ProgressStep { get; }

        public bool IsCsvFile => SelectedFile?.Format == ImportFileFormat.CSV;

        /// <summary>
        /// The number of steps the user actually walks through; Steps always holds five headers,
        /// with the mapping header hidden for non-CSV files.
        /// </summary>
        public int TotalSteps => IsCsvFile ? 5 : 4;

        public object CurrentStepContent
        {
            get
            {
                // The same index gives different content: at index 2 a CSV file shows field
                // mapping, while any other format shows the preview. Out-of-range indices yield
                // null.
                if (IsCsvFile)
                {
                    return CurrentStepIndex switch
                    {
                        0 => FileSelectionStep,
                        1 => AccountSelectionStep,
                        2 => FieldMappingStep,
                        3 => PreviewStep,
                        4 => ProgressStep,
                        _ => null
                    };
                }

                return CurrentStepIndex switch
                {
                    0 => FileSelectionStep,
                    1 => AccountSelectionStep,
                    2 => PreviewStep,
                    3 => ProgressStep,
                    _ => null
                };
            }
        }

        /// <summary>
        /// Any selected file counts as unsaved work.
        /// </summary>
        public bool HasChanges => SelectedFile != null;

        public QuickAccountDialogViewModel QuickAccountDialog { get; }

        /// <summary>
        /// True after finishing or viewing transactions and false on cancel; on close it is true
        /// only when at least one row was imported. It stays null until one of these happens.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public Action<ImportWizardViewModel> OnComplete { get; set; }

        public Action OnCancel { get; set; }

        public Action OnViewTransactions { get; set; }

        /// <summary>
        /// Forwarded to the file step; the template editor is shown modally only when this value is
        /// a Window.
        /// </summary>
        public TopLevel TopLevel
        {
            get => FileSelectionStep.TopLevel;
            set => FileSelectionStep.TopLevel = value;
        }

        /// <summary>
        /// Keeps the wizard cached while work is in flight or pending: a running import, an open
        /// dialog or warning, a chosen file, or being past the first step of an unfinished import.
        /// </summary>
        public bool ShouldCache =>
            IsImporting ||
            ShowQuickAccountDialog ||
            ShowDuplicateWarning ||
            SelectedFile != null ||
            (Steps.Count > 0 && CurrentStepIndex > 0 && !ProgressStep.IsComplete);

        /// <summary>
        /// When the cached instance is re-attached, re-raises the properties that drive overlays
        /// and visible content so a newly bound view reads the current values.
        /// </summary>
        public void OnRestoredFromCache()
        {
            Serilog.Log.Information(
                "[ImportWizard] OnRestoredFromCache called - ShowQuickAccountDialog={ShowDialog}, ShowDuplicateWarning={ShowWarning}, CurrentStepIndex={StepIndex}",
                ShowQuickAccountDialog, ShowDuplicateWarning, CurrentStepIndex);

            OnPropertyChanged(nameof(IsImporting));
            OnPropertyChanged(nameof(ShowNavigationButtons));
            OnPropertyChanged(nameof(CurrentStepContent));
            OnPropertyChanged(nameof(ShowQuickAccountDialog));
            OnPropertyChanged(nameof(ShowDuplicateWarning));
        }

        public ObservableCollection<WizardStep> Steps { get; } = new ObservableCollection<WizardStep>();

        /// <summary>
        /// Builds each step view model itself rather than receiving it, so the steps' lifetime is
        /// tied to this wizard. Every optional dependency may be null, and the account-step logger
        /// falls back to NullLogger.
        /// </summary>
        public ImportWizardViewModel(
            IMediator mediator,
            INavigationService navigationService,
            IEnumerable<IFileParser> parsers,
            IFileManagementService fileManagementService = null,
            IDuckDuckGoService duckDuckGoService = null,
            IAICategorizationService aiCategorizationService = null,
            ICacheInvalidationService cacheInvalidationService = null,
            IPdfRendererService pdfRendererService = null,
            ITemplateExecutionService templateExecutionService = null,
            IChatAISettingsProvider settingsProvider = null,
            ILogger<ImportWizardViewModel> logger = null,
            ILogger<AccountSelectionStepViewModel> accountSelectionLogger = null,
            ILogger<TemplateEditorViewModel> templateEditorLogger = null)
        {
            _mediator = mediator;
            _navigationService = navigationService;
            _fileManagementService = fileManagementService;
            _cacheInvalidationService = cacheInvalidationService;
            _pdfRendererService = pdfRendererService;
            _templateExecutionService = templateExecutionService;
            _logger = logger;
            _templateEditorLogger = templateEditorLogger;

            FileSelectionStep = new FileSelectionStepViewModel(parsers, mediator, pdfRendererService, settingsProvider);
            AccountSelectionStep = new AccountSelectionStepViewModel(mediator, accountSelectionLogger ?? NullLogger<AccountSelectionStepViewModel>.Instance);
            FieldMappingStep = new FieldMappingStepViewModel();
            PreviewStep = new PreviewStepViewModel(mediator, duckDuckGoService, aiCategorizationService);
            ProgressStep = new ImportProgressViewModel(mediator);
            QuickAccountDialog = new QuickAccountDialogViewModel(mediator);

            // Child steps report back through delegate callbacks, and these assignments wire each
            // one to the matching handler in this class.
            FileSelectionStep.OnFileSelected = OnFileSelected;
            FileSelectionStep.OnOpenTemplateEditor = OnOpenTemplateEditor;
            AccountSelectionStep.OnAccountSelected = OnAccountSelected;
            AccountSelectionStep.OnCreateNewAccountRequested = OnCreateNewAccountRequested;
            ProgressStep.OnViewTransactions = OnViewTransactionsRequested;
            ProgressStep.OnImportAnother = OnImportAnotherRequested;
            ProgressStep.OnClose = OnCloseRequested;
            QuickAccountDialog.OnCreated = OnQuickAccountCreated;
            QuickAccountDialog.OnCancelled = OnQuickAccountCancelled;

            // The property subscriptions cover changes the callbacks do not, such as a step's
            // CanProceed flipping, and keep CanGoNext current.
            AccountSelectionStep.PropertyChanged += OnAccountSelectionStepPropertyChanged;
            PreviewStep.PropertyChanged += OnPreviewStepPropertyChanged;

            InitializeSteps();
        }

        // Design-time constructor
        public ImportWizardViewModel()
        {
            // Leaves the services unset, and the child steps use their own parameterless
            // constructors.
            _mediator = null;
            FileSelectionStep = new FileSelectionStepViewModel();
            AccountSelectionStep = new AccountSelectionStepViewModel();
            FieldMappingStep = new FieldMappingStepViewModel();
            PreviewStep = new PreviewStepViewModel();
            ProgressStep = new ImportProgressViewModel();
            QuickAccountDialog = new QuickAccountDialogViewModel();

            FileSelectionStep.OnFileSelected = OnFileSelected;
            AccountSelectionStep.OnAccountSelected = OnAccountSelected;
            AccountSelectionStep.OnCreateNewAccountRequested = OnCreateNewAccountRequested;
            ProgressStep.OnViewTransactions = OnViewTransactionsRequested;
            ProgressStep.OnImportAnother = OnImportAnotherRequested;
            ProgressStep.OnClose = OnCloseRequested;
            QuickAccountDialog.OnCreated = OnQuickAccountCreated;
            QuickAccountDialog.OnCancelled = OnQuickAccountCancelled;

            AccountSelectionStep.PropertyChanged += OnAccountSelectionStepPropertyChanged;
            PreviewStep.PropertyChanged += OnPreviewStepPropertyChanged;

            InitializeSteps();
        }

        /// <summary>
        /// Creates all five step headers once, the CSV mapping header included; UpdateStepStates
        /// later hides and renumbers them instead of adding or removing entries.
        /// </summary>
        private void InitializeSteps()
        {
            Steps.Add(new WizardStep { StepNumber = 1, Title = "Select File", IsActive = true });
            Steps.Add(new WizardStep { StepNumber = 2, Title = "Account" });
            Steps.Add(new WizardStep { StepNumber = 3, Title = "Map Fields" });
            Steps.Add(new WizardStep { StepNumber = 4, Title = "Preview" });
            Steps.Add(new WizardStep { StepNumber = 5, Title = "Import", IsLast = true });
        }

        /// <summary>
        /// Recomputes each header's visibility, completed and active flags, and display number from
        /// CurrentStepIndex and the file format.
        /// </summary>
        private void UpdateStepStates()
        {
            int stepNumber = 1;

            for (int i = 0; i < Steps.Count; i++)
            {
                WizardStep step = Steps[i];

                // Physical slot 2 is always the mapping header.
                if (i == 2)
                {
                    // Field mapping only applies to CSV files
                    step.IsVisible = IsCsvFile;
                    if (!IsCsvFile)
                    {
                        step.IsCompleted = false;
                        step.IsActive = false;
                        continue;
                    }
                }
                else
                {
                    step.IsVisible = true;
                }

                // For non-CSV files, headers after the hidden mapping slot map to a logical index
                // one lower. Example: non-CSV at CurrentStepIndex 2 gives slot 3 (Preview) logical
                // index 2, so it is active, and slots 0 and 1 are marked completed.
                int logicalIndex = IsCsvFile ? i : (i > 2 ? i - 1 : i);
                step.IsCompleted = logicalIndex < CurrentStepIndex;
                step.IsActive = logicalIndex == CurrentStepIndex;
                // Display numbers count only the headers that reach this line, and a hidden
                // mapping slot never does, so Preview shows 3 for non-CSV files and 4 for CSV.
                step.StepNumber = stepNumber++;
                step.IsLast = i == 4;
            }

            OnPropertyChanged(nameof(ShowNavigationButtons));
        }

        /// <summary>
        /// Called by the file step. Besides storing the file, it refreshes the headers, because a
        /// format change can switch the mapping step on or off.
        /// </summary>
        private void OnFileSelected(ImportFileInfo file)
        {
            SelectedFile = file;
            OnPropertyChanged(nameof(CanGoNext));
            OnPropertyChanged(nameof(HasChanges));
            UpdateStepVisibility();
        }

        /// <summary>
        /// Runs as async void from the file step's callback, so exceptions are caught and logged
        /// here and in the save handler rather than returned to the caller.
        /// </summary>
        private async void OnOpenTemplateEditor(byte[] pdfBytes, string bankName)
        {
            if (_pdfRendererService == null)
            {
                _logger?.LogWarning("PDF renderer service not available for template editor");
                return;
            }

            try
            {
                // A fresh editor and window are created per request, and the close delegate lets
                // the editor view model close its own window.
                var editorViewModel = new TemplateEditorViewModel(_mediator, _pdfRendererService, _templateExecutionService, _templateEditorLogger);
                var dialog = new TemplateEditorView { DataContext = editorViewModel };

                editorViewModel.CloseDialog = () => dialog.Close();

                // After a save, re-parses the selected PDF with the new template and reports the
                // outcome in the file step's status line.
                editorViewModel.OnSaved = async templateId =>
                {
                    _logger?.LogInformation("Template saved with ID: {TemplateId}", templateId);

                    FileSelectionStep.IsProcessing = true;
                    FileSelectionStep.ProcessingStatus = "Re-parsing with new template...";

                    try
                    {
                        if (await FileSelectionStep.ReParseAsync())
                        {
                            int count = FileSelectionStep.SelectedFile?.TransactionCount ?? 0;
                            FileSelectionStep.ProcessingStatus = $"✓ Success! Found {count} transactions";
                            _logger?.LogInformation("Re-parsed PDF with template: {Count} transactions", count);
                        }
                        else
                        {
                            FileSelectionStep.ProcessingStatus = "⚠ No transactions found - try adjusting template fields";
                            _logger?.LogWarning("Template re-parse found no transactions");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Failed to re-parse PDF with template");
                        FileSelectionStep.ProcessingStatus = "⚠ Re-parse error: " + ex.Message;
                    }
                    finally
                    {
                        // Keeps the status message on screen for three seconds before clearing the
                        // processing flag, on success and failure alike.
                        await Task.Delay(3000);
                        FileSelectionStep.IsProcessing = false;
                    }
                };

                editorViewModel.OnCancelled = () =>
                {
                    _logger?.LogInformation("Template editor cancelled");
                    dialog.Close();
                };

                // If initialization throws, the outer catch logs it and no dialog is shown.
                await editorViewModel.InitializeAsync(pdfBytes, bankName, CancellationToken.None);

                // ShowDialog needs an owner window; when TopLevel is not a Window, nothing is
                // shown.
                if (TopLevel is Window owner)
                {
                    await dialog.ShowDialog(owner);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to open template editor");
            }
        }

        private void UpdateStepVisibility()
        {
            UpdateStepStates();
        }

        /// <summary>
        /// Picking an existing account cancels any pending choice to create a new one.
        /// </summary>
        private void OnAccountSelected(ImportAccountOption account)
        {
            SelectedAccount = account;
            CreateNewAccount = false;
            OnPropertyChanged(nameof(CanGoNext));
        }

        /// <summary>
        /// Mirrors the account step's properties into the wizard by name. It keeps SelectedAccount
        /// and CreateNewAccount exclusive: choosing creation clears the account, and choosing an
        /// account clears creation.
        /// </summary>
        private void OnAccountSelectionStepPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedAccount")
            {
                SelectedAccount = AccountSelectionStep.SelectedAccount;
                CreateNewAccount = false;
            }
            else if (e.PropertyName == "CreateNewAccount")
            {
                CreateNewAccount = AccountSelectionStep.CreateNewAccount;
                if (CreateNewAccount)
                {
                    SelectedAccount = null;
                }
            }

            if (e.PropertyName == "CanProceed" || e.PropertyName == "SelectedAccount" || e.PropertyName == "CreateNewAccount")
            {
                OnPropertyChanged(nameof(CanGoNext));
            }
        }

        /// <summary>
        /// Selection changes on the preview can switch the button between Import and Close, so both
        /// readiness and label are re-raised.
        /// </summary>
        private void OnPreviewStepPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanProceed" || e.PropertyName == "SelectedCount")
            {
                OnPropertyChanged(nameof(CanGoNext));
                OnPropertyChanged(nameof(NextButtonText));
            }
        }

        /// <summary>
        /// Prefills the quick-account dialog from the selected file before showing it.
        /// </summary>
        private void OnCreateNewAccountRequested()
        {
            QuickAccountDialog.Initialize(SelectedFile);
            ShowQuickAccountDialog = true;
        }

        /// <summary>
        /// The account id is captured before Reset clears SelectedAccount, so navigation can still
        /// open that account.
        /// </summary>
        private void OnViewTransactionsRequested()
        {
            DialogResult = true;
            OnViewTransactions?.Invoke();
            OnComplete?.Invoke(this);

            Guid? accountId = SelectedAccount?.Id;
            Reset();
            _navigationService?.NavigateTo(typeof(BankingCenterViewModel), accountId);
        }

        private void OnImportAnotherRequested()
        {
            Reset();
        }

        private void OnCloseRequested()
        {
            // Closing from the progress step counts as success only if rows were imported, and
            // only then does the banking center open on that account.
            DialogResult = ProgressStep.ImportedCount > 0;
            OnComplete?.Invoke(this);

            Guid? accountId = SelectedAccount?.Id;
            Reset();
            _navigationService?.NavigateTo(typeof(BankingCenterViewModel), DialogResult == true ? accountId : null);
        }

        /// <summary>
        /// Only the steps before preview gate Next. Preview and progress always allow it, because
        /// their handlers choose between importing, closing and completing.
        /// </summary>
        private bool ValidateCurrentStep()
        {
            if (IsCsvFile)
            {
                return CurrentStepIndex switch
                {
                    0 => FileSelectionStep.CanProceed,
                    1 => AccountSelectionStep.CanProceed,
                    2 => FieldMappingStep.CanProceed,
                    _ => true
                };
            }

            return CurrentStepIndex switch
            {
                0 => FileSelectionStep.CanProceed,
                1 => AccountSelectionStep.CanProceed,
                _ => true
            };
        }

        /// <summary>
        /// Steps back without re-initializing the earlier step, so that step keeps its previous
        /// state.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoBack))]
        private void Back()
        {
            if (CurrentStepIndex > 0)
            {
                CurrentStepIndex--;
                UpdateStepStates();
            }
        }

        /// <summary>
        /// Dispatches by format because the same index means different steps; failed validation
        /// makes Next do nothing.
        /// </summary>
        [RelayCommand]
        private async Task NextAsync()
        {
            if (!ValidateCurrentStep())
            {
                return;
            }

            if (IsCsvFile)
            {
                await HandleCsvNextAsync();
            }
            else
            {
                await HandleNonCsvNextAsync();
            }
        }

        /// <summary>
        /// Each case prepares the step about to be shown and then falls through to the shared
        /// increment below; cases that advance on their own return early.
        /// </summary>
        private async Task HandleCsvNextAsync()
        {
            switch (CurrentStepIndex)
            {
                case 0:
                    if (SelectedFile != null)
                    {
                        AccountSelectionStep.Initialize(SelectedFile);
                    }
                    break;

                case 1:
                    if (SelectedFile != null)
                    {
                        FieldMappingStep.Initialize(SelectedFile);
                    }
                    break;

                // The mapping is read before advancing, and the preview is initialized only after
                // yielding once, so the index change is handled before preview loading starts.
                case 2:
                    if (SelectedFile != null && SelectedAccount != null)
                    {
                        FieldMappingResult mappingResult = FieldMappingStep.GetMappingResult();
                        CurrentStepIndex++;
                        UpdateStepStates();
                        await Task.Yield();
                        PreviewStep.Initialize(SelectedFile, SelectedAccount, mappingResult);
                        return;
                    }
                    break;

                // On the preview step, nothing selected finishes the wizard without importing.
                // Selected duplicates stop here and raise the warning, whose confirm command
                // resumes the import.
                case 3:
                    if (PreviewStep.SelectedCount == 0)
                    {
                        Complete();
                        return;
                    }

                    if (PreviewStep.HasSelectedDuplicates)
                    {
                        DuplicateImportCount = PreviewStep.SelectedDuplicateCount;
                        ShowDuplicateWarning = true;
                        return;
                    }

                    // Moves to the progress step before the import starts, so the progress step is
                    // the one shown while the import runs.
                    CurrentStepIndex++;
                    UpdateStepStates();
                    await Task.Yield();
                    await StartImportAsync();
                    return;

                // On the progress step, Next acts as Close.
                case 4:
                    Complete();
                    return;
            }

            // Reached only from the initialization cases; advances one step without running past
            // the last index.
            if (CurrentStepIndex < Steps.Count - 1)
            {
                CurrentStepIndex++;
                UpdateStepStates();
            }
        }

        /// <summary>
        /// Same flow as the CSV handler without the mapping step: the account step leads straight
        /// to preview, and no mapping result is passed.
        /// </summary>
        private async Task HandleNonCsvNextAsync()
        {
            switch (CurrentStepIndex)
            {
                case 0:
                    if (SelectedFile != null)
                    {
                        AccountSelectionStep.Initialize(SelectedFile);
                    }
                    break;

                case 1:
                    if (SelectedFile != null && SelectedAccount != null)
                    {
                        CurrentStepIndex++;
                        UpdateStepStates();
                        await Task.Yield();
                        PreviewStep.Initialize(SelectedFile, SelectedAccount, null);
                        return;
                    }
                    break;

                case 2:
                    if (PreviewStep.SelectedCount == 0)
                    {
                        Complete();
                        return;
                    }

                    if (PreviewStep.HasSelectedDuplicates)
                    {
                        DuplicateImportCount = PreviewStep.SelectedDuplicateCount;
                        ShowDuplicateWarning = true;
                        return;
                    }

                    CurrentStepIndex++;
                    UpdateStepStates();
                    await Task.Yield();
                    await StartImportAsync();
                    return;

                case 3:
                    Complete();
                    return;
            }

            if (CurrentStepIndex < (IsCsvFile ? 4 : 3))
            {
                CurrentStepIndex++;
                UpdateStepStates();
            }
        }

        /// <summary>
        /// Imports only the preview rows currently selected; with none, or without an account or
        /// file, nothing happens.
        /// </summary>
        private async Task StartImportAsync()
        {
            IReadOnlyList<ImportPreviewRowViewModel> transactions = PreviewStep.GetSelectedTransactions();

            if (transactions.Count > 0 && SelectedAccount != null && SelectedFile != null)
            {
                // Flags an import in progress for the file management service around the run. The
                // finally clears the flag even if the import throws, and the exception then
                // propagates to the caller.
                _fileManagementService?.SetImportInProgress(true);
                OnPropertyChanged(nameof(ShowNavigationButtons));

                try
                {
                    // The progress step receives the preview's mapping and its sign-flip choice,
                    // so it imports the rows as they were previewed.
                    ProgressStep.MappingResult = PreviewStep.MappingResult;
                    await ProgressStep.StartImportAsync(transactions, SelectedAccount, SelectedFile, PreviewStep.FlipSigns);
                }
                finally
                {
                    _fileManagementService?.SetImportInProgress(false);
                }

                // Re-raised after the import because the progress step's completion state now
                // decides whether navigation shows.
                OnPropertyChanged(nameof(ShowNavigationButtons));
            }
        }

        /// <summary>
        /// Returns the wizard to an empty first step; callers read SelectedAccount before calling
        /// this because it is cleared here.
        /// </summary>
        private void Reset()
        {
            CurrentStepIndex = 0;
            SelectedFile = null;
            SelectedAccount = null;
            CreateNewAccount = false;
            FileSelectionStep.ClearFile();
            PreviewStep.Clear();
            ProgressStep.Reset();
            UpdateStepStates();
            OnPropertyChanged(nameof(CurrentStepContent));
            OnPropertyChanged(nameof(ShowNavigationButtons));
        }

        /// <summary>
        /// Normal finish: reports success, invalidates all caches through the invalidation service,
        /// then resets and opens the banking center on the account captured beforehand.
        /// </summary>
        private void Complete()
        {
            DialogResult = true;
            OnComplete?.Invoke(this);

            Guid? accountId = SelectedAccount?.Id;

            _logger?.LogInformation("[ImportWizard] Import complete. Invalidating all caches.");
            _cacheInvalidationService?.InvalidateAll("ImportWizard");

            Reset();
            _navigationService?.NavigateTo(typeof(BankingCenterViewModel), accountId);
        }

        /// <summary>
        /// Cancelling discards everything and returns to the banking center with no account
        /// selected.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            DialogResult = false;
            OnCancel?.Invoke();
            Reset();
            _navigationService?.NavigateTo(typeof(BankingCenterViewModel), null);
        }

        [RelayCommand]
        private void Close()
        {
            Cancel();
        }

        /// <summary>
        /// After the quick dialog creates an account, reloads the account list for the current file
        /// and selects the new account through the step's own command. If the new id is not in the
        /// reloaded list, nothing is selected.
        /// </summary>
        public async Task OnQuickAccountCreatedAsync(Guid accountId)
        {
            ShowQuickAccountDialog = false;

            await AccountSelectionStep.InitializeAsync(SelectedFile);

            ImportAccountOption account = AccountSelectionStep.Accounts.FirstOrDefault(a => a.Id == accountId);
            if (account != null)
            {
                AccountSelectionStep.SelectAccountCommand.Execute(account);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for the dialog's synchronous callback; the returned task is
        /// discarded, so its exceptions are not observed here.
        /// </summary>
        public void OnQuickAccountCreated(Guid accountId)
        {
            _ = OnQuickAccountCreatedAsync(accountId);
        }

        /// <summary>
        /// Clears the account step's create choice so the user is back to picking an existing
        /// account.
        /// </summary>
        public void OnQuickAccountCancelled()
        {
            ShowQuickAccountDialog = false;
            AccountSelectionStep.CreateNewAccount = false;
        }

        /// <summary>
        /// The user accepted importing duplicates, so this advances to progress and starts the
        /// import the same way the non-duplicate path of Next does.
        /// </summary>
        [RelayCommand]
        private async Task ConfirmDuplicateImportAsync()
        {
            ShowDuplicateWarning = false;
            CurrentStepIndex++;
            UpdateStepStates();
            await Task.Yield();
            await StartImportAsync();
        }

        /// <summary>
        /// Dismisses the warning and stays on the preview so the selection can be changed.
        /// </summary>
        [RelayCommand]
        private void CancelDuplicateImport()
        {
            ShowDuplicateWarning = false;
        }

        /// <summary>
        /// Back's enabled state and the shown content both depend on the index, so both are
        /// refreshed on every change.
        /// </summary>
        partial void OnCurrentStepIndexChanged(int value)
        {
            BackCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(CurrentStepContent));
        }

        partial void OnShowQuickAccountDialogChanged(bool value)
        {
            Serilog.Log.Information("[ImportWizard] ShowQuickAccountDialog changed to {Value}", value);
        }
    }
}
