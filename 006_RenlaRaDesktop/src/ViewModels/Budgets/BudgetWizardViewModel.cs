/*
 * Runs a four-step wizard that builds a new budget by one of four methods: quick, from spending
 * history, from a template, or by copying an existing budget. CurrentStep and SelectedMethod drive
 * the step titles, the step flags and CanGoNext, and the NotifyPropertyChangedFor attributes
 * refresh those computed properties when the fields change. Leaving step 1 calls
 * PrepareReviewStepAsync, which turns the chosen method's data into editable BudgetItems. On the
 * last step, CreateBudgetAsync sends one create command and then one add-category command per kept
 * item. InitializeAsync must be awaited after construction to fill the copy list, and the host
 * sets OnCancelled and OnBudgetCreated to close the wizard.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Budgets.Commands.AddBudgetCategory;
using RenlaRa.Application.Budgets.Commands.CreateBudget;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Queries.GetBudgets;
using RenlaRa.Application.Budgets.Queries.GetSpendingByCategory;
using RenlaRa.Application.Budgets.Queries.GetIncomeAnalysis;
using RenlaRa.Application.Budgets.Services;

namespace RenlaRa.Desktop.ViewModels.Budgets;

/// <summary>
/// Wizard for creating a new budget
/// </summary>
public partial class BudgetWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Sends the budget queries and commands. The other injected services supply templates, AI
    /// suggestions, smart allocation and category priorities for the review step.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly IBudgetTemplateService _templateService;
    private readonly IAIBudgetService _aiBudgetService;
    private readonly ISmartBudgetAllocator _smartAllocator;
    private readonly ICategoryPriorityService _priorityService;

    /// <summary>
    /// Zero-based step index: 0 is method, 1 is configure, 2 is review and 3 is finalize. Every
    /// computed property that reads the step is listed here so bindings refresh. A new
    /// step-dependent property needs its own attribute, or the UI will show a stale value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFirstStep))]
    [NotifyPropertyChangedFor(nameof(IsLastStep))]
    [NotifyPropertyChangedFor(nameof(NextButtonText))]
    [NotifyPropertyChangedFor(nameof(BackButtonText))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(StepSubtitle))]
    [NotifyPropertyChangedFor(nameof(IsMethodStep))]
    [NotifyPropertyChangedFor(nameof(IsConfigureStep))]
    [NotifyPropertyChangedFor(nameof(IsReviewStep))]
    [NotifyPropertyChangedFor(nameof(IsFinalizeStep))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    private int _currentStep;

    /// <summary>
    /// The chosen creation method. StepTitle and StepSubtitle depend on it only at step 1, and the
    /// Is*Method flags expose it to bindings as booleans.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQuickMethod))]
    [NotifyPropertyChangedFor(nameof(IsHistoryMethod))]
    [NotifyPropertyChangedFor(nameof(IsTemplateMethod))]
    [NotifyPropertyChangedFor(nameof(IsCopyMethod))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(StepSubtitle))]
    private BudgetCreationMethod _selectedMethod;

    /// <summary>
    /// Defaults to six months. Only Custom makes GetDateRange read CustomStartDate and
    /// CustomEndDate. Every other choice goes through CalculateHistoryDateRange.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCustomDateRange))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private HistoryDateRange _selectedDateRange = HistoryDateRange.Last6Months;

    /// <summary>
    /// Defaults to a six-month window ending now. GetDateRange reads this and CustomEndDate only
    /// when the range is Custom, and it drops their time of day.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset _customStartDate = DateTimeOffset.Now.AddMonths(-6);

    [ObservableProperty]
    private DateTimeOffset _customEndDate = DateTimeOffset.Now;

    /// <summary>
    /// Stays null until AnalyzeHistoryAsync succeeds, so HasNoSpendingData can tell an empty result
    /// apart from an analysis that has not run yet.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNoSpendingData))]
    private SpendingAnalysisSummaryDto? _spendingAnalysis;

    /// <summary>
    /// Set true for the whole AnalyzeHistoryAsync run, including the income, allocation and AI
    /// phases, and cleared in its finally block.
    /// </summary>
    [ObservableProperty]
    private bool _isAnalyzing;

    // AI fields ──────────────────────────────────────────────────────────────

    /// <summary>Whether to include AI enhancement in suggestions</summary>
    [ObservableProperty]
    private bool _useAIEnhancement = true;

    /// <summary>Whether the AI service is configured and available</summary>
    [ObservableProperty]
    private bool _isAIAvailable;

    /// <summary>Whether AI analysis is currently in progress</summary>
    [ObservableProperty]
    private bool _isAIProcessing;

    /// <summary>AI-generated budget suggestions (null until ready)</summary>
    [ObservableProperty]
    private AIBudgetSuggestionDto? _aiSuggestions;

    /// <summary>AI-generated spending insights (null until ready)</summary>
    [ObservableProperty]
    private SpendingInsightsDto? _spendingInsights;

    // Income analysis fields ─────────────────────────────────────────────────

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectiveIncome))]
    [NotifyPropertyChangedFor(nameof(HasIncomeData))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private decimal _historyMonthlyIncome;

    /// <summary>
    /// Null before analysis and also when the income query throws. When it is null, EffectiveIncome
    /// and HasIncomeData fall back to HistoryMonthlyIncome.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectiveIncome))]
    [NotifyPropertyChangedFor(nameof(HasIncomeData))]
    [NotifyPropertyChangedFor(nameof(IncomeStatusText))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private IncomeAnalysisSummaryDto? _incomeAnalysis;

    /// <summary>
    /// Brackets only the income query inside AnalyzeHistoryAsync.
    /// </summary>
    [ObservableProperty]
    private bool _isAnalyzingIncome;

    /// <summary>
    /// When true and the income analysis has enough data, EffectiveIncome uses the detected
    /// recommended income instead of the manual entry.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EffectiveIncome))]
    private bool _useDetectedIncome = true;

    // Smart allocation ──────────────────────────────────────────────────────

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BudgetHealthText))]
    [NotifyPropertyChangedFor(nameof(BudgetHealthColor))]
    private SmartBudgetAllocationResult? _smartAllocation;

    /// <summary>
    /// Preselected to the first template in the constructor. It is null only if the template
    /// service returns none, which blocks the template configure step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private BudgetTemplateDto? _selectedTemplate;

    /// <summary>
    /// The income entered for the template method only. It is separate from HistoryMonthlyIncome
    /// and must be positive for ApplyTemplateAsync to run and for the configure step to validate.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private decimal _monthlyIncome;

    /// <summary>
    /// Filled by ApplyTemplateAsync and read by PrepareReviewStepAsync. If the template was never
    /// applied, the template method reaches review with no items.
    /// </summary>
    [ObservableProperty]
    private TemplateApplicationResultDto? _templateResult;

    /// <summary>
    /// Preselected by InitializeAsync to the first existing budget. It stays null when there are
    /// none, which blocks the copy configure step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private BudgetDto? _selectedBudgetToCopy;

    /// <summary>
    /// Only UpdateTotalBudgeted changes this, so edits to item amounts or selection leave it stale
    /// until that method is called.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RemainingAfterBudget))]
    [NotifyPropertyChangedFor(nameof(IsRemainingPositive))]
    private decimal _totalBudgeted;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _budgetName = string.Empty;

    /// <summary>
    /// Starts as the current year in the constructor. Step 3 needs it to be positive.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private int _selectedYear;

    [ObservableProperty]
    private string _description = string.Empty;

    /// <summary>
    /// Builds the empty collections, reads AI availability once and preselects the year, name and
    /// first template. No data query runs here; InitializeAsync does that.
    /// </summary>
    public BudgetWizardViewModel(
        IMediator mediator,
        IBudgetTemplateService templateService,
        IAIBudgetService aiBudgetService,
        ISmartBudgetAllocator smartAllocator,
        ICategoryPriorityService priorityService)
    {
        _mediator = mediator;
        _templateService = templateService;
        _aiBudgetService = aiBudgetService;
        _smartAllocator = smartAllocator;
        _priorityService = priorityService;

        Templates = [];
        ExistingBudgets = [];
        BudgetItems = [];
        AvailableYears = [];

        // Check AI availability
        IsAIAvailable = _aiBudgetService.IsAvailable;

        // Initialize year options
        var currentYear = DateTime.Today.Year;
        // Offers four years: for current year Y the list is Y-1, Y, Y+1 and Y+2.
        for (var year = currentYear - 1; year <= currentYear + 2; year++)
        {
            AvailableYears.Add(year);
        }

        // Setting these through the generated properties raises CanGoNext notifications, so the
        // finalize step starts valid with a default name.
        SelectedYear = currentYear;
        BudgetName = $"Budget {currentYear}";

        // Load templates
        foreach (var template in _templateService.GetTemplates())
        {
            Templates.Add(template);
        }

        SelectedTemplate = Templates.FirstOrDefault();
    }

    /// <summary>
    /// Replaces the ExistingBudgets contents with the result of the budgets query. Exceptions from
    /// the query reach the caller, because nothing here catches them.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Load existing budgets for copy option
        var budgets = await _mediator.Send(new GetBudgetsQuery());
        ExistingBudgets.Clear();
        foreach (var budget in budgets)
        {
            ExistingBudgets.Add(budget);
        }

        // Picks the first budget, or null when the list is empty.
        SelectedBudgetToCopy = ExistingBudgets.FirstOrDefault();
    }
    public int TotalSteps => 4;
    public bool IsFirstStep => CurrentStep == 0;
    /// <summary>
    /// With four steps the last step is index 3, which is where Next becomes "Create Budget".
    /// </summary>
    public bool IsLastStep => CurrentStep == TotalSteps - 1;

    public bool IsMethodStep => CurrentStep == 0;
    public bool IsConfigureStep => CurrentStep == 1;
    public bool IsReviewStep => CurrentStep == 2;
    public bool IsFinalizeStep => CurrentStep == 3;

    public string NextButtonText => IsLastStep ? "Create Budget" : "Next";
    public string BackButtonText => IsFirstStep ? "Cancel" : "Back";

    /// <summary>
    /// Titles are fixed except at step 1, where they follow the method. Quick and any unlisted
    /// method fall to the default arm.
    /// </summary>
    public string StepTitle => CurrentStep switch
    {
        0 => "Choose Creation Method",
        1 => SelectedMethod switch
        {
            BudgetCreationMethod.FromHistory => "Analyze Spending",
            BudgetCreationMethod.FromTemplate => "Select Template",
            BudgetCreationMethod.CopyExisting => "Select Budget to Copy",
            _ => "Budget Details"
        },
        2 => "Review & Adjust Categories",
        3 => "Finalize Budget",
        _ => string.Empty
    };

    public string StepSubtitle => CurrentStep switch
    {
        0 => "How would you like to create your budget?",
        1 => SelectedMethod switch
        {
            BudgetCreationMethod.FromHistory => "Review your spending history to set realistic budget amounts.",
            BudgetCreationMethod.FromTemplate => "Choose a template and enter your monthly income.",
            BudgetCreationMethod.CopyExisting => "Start with categories and amounts from an existing budget.",
            _ => "Enter your budget name and year."
        },
        2 => "Adjust category amounts as needed before creating your budget.",
        3 => "Review your budget summary and create.",
        _ => string.Empty
    };

    /// <summary>
    /// On the first step Back acts as Cancel, so it is enabled there only when a cancel handler is
    /// attached.
    /// </summary>
    public bool CanGoBack => !IsFirstStep || OnCancelled != null;

    /// <summary>
    /// Steps 0 and 2 always allow Next. Step 1 defers to ValidateConfigureStep, and step 3 needs a
    /// non-blank name and a positive year.
    /// </summary>
    public bool CanGoNext => CurrentStep switch
    {
        0 => true, // Can always proceed from method selection
        1 => ValidateConfigureStep(),
        2 => true, // Review step can always proceed
        3 => !string.IsNullOrWhiteSpace(BudgetName) && SelectedYear > 0,
        _ => false
    };

    public bool IsQuickMethod => SelectedMethod == BudgetCreationMethod.Quick;
    public bool IsHistoryMethod => SelectedMethod == BudgetCreationMethod.FromHistory;
    public bool IsTemplateMethod => SelectedMethod == BudgetCreationMethod.FromTemplate;
    public bool IsCopyMethod => SelectedMethod == BudgetCreationMethod.CopyExisting;

    [RelayCommand]
    private void SelectMethod(BudgetCreationMethod method)
    {
        SelectedMethod = method;
    }

    public bool ShowCustomDateRange => SelectedDateRange == HistoryDateRange.Custom;

    /// <summary>
    /// Prefers detected income only when the user opted in and the analysis has enough data. For
    /// example, a recommended 3000 with a manual 3500 returns 3000, and turning UseDetectedIncome
    /// off returns 3500.
    /// </summary>
    public decimal EffectiveIncome
    {
        get
        {
            // If user chose to use detected income and analysis has data, use that
            if (UseDetectedIncome && IncomeAnalysis?.HasSufficientData == true)
            {
                // Use recommended budgetable income (after committed expenses)
                return IncomeAnalysis.RecommendedBudgetableIncome;
            }
            // Otherwise use manual income entry
            return HistoryMonthlyIncome;
        }
    }

    /// <summary>
    /// True when income was detected or a positive manual income was entered. The history method
    /// needs this to pass the configure step.
    /// </summary>
    public bool HasIncomeData => (IncomeAnalysis?.HasSufficientData ?? false) || HistoryMonthlyIncome > 0;

    public string IncomeStatusText
    {
        get
        {
            // The "C" format uses the current culture's currency, and Stability is shown through
            // its ToString.
            if (IncomeAnalysis?.HasSufficientData != true)
                return "No income detected - please enter manually";

            return $"Detected: {IncomeAnalysis.AverageMonthlyIncome:C}/month ({IncomeAnalysis.Stability})";
        }
    }

    /// <summary>
    /// A missing allocation, or a score not listed, gives an empty string.
    /// </summary>
    public string BudgetHealthText => SmartAllocation?.HealthScore switch
    {
        BudgetHealthScore.Excellent => "Excellent - Well balanced budget",
        BudgetHealthScore.Good => "Good - Manageable budget",
        BudgetHealthScore.Concerning => "Concerning - Budget is tight",
        BudgetHealthScore.Critical => "Critical - Spending exceeds income",
        BudgetHealthScore.Insufficient => "Warning - Cannot cover essential expenses",
        _ => ""
    };

    /// <summary>
    /// Returns resource key names as strings, not brushes. Excellent and Good share the success
    /// key, and Critical and Insufficient share the error key.
    /// </summary>
    public string BudgetHealthColor => SmartAllocation?.HealthScore switch
    {
        BudgetHealthScore.Excellent => "SemanticSuccessBrush",
        BudgetHealthScore.Good => "SemanticSuccessBrush",
        BudgetHealthScore.Concerning => "SemanticWarningBrush",
        BudgetHealthScore.Critical => "SemanticErrorBrush",
        BudgetHealthScore.Insufficient => "SemanticErrorBrush",
        _ => "TextSecondaryBrush"
    };

    /// <summary>
    /// Always uses the history-based EffectiveIncome, whatever the method. For example, income 4000
    /// and budgeted 4250 give -250, so IsRemainingPositive is false; exactly zero counts as
    /// positive.
    /// </summary>
    public decimal RemainingAfterBudget => EffectiveIncome - TotalBudgeted;
    public bool IsRemainingPositive => RemainingAfterBudget >= 0;

    public ObservableCollection<BudgetTemplateDto> Templates { get; }
    public ObservableCollection<BudgetDto> ExistingBudgets { get; }
    public ObservableCollection<BudgetItemViewModel> BudgetItems { get; }
    public ObservableCollection<int> AvailableYears { get; }

    /// <summary>
    /// GoBack calls this from the first step. CanGoBack also reads it to enable Back there.
    /// </summary>
    public Action? OnCancelled { get; set; }
    /// <summary>
    /// Receives the id returned by the create command, and only after every category has been
    /// added.
    /// </summary>
    public Action<Guid>? OnBudgetCreated { get; set; }

    /// <summary>
    /// The configure-step rule for each method. History needs a spending result plus some income,
    /// template needs a template and a positive income, copy needs a source budget, and any other
    /// value is rejected.
    /// </summary>
    private bool ValidateConfigureStep()
    {
        return SelectedMethod switch
        {
            BudgetCreationMethod.Quick => true,
            BudgetCreationMethod.FromHistory => SpendingAnalysis is not null && HasIncomeData,
            BudgetCreationMethod.FromTemplate => SelectedTemplate is not null && MonthlyIncome > 0,
            BudgetCreationMethod.CopyExisting => SelectedBudgetToCopy is not null,
            _ => false
        };
    }

    /// <summary>
    /// True only for a completed analysis that found no categories. It is false while
    /// SpendingAnalysis is null.
    /// </summary>
    public bool HasNoSpendingData =>
        SpendingAnalysis is not null && SpendingAnalysis.Categories.Count == 0;

    /// <summary>
    /// On step 0 this cancels instead of moving, and every other step goes back by exactly one.
    /// </summary>
    [RelayCommand]
    private void GoBack()
    {
        if (IsFirstStep)
        {
            OnCancelled?.Invoke();
        }
        else
        {
            CurrentStep--;
        }
    }

    /// <summary>
    /// Rechecks CanGoNext, because a command can run even when the button state is stale.
    /// </summary>
    [RelayCommand]
    private async Task GoNextAsync()
    {
        if (!CanGoNext) return;

        // On the last step Next creates the budget and leaves the step unchanged.
        // CreateBudgetAsync reports failures through SetError.
        if (IsLastStep)
        {
            await CreateBudgetAsync();
            return;
        }

        // Handle step-specific logic before advancing
        if (CurrentStep == 0)
        {
            // Method selection - for quick method, auto-complete and go to finalize
            if (SelectedMethod == BudgetCreationMethod.Quick)
            {
                // Quick jumps from step 0 straight to finalize and skips configure and review.
                // CreateBudgetAsync then adds no categories for Quick.
                CurrentStep = 3; // Jump to finalize
                return;
            }
        }
        else if (CurrentStep == 1)
        {
            // Configure step - prepare review data
            await PrepareReviewStepAsync();
        }

        // Reached from step 0 for non-quick methods, after review data is prepared on step 1, and
        // from step 2, which carries the review items forward unchanged.
        CurrentStep++;
    }

    /// <summary>
    /// Runs in order: the spending query, then the income query, then smart allocation, then the AI
    /// calls. Each later phase reads what the earlier ones stored, so the order matters.
    /// </summary>
    [RelayCommand]
    private async Task AnalyzeHistoryAsync()
    {
        IsAnalyzing = true;
        ClearError();

        try
        {
            // Both queries use the same range, so spending and income cover the same months.
            var (startDate, endDate) = GetDateRange();

            var query = new GetSpendingByCategoryQuery(startDate, endDate);
            var result = await _mediator.Send(query);

            // Stored before the income phase so the later phases and HasNoSpendingData see the new
            // result.
            SpendingAnalysis = result;

            // Analyze income from transaction history
            IsAnalyzingIncome = true;
            // The income query has its own catch, so an income failure clears only IncomeAnalysis
            // and keeps the spending result.
            try
            {
                var incomeQuery = new GetIncomeAnalysisQuery(startDate, endDate);
                var incomeResult = await _mediator.Send(incomeQuery);

                IncomeAnalysis = incomeResult;

                // Auto-populate income fields if income detected
                if (IncomeAnalysis.HasSufficientData)
                {
                    UseDetectedIncome = true;

                    // Set manual income to detected average if manual is not already set
                    if (HistoryMonthlyIncome == 0)
                    {
                        // Filled only when the manual income is still zero, so a value the user
                        // typed is not overwritten.
                        HistoryMonthlyIncome = IncomeAnalysis.RecommendedBudgetableIncome;
                    }

                }
            }
            catch (Exception)
            {
                IncomeAnalysis = null;
            }
            finally
            {
                IsAnalyzingIncome = false;
            }

            // Calculate smart allocations based on spending + income
            if (SpendingAnalysis.Categories.Count > 0 && EffectiveIncome > 0)
            {
                // Allocation needs both categories and positive income. Any other case, or an
                // allocator exception, leaves SmartAllocation null, and review then falls back to
                // AI suggestions or priorities.
                try
                {
                    SmartAllocation = _smartAllocator.AllocateBudget(
                        EffectiveIncome,
                        SpendingAnalysis,
                        new SmartBudgetOptions());
                }
                catch (Exception)
                {
                    SmartAllocation = null;
                }
            }
            else
            {
                SmartAllocation = null;
            }

            // Get AI suggestions and insights
            if (UseAIEnhancement && IsAIAvailable && SpendingAnalysis.Categories.Count > 0)
            {
                IsAIProcessing = true;
                // Both AI calls are awaited one after the other. A failure in either clears both
                // results, so review never mixes new suggestions with missing insights.
                try
                {
                    // Run AI requests one after the other
                    AiSuggestions = await _aiBudgetService.GetBudgetSuggestionsAsync(
                        SpendingAnalysis,
                        monthlyIncome: EffectiveIncome > 0 ? EffectiveIncome : null);

                    SpendingInsights = await _aiBudgetService.GetSpendingInsightsAsync(SpendingAnalysis);

                }
                catch (Exception)
                {
                    AiSuggestions = null;
                    SpendingInsights = null;
                }
                finally
                {
                    IsAIProcessing = false;
                }
            }
            else
            {
                AiSuggestions = null;
                SpendingInsights = null;
            }

            // Notify UI that CanGoNext changed
            OnPropertyChanged(nameof(CanGoNext));
        }
        catch (Exception ex)
        {
            // Reached when the spending query itself throws. SpendingAnalysis then keeps whatever
            // value it had before the call.
            SetError($"Failed to analyze spending: {ex.Message}");
        }
        finally
        {
            IsAnalyzing = false;
        }
    }

    /// <summary>
    /// Returns without any message when no template is chosen or income is not positive.
    /// </summary>
    [RelayCommand]
    private async Task ApplyTemplateAsync()
    {
        if (SelectedTemplate is null || MonthlyIncome <= 0) return;

        IsLoading = true;
        ClearError();

        try
        {
            var result = await _templateService.ApplyTemplateAsync(
                SelectedTemplate.Id,
                MonthlyIncome);

            TemplateResult = result;
            // Raised explicitly because TemplateResult has no NotifyPropertyChangedFor attribute.
            OnPropertyChanged(nameof(CanGoNext));
        }
        catch (Exception ex)
        {
            SetError($"Failed to apply template: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Custom ranges take the DateTime part of each offset and ignore the offset. Preset ranges are
    /// computed from the local date.
    /// </summary>
    private (DateOnly startDate, DateOnly endDate) GetDateRange()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);

        if (SelectedDateRange == HistoryDateRange.Custom)
        {
            return (
                DateOnly.FromDateTime(CustomStartDate.DateTime),
                DateOnly.FromDateTime(CustomEndDate.DateTime)
            );
        }

        return CalculateHistoryDateRange(SelectedDateRange, today);
    }

    /// <summary>
    /// Calculates date range for historical analysis based on selected option
    /// </summary>
    public static (DateOnly startDate, DateOnly endDate) CalculateHistoryDateRange(HistoryDateRange range, DateOnly today)
    {
        // Any value other than 3 or 12 months, including Custom, falls back to 6. For today in
        // month M with 3 months, the end is the last day of M-1 and the start is the 1st of M-3,
        // which is exactly three whole months.
        var monthsToLookBack = range switch
        {
            HistoryDateRange.Last3Months => 3,
            HistoryDateRange.Last12Months => 12,
            _ => 6
        };

        // End date is last day of previous month (to avoid partial month data)
        var firstOfMonth = new DateOnly(today.Year, today.Month, 1);
        var endDate = firstOfMonth.AddDays(-1);

        // Start date is the first of the month N months before the current month
        var startDate = firstOfMonth.AddMonths(-monthsToLookBack);

        return (startDate, endDate);
    }

    /// <summary>
    /// Clears the items on every call, so going back to configure and forward again discards any
    /// review edits. Only the history branch has more than one source, tried in order: smart
    /// allocation, then AI suggestions, then category priorities.
    /// </summary>
    private async Task PrepareReviewStepAsync()
    {
        BudgetItems.Clear();

        switch (SelectedMethod)
        {
            case BudgetCreationMethod.FromHistory:
                if (SpendingAnalysis is not null)
                {

                    // Prefer Smart Allocator if it produced valid results (uses expense tiering)
                    if (SmartAllocation?.Success == true && SmartAllocation.Allocations.Count > 0)
                    {

                        // Items are ordered by tier, then priority, and the allocator's Savings
                        // entry with an empty category id is skipped.
                        foreach (var alloc in SmartAllocation.Allocations.OrderBy(a => a.Tier).ThenBy(a => a.PriorityOrder))
                        {
                            // Skip savings category - user can set savings goal separately
                            if (alloc.CategoryId == Guid.Empty && alloc.CategoryName == "Savings")
                                continue;

                            // Math.Round on a decimal rounds to whole units using banker's
                            // rounding, so 12.5 becomes 12 and 13.5 becomes 14. The suggested
                            // amount and the editable amount start equal.
                            BudgetItems.Add(new BudgetItemViewModel
                            {
                                CategoryId = alloc.CategoryId,
                                CategoryName = alloc.CategoryName,
                                GroupName = alloc.Tier.ToString(), // Tag-based grouping (Essential, Deferrable, etc.)
                                SuggestedAmount = Math.Round(alloc.AllocatedAmount),
                                Amount = Math.Round(alloc.AllocatedAmount),
                                MonthlyAverage = alloc.HistoricalAverage,
                                IsSelected = true,
                                AiAdjustmentReason = alloc.AdjustmentReason,
                                PriorityLevel = (int)alloc.Tier,
                                IsHighSpendingAlert = alloc.IsReducedFromHistory
                            });
                        }
                    }
                    // Fallback to AI suggestions if smart allocator didn't succeed
                    else if (UseAIEnhancement && AiSuggestions is not null && AiSuggestions.Success && AiSuggestions.Suggestions.Count > 0)
                    {

                        // Used only while AI enhancement is still on. Suggestions with an empty
                        // category id are dropped, because they cannot be tied to a category.
                        foreach (var suggestion in AiSuggestions.Suggestions.Where(s => s.CategoryId != Guid.Empty))
                        {
                            BudgetItems.Add(new BudgetItemViewModel
                            {
                                CategoryId = suggestion.CategoryId,
                                CategoryName = suggestion.CategoryName,
                                SuggestedAmount = Math.Round(suggestion.SuggestedAmount),
                                Amount = Math.Round(suggestion.SuggestedAmount),
                                MonthlyAverage = suggestion.CurrentAverage,
                                IsSelected = true,
                                AiAdjustmentReason = suggestion.AdjustmentReason,
                                PriorityLevel = suggestion.PriorityLevel,
                                IsHighSpendingAlert = suggestion.IsHighSpendingAlert,
                                PotentialSavings = suggestion.PotentialSavings
                            });
                        }
                    }
                    else
                    {

                        // Determine priority for each category
                        foreach (var category in SpendingAnalysis.Categories)
                        {
                            // The last fallback. It uses the analysis's own suggested budget and
                            // groups each category by the tier the priority service gives for its
                            // name.
                            var priority = _priorityService.GetPriority(category.CategoryName);

                            BudgetItems.Add(new BudgetItemViewModel
                            {
                                CategoryId = category.CategoryId,
                                CategoryName = category.CategoryName,
                                GroupName = priority.Tier.ToString(), // Tag-based grouping
                                SuggestedAmount = Math.Round(category.SuggestedBudget),
                                Amount = Math.Round(category.SuggestedBudget),
                                MonthlyAverage = category.MonthlyAverage,
                                IsSelected = true,
                                PriorityLevel = (int)priority.Tier
                            });
                        }
                    }
                }
                break;

            case BudgetCreationMethod.FromTemplate:
                if (TemplateResult is not null)
                {
                    // Only include categories that are matched (have valid category IDs)
                    foreach (var item in TemplateResult.Items.Where(i => i.IsMatched))
                    {
                        // Unmatched template rows are filtered out above, so MatchedCategoryId is
                        // expected to have a value here. The name falls back to the template
                        // pattern.
                        BudgetItems.Add(new BudgetItemViewModel
                        {
                            CategoryId = item.MatchedCategoryId!.Value,
                            CategoryName = item.MatchedCategoryName ?? item.CategoryPattern,
                            SuggestedAmount = Math.Round(item.Amount),
                            Amount = Math.Round(item.Amount),
                            GroupName = item.GroupName,
                            IsSelected = true
                        });
                    }
                }
                break;

            case BudgetCreationMethod.CopyExisting:
                if (SelectedBudgetToCopy is not null)
                {
                    foreach (var category in SelectedBudgetToCopy.Categories)
                    {
                        // Copies only the category ids, names and rounded amounts. Group, priority
                        // and average are left unset.
                        BudgetItems.Add(new BudgetItemViewModel
                        {
                            CategoryId = category.CategoryId,
                            CategoryName = category.CategoryName,
                            SuggestedAmount = Math.Round(category.Amount),
                            Amount = Math.Round(category.Amount),
                            IsSelected = true
                        });
                    }
                }
                break;
        }

        // Recomputed once the items are rebuilt, so the review step opens with a correct total.
        UpdateTotalBudgeted();
    }

    /// <summary>
    /// Public so the review UI can call it after an item's amount or selection changes. Unselected
    /// items add nothing.
    /// </summary>
    public void UpdateTotalBudgeted()
    {
        TotalBudgeted = BudgetItems
            .Where(i => i.IsSelected)
            .Sum(i => i.Amount);
    }

    /// <summary>
    /// The budget is created first because each category command needs its id. If a later command
    /// fails, the budget keeps the categories added so far, SetError is shown and OnBudgetCreated
    /// is not called.
    /// </summary>
    private async Task CreateBudgetAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Step 1: Create the budget
            var request = new CreateBudgetRequest
            {
                Name = BudgetName,
                Year = SelectedYear,
                Description = Description,
                CopyFromBudgetId = null,
                CopyRollover = false
            };

            var budgetId = await _mediator.Send(new CreateBudgetCommand(request));

            // Step 2: Add categories if not using Quick method
            if (SelectedMethod != BudgetCreationMethod.Quick)
            {
                // Skips unselected items and items whose amount is zero or negative. A Quick
                // budget is created with no categories.
                var selectedItems = BudgetItems.Where(i => i.IsSelected && i.Amount > 0).ToList();

                foreach (var item in selectedItems)
                {
                    // Every category gets the same defaults: no rollover, an alert at 80 percent
                    // and an alert on exceeding.
                    var categoryRequest = new AddBudgetCategoryRequest
                    {
                        BudgetId = budgetId,
                        CategoryId = item.CategoryId,
                        CategoryName = item.CategoryName,
                        Amount = item.Amount,
                        AllowRollover = false,
                        AlertThresholdPercent = 80,
                        AlertOnExceed = true
                    };

                    // Sent one at a time in review order, so a failure stops the remaining
                    // categories.
                    await _mediator.Send(new AddBudgetCategoryCommand(categoryRequest));
                }
            }

            OnBudgetCreated?.Invoke(budgetId);
        }
        catch (Exception ex)
        {
            SetError($"Failed to create budget: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
