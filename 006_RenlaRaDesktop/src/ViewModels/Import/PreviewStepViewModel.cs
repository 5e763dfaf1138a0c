using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Application.Import.Commands.PreviewImport;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Infrastructure.AI.WebResearch;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for the preview step of the import wizard.
/// </summary>
public partial class PreviewStepViewModel : ViewModelBase
{
    /// <summary>
    /// The mediator is null only when the design-time constructor is used; the loading methods
    /// return early in that case.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// This may hold null despite its non-nullable type, because the constructor assigns an
    /// optional argument with the null-forgiving operator. The null checks further down rely on
    /// that.
    /// </summary>
    private readonly IDuckDuckGoService _duckDuckGoService;
    private readonly IAICategorizationService _aiCategorizationService;
    /// <summary>
    /// One source is shared by web research and cloud AI categorization. It is null whenever
    /// neither is running, and each run replaces it with a new instance.
    /// </summary>
    private CancellationTokenSource? _researchCts;

    /// <summary>
    /// Gets whether any transactions are future-dated.
    /// </summary>
    public bool HasFutureDates => FutureDateCount > 0;

    /// <summary>
    /// Gets whether validation has run.
    /// </summary>
    public bool HasValidationResult => ValidationResult != null;

    /// <summary>
    /// Gets the confidence score (0-100).
    /// </summary>
    public int ValidationConfidenceScore => ValidationResult?.ConfidenceScore ?? 0;

    /// <summary>
    /// Gets the confidence level text.
    /// </summary>
    public string ValidationConfidenceLevel => ValidationResult?.ConfidenceLevel ?? "Unknown";

    /// <summary>
    /// Gets whether to show validation warnings.
    /// </summary>
    public bool ShowValidationWarnings => ValidationResult?.HasWarnings == true || ValidationResult?.HasErrors == true;

    /// <summary>
    /// Gets whether to suggest flipping signs.
    /// </summary>
    public bool SuggestFlipSigns => ValidationResult?.SuggestFlipSigns ?? false;

    // ==================== Transaction Totals (for verification) ====================

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalCreditsDisplay))]
    private decimal _totalCredits;

    /// <summary>
    /// Debits are summed from negative amounts, so this is zero or negative. For example, -20 and
    /// -35.5 give -55.50.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalDebitsDisplay))]
    private decimal _totalDebits;

    /// <summary>
    /// The balance check depends on this value, so it must be re-notified whenever NetChange
    /// changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NetChangeDisplay))]
    [NotifyPropertyChangedFor(nameof(BalanceMatchesExpected))]
    private decimal _netChange;

    /// <summary>
    /// Gets whether any transactions have check numbers.
    /// Used by UI to show/hide CheckNumber column.
    /// </summary>
    [ObservableProperty]
    private bool _hasCheckNumbers;

    /// <summary>
    /// Total credits (money in) display.
    /// </summary>
    public string TotalCreditsDisplay => TotalCredits.ToString("+$#,##0.00");

    /// <summary>
    /// Total debits (money out) display.
    /// </summary>
    public string TotalDebitsDisplay => TotalDebits.ToString("-$#,##0.00").Replace("--", "-");

    /// <summary>
    /// Net change (credits - debits) display.
    /// </summary>
    public string NetChangeDisplay => NetChange >= 0 ? NetChange.ToString("+$#,##0.00") : NetChange.ToString("-$#,##0.00").Replace("--", "-");

    /// <summary>
    /// Compare calculated net change against expected (ending - beginning balance).
    /// Returns true if balances match within $0.01 tolerance.
    /// </summary>
    public bool BalanceMatchesExpected
    {
        // Compares the summed row amounts against the change between the statement's ending and
        // beginning balances.
        get
        {
            // With no file loaded there is nothing to compare, so this reports a mismatch.
            if (FileInfo == null) return false;
            // If either statement balance is absent, the check cannot fail and counts as a match.
            if (FileInfo.Metadata?.BeginningBalance == null || FileInfo.Metadata?.EndingBalance == null) return true; // No statement data to verify
            
            // For example, a beginning balance of 1,000.00 and an ending balance of 850.00 give an
            // expected change of -150.00.
            var expectedChange = FileInfo.Metadata.EndingBalance.Value - FileInfo.Metadata.BeginningBalance.Value;
            var actualChange = FlipSigns ? -NetChange : NetChange; // Honour sign flip when comparing
            
            // Calculate delta
            var delta = Math.Abs(expectedChange - actualChange);
            // The comparison is inclusive, so a difference of exactly one cent still counts as a
            // match. For example, |-150.00 - (-150.01)| = 0.01 passes.
            var displayTolerance = 0.01m; // Cents tolerance
            
            return delta <= displayTolerance;
        }
    }

    /// <summary>
    /// Expected net change display (ending - beginning).
    /// </summary>
    public string? ExpectedNetChangeDisplay
    {
        get
        {
            // Returns null unless both statement balances are known, so the view can hide the
            // expected value.
            if (FileInfo?.Metadata?.BeginningBalance == null || FileInfo?.Metadata?.EndingBalance == null)
                return null;
                
            var change = FileInfo.Metadata.EndingBalance.Value - FileInfo.Metadata.BeginningBalance.Value;
            // A single-section custom format keeps the value's own minus sign in front of the
            // literal "-". So -42.5 first renders as "--$42.50" and the Replace turns it into
            // "-$42.50". A positive 42.5 renders as "+$42.50".
            return change >= 0 ? change.ToString("+$#,##0.00") : change.ToString("-$#,##0.00").Replace("--", "-");
        }
    }

    /// <summary>
    /// Whether transaction totals are available (File parsed successfully).
    /// </summary>
    public bool HasTransactionTotals => Rows.Count > 0;

    /// <summary>
    /// Convention description for display.
    /// </summary>
    public string SignConventionDescription => FlipSigns
        ? "Signs will be flipped: positive becomes negative, negative becomes positive"
        : "Standard: withdrawals negative (-), deposits positive (+)";

    /// <summary>
    /// Whether any selected rows are duplicates.
    /// </summary>
    public bool HasSelectedDuplicates => SelectedDuplicateCount > 0;

    /// <summary>
    /// Whether every row is a duplicate and nothing is selected.
    /// </summary>
    public bool AllAreDuplicatesAndNoneSelected => AllAreDuplicates && SelectedCount == 0;

    /// <summary>
    /// Whether at least one row is selected for import.
    /// </summary>
    public bool CanProceed => SelectedCount > 0;

    /// <summary>
    /// Gets the file being imported.
    /// </summary>
    public ImportFileInfo? FileInfo { get; private set; }

    /// <summary>
    /// Gets the field mapping result, if any.
    /// </summary>
    public FieldMappingResult? MappingResult { get; private set; }

    /// <summary>
    /// Gets the account the transactions are imported into.
    /// </summary>
    public ImportAccountOption? TargetAccount { get; private set; }

    /// <summary>
    /// Whether web research of payees can be started.
    /// </summary>
    public bool CanResearchPayees => !IsResearching && !IsLoading && UncategorizedCount > 0 && _duckDuckGoService != null;

    /// <summary>
    /// Whether cloud AI categorization can be started.
    /// </summary>
    public bool CanUseCloudAI => !IsResearching && !IsLoading && UncategorizedCount > 0 && _aiCategorizationService != null;

    /// <summary>
    /// Whether a running research can be stopped.
    /// </summary>
    public bool CanStopResearch => IsResearching && _researchCts != null && !_researchCts.IsCancellationRequested;

    /// <summary>
    /// Requests cancellation of the running research.
    /// </summary>
    [RelayCommand]
    private void StopResearch()
    {
        // The guard keeps a second Stop click from cancelling again, and covers the case where no
        // run has created a source.
        if (_researchCts != null && !_researchCts.IsCancellationRequested)
        {
            _researchCts.Cancel();
            // This text stays until the running command's catch or finally replaces it.
            ResearchProgress = "Stopping...";
            // CanStopResearch is computed, not generated, so it has to be re-raised by hand after
            // cancelling.
            OnPropertyChanged(nameof(CanStopResearch));
        }
    }

    /// <summary>
    /// Whether a cloud AI categorization service is available.
    /// </summary>
    public bool HasCloudAIAvailable => _aiCategorizationService != null;

    /// <summary>
    /// Count of new categories that would be created.
    /// </summary>
    [ObservableProperty]
    private int _newCategoryCount;

    /// <summary>
    /// Whether to automatically create new categories.
    /// </summary>
    [ObservableProperty]
    private bool _autoCreateNewCategories = true;

    /// <summary>
    /// When enabled, flips transaction signs for Credit Card and Line of Credit accounts.
    /// In these account types, a "charge" should decrease the balance.
    /// Many banks export charges as positive and payments as negative,
    /// which is opposite for liability accounts.
    /// </summary>
    [ObservableProperty]
    private bool _flipSigns = false;

    /// <summary>
    /// Negates every row in place, so toggling twice restores the original amounts. Totals and
    /// validation are then recomputed from the negated rows.
    /// </summary>
    partial void OnFlipSignsChanged(bool value)
    {
        // The description is computed from FlipSigns and does not notify on its own.
        OnPropertyChanged(nameof(SignConventionDescription));
        
        // Actually flip all transaction amounts
        foreach (var row in Rows)
        {
            // Amounts are negated once per change of FlipSigns, not derived from it. Any code that
            // sets FlipSigns changes the row data.
            row.Amount = -row.Amount;
        }
        
        // Recalculate totals
        UpdateSummary();
        
        // Re-run validation with new sign convention
        RunValidation();
    }

    /// <summary>
    /// Number of selected rows.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private int _selectedCount;

    /// <summary>
    /// Number of selected rows that are duplicates.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedDuplicates))]
    private int _selectedDuplicateCount;

    /// <summary>
    /// Whether all rows are duplicates.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AllAreDuplicatesAndNoneSelected))]
    private bool _allAreDuplicates;

    /// <summary>
    /// Selected duplicate row for showing detail panel.
    /// </summary>
    [ObservableProperty]
    private ImportPreviewRowViewModel? _selectedDuplicateRow;

    /// <summary>
    /// Whether to show the duplicate detail flyout.
    /// </summary>
    [ObservableProperty]
    private bool _showDuplicateDetails;

    /// <summary>
    /// Whether any row is currently being researched via cloud AI.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanResearchPayees))]
    [NotifyPropertyChangedFor(nameof(CanUseCloudAI))]
    [NotifyCanExecuteChangedFor(nameof(ResearchPayeesCommand))]
    [NotifyCanExecuteChangedFor(nameof(UseCloudAICommand))]
    private bool _isResearching;

    /// <summary>
    /// Progress text for AI web research.
    /// </summary>
    [ObservableProperty]
    private string _researchProgress = string.Empty;

    /// <summary>
    /// Count of transactions resolved by AI web research.
    /// </summary>
    [ObservableProperty]
    private int _researchedCount;

    // Statement metadata display properties
    /// <summary>
    /// Whether the file was parsed as a PDF statement.
    /// </summary>
    public bool IsPdfStatement => FileInfo?.Metadata?.IsPdfStatement ?? false;

    /// <summary>
    /// Gets the statement start date display.
    /// </summary>
    public string? StatementStartDateDisplay => FileInfo?.Metadata?.StartDate?.ToString("MMM d, yyyy");

    /// <summary>
    /// Gets the statement end date display.
    /// </summary>
    public string? StatementEndDateDisplay => FileInfo?.Metadata?.EndDate?.ToString("MMM d, yyyy");

    /// <summary>
    /// Gets the beginning balance display.
    /// </summary>
    public string? BeginningBalanceDisplay => FileInfo?.Metadata?.BeginningBalance?.ToString("C");

    /// <summary>
    /// Gets the ending balance display.
    /// </summary>
    public string? EndingBalanceDisplay => FileInfo?.Metadata?.EndingBalance?.ToString("C");

    /// <summary>
    /// Gets the parser provider name.
    /// </summary>
    public string? ParserProviderName => FileInfo?.Metadata?.ParserProviderName;

    /// <summary>
    /// Gets the parse confidence as a percentage.
    /// </summary>
    public int? ParseConfidencePercent => FileInfo?.Metadata?.ParseConfidence != null
        ? (int)(FileInfo.Metadata.ParseConfidence.Value * 100)
        : null;

    /// <summary>
    /// Gets whether any statement period info is available.
    /// </summary>
    public bool HasStatementPeriod => FileInfo?.Metadata?.StartDate != null || FileInfo?.Metadata?.EndDate != null;

    /// <summary>
    /// Gets whether any balance info is available.
    /// </summary>
    public bool HasBalanceInfo => FileInfo?.Metadata?.BeginningBalance != null || FileInfo?.Metadata?.EndingBalance != null;

    /// <summary>
    /// Gets the balance validation result.
    /// </summary>
    public bool? BalanceValidationPassed => FileInfo?.Metadata?.BalanceValidationPassed;

    /// <summary>
    /// Gets whether there is a validation warning.
    /// </summary>
    public bool HasValidationWarning => !string.IsNullOrEmpty(FileInfo?.Metadata?.ValidationWarning);

    /// <summary>
    /// Gets the validation warning message.
    /// </summary>
    public string? ValidationWarning => FileInfo?.Metadata?.ValidationWarning;

    /// <summary>
    /// Gets the calculated ending balance display.
    /// </summary>
    public string? CalculatedEndingBalanceDisplay => FileInfo?.Metadata?.CalculatedEndingBalance?.ToString("C");

    /// <summary>
    /// Gets the balance validation status text.
    /// </summary>
    public string BalanceValidationStatus
    {
        // Maps the metadata's tri-state result to display text. null becomes "N/A" because no
        // balance check was possible.
        get
        {
            // The value is read once so both comparisons see the same result.
            var passed = BalanceValidationPassed;
            return passed == true ? "Verified" : passed == false ? "Mismatch" : "N/A";
        }
    }

    /// <summary>
    /// Gets the preview rows.
    /// </summary>
    public ObservableCollection<ImportPreviewRowViewModel> Rows { get; } = new();

    /// <summary>
    /// Gets the available categories for dropdown.
    /// </summary>
    public ObservableCollection<string> AvailableCategories { get; } = new();

    /// <summary>
    /// Ids of the loaded categories by the name AvailableCategories lists, so a row given one of
    /// those names also carries its CategoryId.
    /// </summary>
    private readonly Dictionary<string, Guid> _categoryIdsByName = new();

    // Total properties
    [ObservableProperty]
    private int _totalCount;

    /// <summary>
    /// This counts rows with Status New. It is recomputed in UpdateSummary only.
    /// </summary>
    [ObservableProperty]
    private int _newCount;

    /// <summary>
    /// Rows moved to New by "import anyway" leave this count.
    /// </summary>
    [ObservableProperty]
    private int _duplicateCount;

    /// <summary>
    /// Rows suggesting a new category are counted in NewCategoryCount instead of here.
    /// </summary>
    [ObservableProperty]
    private int _aiSuggestionCount;

    /// <summary>
    /// The research commands' CanExecute depends on this count, so a change must re-query both
    /// commands and raise the buttons' CanResearchPayees and CanUseCloudAI.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanResearchPayees))]
    [NotifyPropertyChangedFor(nameof(CanUseCloudAI))]
    [NotifyCanExecuteChangedFor(nameof(ResearchPayeesCommand))]
    [NotifyCanExecuteChangedFor(nameof(UseCloudAICommand))]
    private int _uncategorizedCount;

    /// <summary>
    /// Transfers are excluded from the uncategorized count and from research.
    /// </summary>
    [ObservableProperty]
    private int _transferCount;

    /// <summary>
    /// Rows count as future here when their date is after today. The validation check only counts
    /// dates after tomorrow.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFutureDates))]
    private int _futureDateCount;

    /// <summary>
    /// Every computed validation property reads from this object, so all of them are notified when
    /// it is replaced.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasValidationResult))]
    [NotifyPropertyChangedFor(nameof(ValidationConfidenceScore))]
    [NotifyPropertyChangedFor(nameof(ValidationConfidenceLevel))]
    [NotifyPropertyChangedFor(nameof(ShowValidationWarnings))]
    [NotifyPropertyChangedFor(nameof(SuggestFlipSigns))]
    private ImportValidationResult? _validationResult;

    /// <summary>
    /// This starts true to match each row's default IsSelected of true.
    /// </summary>
    [ObservableProperty]
    private bool _allSelected = true;

    /// <summary>
    /// Clear resets the status to this same text.
    /// </summary>
    [ObservableProperty]
    private string _loadingStatus = "Analyzing transactions...";

    /// <summary>
    /// Both AI services are optional. The buttons' CanExecute turns false when a service is
    /// missing.
    /// </summary>
    public PreviewStepViewModel(IMediator mediator, IDuckDuckGoService? duckDuckGoService = null, IAICategorizationService? aiCategorizationService = null)
    {
        // The mediator is required here, although it is not null-checked until loading.
        _mediator = mediator;
        _duckDuckGoService = duckDuckGoService!;
        _aiCategorizationService = aiCategorizationService!;

        // Update AI button states when loading state changes
        PropertyChanged += (_, e) =>
        {
            // IsLoading is declared outside this class. The commands' CanExecute and the buttons'
            // CanResearchPayees and CanUseCloudAI read it, so they are re-raised by hand whenever
            // it changes.
            if (e.PropertyName == nameof(IsLoading))
            {
                // The generated commands only re-evaluate when notified, so a load finishing would
                // otherwise leave the buttons disabled.
                ResearchPayeesCommand.NotifyCanExecuteChanged();
                UseCloudAICommand.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(CanResearchPayees));
                OnPropertyChanged(nameof(CanUseCloudAI));
            }
        };
    }

    // Parameterless constructor for XAML compatibility (design-time)
    public PreviewStepViewModel()
    {
        // Design-time instance only. Every loading path checks the mediator and returns without
        // doing anything.
        _mediator = null!;
        _duckDuckGoService = null!;
        _aiCategorizationService = null!;
    }

    /// <summary>
    /// Loads available categories from the Application layer.
    /// Populates AvailableCategories for row-level category dropdowns.
    /// </summary>
    private async Task LoadCategoriesAsync()
    {
        // A null mediator is the design-time case, and categories stay empty.
        if (_mediator == null) return;

        // Clearing first prevents duplicate entries when a second file is previewed.
        AvailableCategories.Clear();
        _categoryIdsByName.Clear();

        // Any failure of the query falls back to the fixed list below, so the dropdown is never
        // left empty after a load.
        try
        {
            // Categories are listed by name. Rows receive a copy of this list, so it must be
            // filled before rows are built.
            var categories = await _mediator.Send(new GetCategoryLookupQuery(false, false));
            // Ordering is by the default string comparison of the names.
            foreach (var c in categories.OrderBy(c => c.Name))
            {
                AvailableCategories.Add(c.Name);
                _categoryIdsByName[c.Name] = c.Id;
            }
        }
        catch
        {
            // Fallback to common defaults if query fails
            foreach (var name in new[] {
                "Uncategorized", "Groceries", "Dining", "Shopping",
                "Transportation", "Utilities", "Healthcare", "Housing",
                "Income", "[Transfer]" })
            {
                // The "[Transfer]" entry matches the category text given to transfer rows when the
                // preview is built.
                AvailableCategories.Add(name);
            }
        }
    }

    /// <summary>
    /// Initializes the preview with file info and parses the file.
    /// </summary>
    public void Initialize(ImportFileInfo fileInfo, ImportAccountOption targetAccount, FieldMappingResult? mappingResult = null)
    {
        // The stored context is replaced before loading. LoadPreviewDataAsync reads these
        // properties rather than taking parameters.
        FileInfo = fileInfo;
        TargetAccount = targetAccount;
        MappingResult = mappingResult;
        // Any error from a previous file would otherwise stay visible during the new load.
        ClearError();
        
        // The fire-and-forget load below resets this flag in its finally block.
        IsLoading = true;
        // The load is started without awaiting, so callers return before parsing has happened.
        // Exceptions inside the load are caught and shown as errors.
        LoadingStatus = "Preparing to analyze transactions...";
        
        // Clear existing data immediately to make UI responsive
        Rows.Clear();

        // Launch preview after the instance is fully initialized
        _ = LoadPreviewDataAsync();
    }

    /// <summary>
    /// Loads preview data asynchronously. Called after Initialize() completes.
    /// </summary>
    private async Task LoadPreviewDataAsync()
    {
        // Records which inputs are missing so the error names them, for example "mediator,
        // TargetAccount".
        if (_mediator == null || FileInfo == null || TargetAccount == null)
        {
            // The list is built only on this failure path.
            var missing = new List<string>();
            if (_mediator == null) missing.Add("mediator");
            if (FileInfo == null) missing.Add("FileInfo");
            if (TargetAccount == null) missing.Add("TargetAccount");
            // Returns before the try, so the finally that clears IsLoading does not run on this
            // path.
            SetError($"Missing required information for preview: {string.Join(", ", missing)}");
            return;
        }

        // Let the method return so the UI shows immediately
        await Task.Yield();

        // Status text is updated before each stage so the loading view can show progress.
        LoadingStatus = "Loading categories...";

        // Any exception from categories, file I/O or the command becomes a single "Failed to
        // preview file" error.
        try
        {
            // Load available categories first
            await LoadCategoriesAsync();
            // Categories are loaded before parsing because each row copies AvailableCategories
            // when it is built.
            LoadingStatus = "Parsing file...";

            // Parse the file
            await using var stream = File.OpenRead(FileInfo.FilePath);

            // The current FlipSigns value is passed to the preview command, and the parsed amounts
            // already reflect it.
            var options = new ImportOptionsDto
            {
                DetectDuplicates = true,
                AutoCategorize = false, // Categorization is triggered from the preview
                DuplicateHandling = RenlaRa.Application.Import.DTOs.DuplicateHandling.Skip, // Default behavior
                FlipSigns = FlipSigns
            };
            // A CSV file is read with the columns chosen in the Map fields step.
            if (MappingResult != null) options = MappingResult.ApplyTo(options);
            
            // This covers the whole command call, which parses and also detects duplicates.
            LoadingStatus = "Analyzing transactions...";

            // The stream stays open until this method ends, which is after the command has
            // finished reading it.
            var result = await _mediator.Send(new PreviewImportCommand(
                stream,
                FileInfo.FilePath,
                TargetAccount.Id,
                options));

            // Errors abort only when no item was parsed. With partial success, rows are shown and
            // the error count is reported at the end.
            if (result.Errors.Count > 0 && result.Items.Count == 0)
            {
                // Only the first error message is shown.
                SetError($"Failed to parse file: {result.Errors.First().Message}");
            }
            else
            {
                // Map statement dates for year correction: fix parser's per-date year inference
                var statementStart = FileInfo.Metadata?.StartDate?.ToDateTime(TimeOnly.MinValue);
                // A missing start or end date turns off year correction for every row.
                var statementEnd = FileInfo.Metadata?.EndDate?.ToDateTime(TimeOnly.MinValue);

                // Populate rows
                foreach (var item in result.Items)
                {
                    // The name says selection, but the value becomes HasAISuggestion. It is true
                    // when the parser offered any category suggestion.
                    var isRowSelected = item.SuggestedCategoryId.HasValue || item.IsNewCategorySuggestion || !string.IsNullOrEmpty(item.SuggestedCategoryName);
                    
                    // Disable AI selection toggle indicator on Transfers
                    if (item.IsTransfer)
                    {
                        // Transfers never count as AI-suggested, even when the parser named a
                        // category.
                        isRowSelected = false;
                    }
                    
                    // Correct year: parser infers year per-date (e.g., 12/31 → 2025, 01/05 → 2026),
                    // but the statement period may span just one year boundary. Use statement dates
                    // to assign the correct year if parsed date falls outside the statement range.
                    var correctedDate = CorrectDateYear(item.Date.ToDateTime(TimeOnly.MinValue), statementStart, statementEnd);

                    // The row's selection comes from the parsed item. Transfers get the
                    // "[Transfer]" category, which keeps them out of the uncategorized count.
                    var row = new ImportPreviewRowViewModel
                    {
                        RowNumber = item.RowNumber,
                        Date = correctedDate,
                        RawPayee = item.Payee,
                        Payee = item.Payee,
                        FriendlyName = item.SuggestedPayeeName,
                        Amount = item.Amount,
                        Memo = item.Memo,
                        CheckNumber = item.CheckNumber,
                        Category = item.IsTransfer ? "[Transfer]" : item.SuggestedCategoryName,
                        CategoryId = item.SuggestedCategoryId,
                        HasAISuggestion = isRowSelected, // AI suggested a category
                        AiConfidence = (int)(item.CategorizationConfidence * 100),
                        CategorizationProvider = item.CategorizationProvider,
                        CategorizationTier = item.CategorizationTier,
                        CategorizationReasoning = item.CategorizationReasoning,
                        IsNewCategorySuggestion = item.IsNewCategorySuggestion,
                        SuggestedParentCategoryName = item.SuggestedParentCategoryName,
                        Status = item.IsDuplicate ? ImportRowStatus.Duplicate : ImportRowStatus.New,
                        IsSelected = item.IsSelected,
                        IsTransfer = item.IsTransfer,
                        TransferAccountName = item.TransferAccountName,
                        TransactionType = item.TransactionType
                    };

                    // Detail info is built only for duplicates that carry a matched id.
                    // ShowDuplicateDetail ignores rows without it.
                    if (item.IsDuplicate && item.MatchedTransactionId != null)
                    {
                        // Apart from the id, these fields are copied from the parsed item itself.
                        row.DuplicateMatch = new DuplicateInfo
                        {
                            ExistingTransactionId = item.MatchedTransactionId.Value,
                            ExistingDate = item.Date.ToDateTime(TimeOnly.MinValue),
                            ExistingPayee = item.Payee,
                            ExistingAmount = item.Amount,
                            DuplicateReason = item.DuplicateReason
                        };
                    }

                    // Each row gets its own copy, so categories added later to AvailableCategories
                    // do not reach existing rows.
                    row.AvailableCategories = AvailableCategories.ToList();
                    // These callbacks let a row change trigger UpdateSummary on this view model.
                    row.SelectionChangedCallback = OnRowSelectionChanged;
                    row.CategoryChangedCallback = OnRowCategoryChanged;

                    // Each Add raises a collection change. Totals are only recomputed after the
                    // loop.
                    Rows.Add(row);
                }

                // Auto-detect sign convention: compare imported totals vs expected net change
                AutoDetectSignConvention();

                // Sign detection runs before the summary because setting FlipSigns negates the
                // rows. The totals must reflect the final amounts.
                UpdateSummary();
                
                // Run validation
                RunValidation();
                
                // Notify metadata properties changed
                NotifyStatementMetadataChanged();

                // Show warning if some rows failed
                if (result.Errors.Count > 0)
                {
                    // This runs after the rows are in place, so the message reports skipped rows
                    // without clearing the preview.
                    var errorCount = result.Errors.Count;
                    // For example, three failed rows give "3 row(s) could not be parsed and were
                    // skipped."
                    SetError($"{errorCount} row(s) could not be parsed and were skipped.");
                }
            }
        }
        catch (Exception ex)
        {
            // Rows added before the exception stay in the collection.
            SetError($"Failed to preview file: {ex.Message}");
        }
        finally
        {
            // This runs on success and failure alike, which re-enables the AI buttons through the
            // PropertyChanged handler.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Notifies all statement metadata properties changed.
    /// </summary>
    private void NotifyStatementMetadataChanged()
    {
        // These properties are all computed from FileInfo. They do not notify on their own and
        // must be raised after FileInfo is set.
        OnPropertyChanged(nameof(IsPdfStatement));
        OnPropertyChanged(nameof(StatementStartDateDisplay));
        OnPropertyChanged(nameof(StatementEndDateDisplay));
        OnPropertyChanged(nameof(BeginningBalanceDisplay));
        OnPropertyChanged(nameof(EndingBalanceDisplay));
        OnPropertyChanged(nameof(ParserProviderName));
        OnPropertyChanged(nameof(ParseConfidencePercent));
        OnPropertyChanged(nameof(HasStatementPeriod));
        OnPropertyChanged(nameof(HasBalanceInfo));
        OnPropertyChanged(nameof(BalanceValidationPassed));
        OnPropertyChanged(nameof(HasValidationWarning));
        OnPropertyChanged(nameof(ValidationWarning));
        OnPropertyChanged(nameof(CalculatedEndingBalanceDisplay));
        OnPropertyChanged(nameof(BalanceValidationStatus));
    }

    /// <summary>
    /// Every count and total is recomputed from Rows in full. Call this after any change to a row's
    /// selection, status, category or amount.
    /// </summary>
    private void UpdateSummary()
    {
        // Each count below is a separate pass over Rows.
        TotalCount = Rows.Count;
        NewCount = Rows.Count(r => r.Status == ImportRowStatus.New);
        DuplicateCount = Rows.Count(r => r.Status == ImportRowStatus.Duplicate);
        AiSuggestionCount = Rows.Count(r => r.HasAISuggestion && !r.IsNewCategorySuggestion);
        NewCategoryCount = Rows.Count(r => r.IsNewCategorySuggestion);
        // Transfers are never counted as uncategorized, matching the filter the research commands
        // use.
        UncategorizedCount = Rows.Count(r => string.IsNullOrEmpty(r.Category) && !r.IsTransfer);
        TransferCount = Rows.Count(r => r.IsTransfer);
        FutureDateCount = Rows.Count(r => r.IsFutureDate);
        SelectedCount = Rows.Count(r => r.IsSelected);
        SelectedDuplicateCount = Rows.Count(r => r.IsSelected && r.Status == ImportRowStatus.Duplicate);
        // An empty list gives false, not the vacuous true of All.
        AllSelected = Rows.Count > 0 && Rows.All(r => r.IsSelected);
        AllAreDuplicates = Rows.Count > 0 && Rows.All(r => r.Status == ImportRowStatus.Duplicate);
        
        // Calculate transaction totals using net amount (positive = money in)
        TotalCredits = Rows.Where(r => r.Amount > 0).Sum(r => r.Amount);
        // Sums only negative amounts, so a mix of +100 and -40 gives credits 100, debits -40 and
        // net 60.
        TotalDebits = Rows.Where(r => r.Amount < 0).Sum(r => r.Amount);
        NetChange = Rows.Sum(r => r.Amount);

        // Check check numbers
        HasCheckNumbers = Rows.Any(r => !string.IsNullOrEmpty(r.CheckNumber));

        // Computed properties without a generated backing field have to be raised here by hand.
        OnPropertyChanged(nameof(CanProceed));
        OnPropertyChanged(nameof(AllAreDuplicatesAndNoneSelected));
        OnPropertyChanged(nameof(HasSelectedDuplicates));
        OnPropertyChanged(nameof(HasTransactionTotals));
        OnPropertyChanged(nameof(BalanceMatchesExpected));
        OnPropertyChanged(nameof(ExpectedNetChangeDisplay));
        OnPropertyChanged(nameof(HasFutureDates));
    }

    /// <summary>
    /// Every selection change recomputes the whole summary.
    /// </summary>
    private void OnRowSelectionChanged(ImportPreviewRowViewModel row)
    {
        UpdateSummary();
    }

    /// <summary>
    /// A category change can move a row in or out of the uncategorized count.
    /// </summary>
    private void OnRowCategoryChanged(ImportPreviewRowViewModel row)
    {
        // The import keeps only categories given by id, so a listed name takes its category's id.
        if (row.Category != null && _categoryIdsByName.TryGetValue(row.Category, out var categoryId))
            row.CategoryId = categoryId;
        UpdateSummary();
    }

    // Quick selection commands
    [RelayCommand]
    private void SelectAll()
    {
        // Each row is set directly, and the summary is recomputed once after the loop.
        foreach (var row in Rows)
        {
            row.IsSelected = true;
        }
        UpdateSummary();
    }

    [RelayCommand]
    private void UnselectAll()
    {
        foreach (var row in Rows)
        {
            row.IsSelected = false;
        }
        UpdateSummary();
    }

    [RelayCommand]
    private void InvertSelection()
    {
        foreach (var row in Rows)
        {
            row.IsSelected = !row.IsSelected;
        }
        UpdateSummary();
    }

    [RelayCommand]
    private void ToggleAllSelection()
    {
        // Inverts the current state
        var targetState = !AllSelected;
        foreach (var row in Rows)
        {
            row.IsSelected = targetState;
        }
        UpdateSummary();
    }

    /// <summary>
    /// Toggles selection for a specific row.
    /// </summary>
    public void ToggleSelectedRow(ImportPreviewRowViewModel? row)
    {
        // A null row, for example one from an empty binding, is ignored.
        if (row != null)
        {
            row.IsSelected = !row.IsSelected;
            UpdateSummary();
        }
    }

    [RelayCommand]
    private void DeselectDuplicates()
    {
        // Only rows still marked Duplicate are affected. Rows already accepted through "import
        // anyway" keep their selection.
        foreach (var row in Rows.Where(r => r.Status == ImportRowStatus.Duplicate))
        {
            row.IsSelected = false;
        }
        UpdateSummary();
    }

    [RelayCommand]
    private void SelectDuplicates()
    {
        foreach (var row in Rows.Where(r => r.Status == ImportRowStatus.Duplicate))
        {
            row.IsSelected = true;
        }
        UpdateSummary();
    }

    [RelayCommand]
    private void AcceptAllAISuggestions()
    {
        // "Accepting" clears the suggestion flag. The category already assigned to the row stays.
        foreach (var row in Rows.Where(r => r.HasAISuggestion))
        {
            row.HasAISuggestion = false;
        }
        UpdateSummary();
    }

    // Duplicate detail commands
    [RelayCommand]
    private void ShowDuplicateDetail(ImportPreviewRowViewModel row)
    {
        // The detail panel opens only for duplicates with match info. A null row is also ignored.
        if (row?.DuplicateMatch != null)
        {
            SelectedDuplicateRow = row;
            ShowDuplicateDetails = true;
        }
    }

    [RelayCommand]
    private void HideDuplicateDetail()
    {
        // The panel is hidden before the row reference is cleared.
        ShowDuplicateDetails = false;
        SelectedDuplicateRow = null;
    }

    [RelayCommand]
    private void ImportDuplicateAnyway()
    {
        // Acts only while a duplicate's detail panel has a row.
        if (SelectedDuplicateRow != null)
        {
            SelectedDuplicateRow.IsSelected = true;
            // After this the row counts as New, so it leaves the duplicate counts and the
            // Select/DeselectDuplicates commands.
            SelectedDuplicateRow.Status = ImportRowStatus.New; // Change from Duplicate to New
            // This clears SelectedDuplicateRow, which is why the row's fields are updated first.
            HideDuplicateDetail();
            UpdateSummary();
        }
    }

    [RelayCommand]
    private void SkipDuplicate()
    {
        if (SelectedDuplicateRow != null)
        {
            // The row keeps its Duplicate status. Only its selection changes.
            SelectedDuplicateRow.IsSelected = false;
            HideDuplicateDetail();
            UpdateSummary();
        }
    }

    /// <summary>
    /// Researches payee names using DuckDuckGo web search (Phase 1) and AI categorization (Phase 2).
    /// Called from the "Research" button in the UI.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanResearchPayees))]
    private async Task ResearchPayeesAsync()
    {
        // This also guards direct calls that bypass CanExecute.
        if (_duckDuckGoService == null) return;

        // The list is fixed when the run starts. Rows categorized by hand during the run stay in
        // it and may be overwritten.
        var uncategorizedRows = Rows.Where(r => string.IsNullOrEmpty(r.Category) && !r.IsTransfer).ToList();
        // Payees are researched once per case-insensitive name. Blank payees are left out.
        var uniquePayees = uncategorizedRows
            .Select(r => r.Payee)
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Returns before any state changes when every uncategorized row has a blank payee.
        if (uniquePayees.Count == 0) return;

        // Cancel any existing research
        _researchCts?.Cancel();
        // Cancelling does not wait for the earlier run to stop. Its finally later clears the
        // field.
        _researchCts?.Dispose();
        _researchCts = new CancellationTokenSource();
        var ct = _researchCts.Token;

        // IsResearching disables both research commands until the finally block.
        IsResearching = true;
        ResearchedCount = 0;
        ResearchProgress = $"Phase 1: Researching 0 of {uniquePayees.Count} payees...";
        OnPropertyChanged(nameof(CanResearchPayees));
        OnPropertyChanged(nameof(CanStopResearch));

        try
        {
            // Phase 1: Batch research all unique payee names via DuckDuckGo
            var progress = new Progress<(int current, int total, string name)>(p =>
            {
                // An empty name is taken as the end-of-batch signal. Otherwise current is 0-based
                // and is shown 1-based.
                ResearchProgress = string.IsNullOrEmpty(p.name)
                    ? "Phase 1 complete! Processing research results..."
                    : $"Phase 1: Researching {p.current + 1} of {p.total}: {p.name}";
            });

            var researchResults = await _duckDuckGoService.ResearchPayeesBatchAsync(
                uniquePayees, progress, ct: ct);

            // With no successful research, the keyword fallback runs, and it also finds nothing to
            // match.
            var successCount = researchResults.Values.Count(r => r.Success);

            // Phase 2: AI categorization with research context
            if (_aiCategorizationService != null && successCount > 0)
            {
                ResearchProgress = "Phase 2: AI categorizing with research context...";

                // Row, request and research are kept together so results can be paired by index
                // later.
                var contexts = new List<(ImportPreviewRowViewModel Row, CategorizationContextDto Context, PayeeResearchResult? Research)>();

                foreach (var row in uncategorizedRows.Where(r => !string.IsNullOrWhiteSpace(r.Payee)))
                {
                    // A row whose payee is not a key gets null research and is sent without web
                    // context.
                    researchResults.TryGetValue(row.Payee!, out var research);

                    var context = new CategorizationContextDto
                    {
                        PayeeName = row.Payee!,
                        OriginalPayeeName = row.Payee!,
                        Amount = row.Amount,
                        Date = DateOnly.FromDateTime(row.Date),
                        Memo = row.Memo,
                        AccountType = TargetAccount?.Type,
                        AccountId = TargetAccount?.Id ?? Guid.Empty,
                        HasWebResearch = research?.Success ?? false,
                        WebResearchDescription = research?.BusinessDescription,
                        WebResearchBusinessType = research?.BusinessType,
                        WebResearchIndustry = research?.Industry,
                        WebResearchSnippets = research?.SearchSnippets?.ToList()
                    };
                    
                    contexts.Add((row, context, research));
                }

                // The order of the requests matches contexts, which the pairing loop below relies
                // on.
                var aiSuggestions = contexts.Select(c => c.Context).ToList();
                
                if (aiSuggestions.Count > 0)
                {
                    var aiTotal = aiSuggestions.Count;
                    ResearchProgress = $"Phase 2: AI categorizing {aiTotal} transactions...";
                    
                    var aiProgress = new Progress<(int current, int total, string payeeName, string providerName)>(p =>
                    {
                        if (!string.IsNullOrEmpty(p.payeeName))
                        {
                            ResearchProgress = $"Phase 2: {p.providerName} categorizing {p.current + 1} of {p.total}: {p.payeeName}";
                        }
                    });

                    var aiResults = await _aiCategorizationService.GetBatchSuggestionsAsync(
                        aiSuggestions,
                        false,
                        aiProgress,
                        true,
                        ct);

                    // Apply AI suggestions to matching rows
                    for (int i = 0; i < contexts.Count && i < aiResults.Count; i++)
                    {
                        var (row, context, research) = contexts[i];
                        var suggestion = aiResults[i];
                        // The name falls back to the full path when the service gives no short
                        // name.
                        var suggestedName = suggestion.SuggestedCategoryName ?? suggestion.SuggestedCategoryFullPath;

                        // In effect, a suggestion is used only when it has a non-empty name. An id
                        // alone is not enough.
                        if ((suggestion.SuggestedCategoryId != null || !string.IsNullOrEmpty(suggestedName)) && !string.IsNullOrEmpty(suggestedName))
                        {
                            // Match AI suggestion to available categories
                            var matchedCategory = AvailableCategories.FirstOrDefault(c =>
                                c.Equals(suggestedName, StringComparison.OrdinalIgnoreCase)) ??
                                AvailableCategories.FirstOrDefault(c =>
                                    c.Contains(suggestedName, StringComparison.OrdinalIgnoreCase)) ??
                                AvailableCategories.FirstOrDefault(c =>
                                    suggestedName.Contains(c, StringComparison.OrdinalIgnoreCase));

                            // The matched category's id is looked up from its name, falling back
                            // to the suggestion's id when the name has no known id.
                            if (matchedCategory != null)
                            {
                                row.Category = matchedCategory;
                                row.CategoryId = _categoryIdsByName.TryGetValue(matchedCategory, out var matchedId) ? matchedId : suggestion.SuggestedCategoryId;
                                row.HasAISuggestion = true;
                                // The provider label records that web research contributed to the
                                // suggestion.
                                row.CategorizationProvider = context.HasWebResearch ? $"{suggestion.ProviderName} + DuckDuckGo" : suggestion.ProviderName;
                                row.CategorizationTier = suggestion.ProviderTier; 
                                row.CategorizationReasoning = BuildReasoning(suggestion, research);
                                row.AiConfidence = (int)(suggestion.Confidence * 100);
                                ResearchedCount++;
                            }
                            else if (suggestion.IsNewCategorySuggestion)
                            {
                                row.Category = suggestedName;
                                row.CategoryId = null;
                                row.HasAISuggestion = true;
                                row.IsNewCategorySuggestion = true;
                                row.SuggestedParentCategoryName = suggestion.SuggestedParentCategoryName;
                                row.CategorizationProvider = context.HasWebResearch ? $"{suggestion.ProviderName} + DuckDuckGo" : suggestion.ProviderName;
                                row.CategorizationTier = suggestion.ProviderTier;
                                row.CategorizationReasoning = BuildReasoning(suggestion, research);
                                row.AiConfidence = (int)(suggestion.Confidence * 100);
                                ResearchedCount++;
                            }
                        }

                        // Stream UI update every 10 rows
                        if ((i + 1) % 10 == 0 || i == contexts.Count - 1)
                        {
                            ResearchProgress = $"Phase 2: Processed {i + 1} of {aiTotal} transactions...";
                        }
                    }
                }
            }
            else
            {
                // Fallback: keyword matching if AI not available
                foreach (var row in uncategorizedRows.Where(r => !string.IsNullOrWhiteSpace(r.Payee)))
                {
                    if (researchResults.TryGetValue(row.Payee!, out var research) && research.Success)
                    {
                        var suggestedCategory = MatchResearchToCategory(research);
                        if (!string.IsNullOrEmpty(suggestedCategory))
                        {
                            row.Category = suggestedCategory;
                            row.HasAISuggestion = true;
                            row.CategorizationProvider = "DuckDuckGo"; // Explicitly web evaluation
                            // A fixed tier 2 and a fixed confidence of 70 are used because keyword
                            // matching has no score of its own.
                            row.CategorizationTier = 2; // Tier 2 (Remote API)
                            row.CategorizationReasoning = research.BusinessDescription ?? research.BusinessType ?? "Web research";
                            row.AiConfidence = 70;
                            ResearchedCount++;
                        }
                    }
                }
            }

            // Counts change only here, after all rows are updated, so the row changes above do not
            // each trigger a summary refresh.
            UpdateSummary();
            ResearchProgress = ResearchedCount > 0
                ? $"Complete! Categorized {ResearchedCount} transactions."
                : "Complete. No additional categories found.";
        }
        catch (OperationCanceledException)
        {
            // Categories applied before the cancellation are kept, and the summary refresh picks
            // them up.
            ResearchProgress = "Cancelled.";
            UpdateSummary();
        }
        catch (Exception ex)
        {
            // On failure the summary is not refreshed. Rows already changed show through their own
            // bindings.
            ResearchProgress = $"Research failed: {ex.Message}";
        }
        finally
        {
            // This runs on every exit, so the buttons are re-enabled and the source is released.
            IsResearching = false;
            _researchCts?.Dispose();
            _researchCts = null;
            OnPropertyChanged(nameof(CanResearchPayees));
            OnPropertyChanged(nameof(CanUseCloudAI));
            OnPropertyChanged(nameof(CanStopResearch));
        }
    }

    /// <summary>
    /// Categorizes uncategorized rows with the cloud AI service, without web research.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUseCloudAI))]
    private async Task UseCloudAIAsync()
    {
        // This also guards direct calls that bypass CanExecute.
        if (_aiCategorizationService == null) return;

        var uncategorizedRows = Rows.Where(r => string.IsNullOrEmpty(r.Category) && !r.IsTransfer).ToList();
        // Returns before any state changes, so IsResearching stays false.
        if (uncategorizedRows.Count == 0) return;

        // Cancel any existing research
        _researchCts?.Cancel();
        _researchCts?.Dispose();
        _researchCts = new CancellationTokenSource();
        var ct = _researchCts.Token;

        IsResearching = true;
        ResearchedCount = 0;
        ResearchProgress = $"AI categorizing {uncategorizedRows.Count} transactions...";
        OnPropertyChanged(nameof(CanResearchPayees));
        OnPropertyChanged(nameof(CanUseCloudAI));
        OnPropertyChanged(nameof(CanStopResearch));

        try
        {
            // No web context is sent. Rows with blank payees are skipped.
            var contexts = uncategorizedRows
                .Where(r => !string.IsNullOrWhiteSpace(r.Payee))
                .Select(row => new CategorizationContextDto
                {
                    PayeeName = row.Payee!,
                    OriginalPayeeName = row.Payee!,
                    Amount = row.Amount,
                    Date = DateOnly.FromDateTime(row.Date),
                    Memo = row.Memo,
                    AccountType = TargetAccount?.Type,
                    AccountId = TargetAccount?.Id ?? Guid.Empty,
                    HasWebResearch = false
                })
                .ToList();

            // An early return still goes through finally, which resets IsResearching.
            if (contexts.Count == 0)
            {
                ResearchProgress = "No transactions to categorize.";
                return;
            }

            var aiProgress = new Progress<(int current, int total, string payeeName, string providerName)>(p =>
            {
                if (!string.IsNullOrEmpty(p.payeeName))
                {
                    ResearchProgress = $"{p.providerName} categorizing {p.current + 1} of {p.total}: {p.payeeName}";
                }
            });

            var aiResults = await _aiCategorizationService.GetBatchSuggestionsAsync(
                contexts,
                false,
                aiProgress,
                true,
                ct);

            // Apply AI suggestions to matching rows
            var rowList = uncategorizedRows.Where(r => !string.IsNullOrWhiteSpace(r.Payee)).ToList();
            for (int i = 0; i < rowList.Count && i < aiResults.Count; i++)
            {
                var row = rowList[i];
                var suggestion = aiResults[i];
                var suggestedName = suggestion.SuggestedCategoryName ?? suggestion.SuggestedCategoryFullPath;

                // As in the research path, a suggestion needs a non-empty name to be used.
                if ((suggestion.SuggestedCategoryId != null || !string.IsNullOrEmpty(suggestedName)) && !string.IsNullOrEmpty(suggestedName))
                {
                    // Match AI suggestion to available categories
                    var matchedCategory = AvailableCategories.FirstOrDefault(c =>
                        c.Equals(suggestedName, StringComparison.OrdinalIgnoreCase)) ??
                        AvailableCategories.FirstOrDefault(c =>
                            c.Contains(suggestedName, StringComparison.OrdinalIgnoreCase)) ??
                        AvailableCategories.FirstOrDefault(c =>
                            suggestedName.Contains(c, StringComparison.OrdinalIgnoreCase));

                    if (matchedCategory != null)
                    {
                        row.Category = matchedCategory;
                        row.CategoryId = _categoryIdsByName.TryGetValue(matchedCategory, out var matchedId) ? matchedId : suggestion.SuggestedCategoryId;
                        row.HasAISuggestion = true;
                        row.CategorizationProvider = suggestion.ProviderName;
                        row.CategorizationTier = suggestion.ProviderTier;
                        row.CategorizationReasoning = suggestion.Reasoning ?? "AI categorization";
                        row.AiConfidence = (int)(suggestion.Confidence * 100);
                        ResearchedCount++;
                    }
                    else if (suggestion.IsNewCategorySuggestion)
                    {
                        row.Category = suggestedName;
                        // The id is cleared because a new category has none yet. The old id would
                        // otherwise point at a different category.
                        row.CategoryId = null;
                        row.HasAISuggestion = true;
                        row.IsNewCategorySuggestion = true;
                        row.SuggestedParentCategoryName = suggestion.SuggestedParentCategoryName;
                        row.CategorizationProvider = suggestion.ProviderName;
                        row.CategorizationTier = suggestion.ProviderTier;
                        row.CategorizationReasoning = suggestion.Reasoning ?? "AI suggested new category";
                        row.AiConfidence = (int)(suggestion.Confidence * 100);
                        ResearchedCount++;
                    }
                }

                // Stream UI update every 20 rows
                if ((i + 1) % 20 == 0 || i == rowList.Count - 1)
                {
                    ResearchProgress = $"AI processed {i + 1} of {rowList.Count} transactions...";
                }
            }

            UpdateSummary();
            ResearchProgress = ResearchedCount > 0
                ? $"Complete! Categorized {ResearchedCount} transactions."
                : "Complete. AI could not determine categories for these transactions.";
        }
        catch (OperationCanceledException)
        {
            // Suggestions already applied are kept.
            ResearchProgress = "Cancelled.";
            UpdateSummary();
        }
        catch (Exception ex)
        {
            ResearchProgress = $"AI categorization failed: {ex.Message}";
        }
        finally
        {
            IsResearching = false;
            _researchCts?.Dispose();
            _researchCts = null;
            OnPropertyChanged(nameof(CanResearchPayees));
            OnPropertyChanged(nameof(CanUseCloudAI));
            OnPropertyChanged(nameof(CanStopResearch));
        }
    }

    /// <summary>
    /// Builds reasoning string from AI suggestion and web research.
    /// </summary>
    private static string BuildReasoning(CategorizationSuggestionDto suggestion, PayeeResearchResult? research)
    {
        // Returns an empty string when there is no reasoning and no successful research. A full
        // result looks like "reason | Business type: X | Industry: Y".
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(suggestion.Reasoning)) 
            parts.Add(suggestion.Reasoning);
        if (research?.Success == true)
        {
            if (!string.IsNullOrEmpty(research.BusinessType)) 
                parts.Add($"Business type: {research.BusinessType}");
            if (!string.IsNullOrEmpty(research.Industry)) 
                parts.Add($"Industry: {research.Industry}");
        }
        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Attempts to match DuckDuckGo research results to an available category using keywords.
    /// </summary>
    private string? MatchResearchToCategory(PayeeResearchResult research)
    {
        // Try industry first (most specific)
        if (research.Industry != null)
        {
            var match = AvailableCategories.FirstOrDefault(c =>
                c.Contains(research.Industry, StringComparison.OrdinalIgnoreCase));
            if (match != null) return match;
        }

        // Try business type mapping
        if (research.BusinessType != null)
        {
            // Keys are compared case-insensitively. Each candidate is tried in order, and the
            // first category containing it wins.
            var typeToCategory = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["Restaurant"] = ["Dining", "Food", "Restaurant", "Meals"],
                ["Fast Food"] = ["Dining", "Food", "Fast Food", "Meals"],
                ["Coffee Shop"] = ["Dining", "Coffee", "Food"],
                ["Grocery Store"] = ["Groceries", "Food", "Grocery"],
                ["Gas Station"] = ["Gas", "Fuel", "Transportation", "Auto"],
                ["Retail Store"] = ["Shopping", "Retail", "General Merchandise"],
                ["Online Retailer"] = ["Shopping", "Online", "Retail"],
                ["Bank"] = ["Banking", "Bank Fees", "Finance"],
                ["Insurance"] = ["Insurance", "Auto Insurance", "Health Insurance"],
                ["Utility"] = ["Utilities", "Electric", "Gas", "Water"],
                ["Telecom"] = ["Utilities", "Phone", "Internet", "Communications"],
                ["Healthcare"] = ["Healthcare", "Medical", "Health", "Pharmacy"],
                ["Entertainment"] = ["Entertainment", "Streaming", "Movies", "Subscriptions"],
                ["Travel"] = ["Travel", "Hotels", "Airline", "Transportation"],
                ["Transportation"] = ["Transportation", "Uber", "Lyft", "Transit"],
                ["Subscription"] = ["Subscriptions", "Entertainment", "Software"],
                ["Gym/Fitness"] = ["Health", "Fitness", "Gym", "Recreation"],
            };

            // A business type missing from the table falls through to the description keywords.
            if (typeToCategory.TryGetValue(research.BusinessType, out var possibleCategories))
            {
                foreach (var possible in possibleCategories)
                {
                    var match = AvailableCategories.FirstOrDefault(c =>
                        c.Contains(possible, StringComparison.OrdinalIgnoreCase));
                    if (match != null) return match;
                }
            }
        }

        // Try keywords from description
        if (research.BusinessDescription != null)
        {
            // Keywords are matched as plain substrings of the lowercased description, so "gas"
            // also matches inside longer words.
            var desc = research.BusinessDescription.ToLowerInvariant();
            var descToCategory = new Dictionary<string, string[]>
            {
                ["restaurant"] = ["Dining", "Food", "Meals"],
                ["grocery"] = ["Groceries", "Food"],
                ["gas"] = ["Gas", "Transportation"],
                ["fuel"] = ["Gas", "Fuel", "Transportation"],
                ["pharmacy"] = ["Healthcare", "Pharmacy", "Medical"],
                ["hotel"] = ["Travel", "Hotels"],
                ["airline"] = ["Travel", "Airline"],
                ["streaming"] = ["Entertainment", "Subscriptions"],
                ["software"] = ["Software", "Subscriptions", "Technology"],
            };

            foreach (var (keyword, possibleCategories) in descToCategory)
            {
                if (desc.Contains(keyword))
                {
                    foreach (var possible in possibleCategories)
                    {
                        var match = AvailableCategories.FirstOrDefault(c =>
                            c.Contains(possible, StringComparison.OrdinalIgnoreCase));
                        if (match != null) return match;
                    }
                }
            }
        }

        // With no match, the caller leaves the row uncategorized.
        return null;
    }

    /// <summary>
    /// Gets the filtered list of rows to import based on selection.
    /// </summary>
    public IReadOnlyList<ImportPreviewRowViewModel> GetSelectedTransactions()
    {
        // Returns a new list, so later selection changes do not alter what the caller holds.
        return Rows.Where(r => r.IsSelected).ToList();
    }

    /// <summary>
    /// Clears the preview.
    /// </summary>
    public void Clear()
    {
        // The running command's finally still resets its own state after this.
        _researchCts?.Cancel();
        _researchCts = null;
        // Rows are cleared before FlipSigns is reset, so the flip handler has no rows left to
        // negate.
        Rows.Clear();
        TotalCount = 0;
        NewCount = 0;
        DuplicateCount = 0;
        AiSuggestionCount = 0;
        NewCategoryCount = 0;
        UncategorizedCount = 0;
        TransferCount = 0;
        FutureDateCount = 0;
        SelectedCount = 0;
        SelectedDuplicateCount = 0;
        TotalCredits = 0;
        TotalDebits = 0;
        NetChange = 0;
        HasCheckNumbers = false;
        // Resetting this runs OnFlipSignsChanged, which also refreshes the summary and validation
        // on the now-empty list.
        FlipSigns = false;
        AllSelected = true;
        AllAreDuplicates = false;
        // FileInfo is cleared after the flip handler has already run validation against the old
        // file.
        FileInfo = null;
        MappingResult = null;
        TargetAccount = null;
        ValidationResult = null;
        IsLoading = false;
        IsResearching = false;
        ResearchProgress = string.Empty;
        ResearchedCount = 0;
        LoadingStatus = "Analyzing transactions...";
        ClearError();
        // Computed properties have to be re-raised after the reset.
        OnPropertyChanged(nameof(CanProceed));
        OnPropertyChanged(nameof(IsPdfStatement));
        OnPropertyChanged(nameof(HasStatementPeriod));
        OnPropertyChanged(nameof(HasBalanceInfo));
        OnPropertyChanged(nameof(HasTransactionTotals));
        OnPropertyChanged(nameof(BalanceMatchesExpected));
        OnPropertyChanged(nameof(ExpectedNetChangeDisplay));
    }

    /// <summary>
    /// Run validation against transactions.
    /// </summary>
    private void RunValidation()
    {
        // Validation runs on a snapshot of the rows with the current flip setting.
        ValidationResult = ImportValidationService.Validate(Rows.ToList(), FileInfo, FlipSigns, TargetAccount?.Type);
        
        // Log warnings and errors for debugging
        foreach (var msg in ValidationResult.Messages)
        {
            // Any severity that is neither Error nor Warning is logged as INFO.
            var level = msg.Severity == ImportValidationSeverity.Error ? "ERROR" : 
                        msg.Severity == ImportValidationSeverity.Warning ? "WARN" : "INFO";
            // Debug.WriteLine is compiled out of release builds, so this is diagnostics only.
            System.Diagnostics.Debug.WriteLine($"[{level}] {msg.Message}");
        }
    }

    /// <summary>
    /// Auto-detect if sign flipping is needed by comparing imported totals to expected net change.
    /// If imported net sum is closer to the flipped sum, sets FlipSigns = true.
    /// </summary>
    private void AutoDetectSignConvention()
    {
        // Only auto-detect if FlipSigns wasn't already set and we have data to compare
        if (FlipSigns || Rows.Count == 0) return;

        // Validation is always run with flipping off, so the suggestion applies to the raw parsed
        // amounts.
        var result = ImportValidationService.Validate(Rows.ToList(), FileInfo, false, TargetAccount?.Type);
        
        // Signs are flipped automatically only at 80% confidence or more. Below that, the
        // suggestion is only shown through ValidationResult.
        if (result.SuggestFlipSigns && result.SignDetectionConfidence >= 80)
        {
            // Setting this negates all rows through the change handler.
            FlipSigns = true;
            System.Diagnostics.Debug.WriteLine($"[Sign Detection] Auto-enabled FlipSigns (confidence: {result.SignDetectionConfidence}%)");
        }
    }

    /// <summary>
    /// Moves a parsed date that falls outside the statement period into the statement's year.
    /// </summary>
    private static DateTime CorrectDateYear(DateTime date, DateTime? statementStart, DateTime? statementEnd)
    {
        // Without both statement dates, the parsed date is kept.
        if (!statementStart.HasValue || !statementEnd.HasValue) return date;

        var start = statementStart.Value;
        var end = statementEnd.Value;

        // Dates within a few days of the statement period are kept as parsed
        if (date >= start.AddDays(-3) && date <= end.AddDays(3)) return date;

        try
        {
            // For a statement from Dec 15, 2025 to Jan 14, 2026, a parsed 12/31/2026 gets the
            // start year, 2025, and a parsed 01/05/2025 gets the end year, 2026.
            var year = date.Month == start.Month ? start.Year : end.Year;
            // The rebuilt date has no time part, like the parsed dates.
            return new DateTime(year, date.Month, date.Day);
        }
        catch (ArgumentOutOfRangeException)
        {
            // e.g. Feb 29 in a non-leap year
            return date;
        }
    }
}
