/*
 * Maps view names and view-model types to view-model instances and keeps back and forward history
 * and a per-type cache of the instances it creates. NavigateTo resolves each type in its own
 * dependency-injection scope, caches it, calls the lifecycle hooks and raises Navigated. GoBack
 * and GoForward move existing instances between the two stacks and never consult the cache. The
 * file-management service's import flag blocks all three navigation paths, and its FileClosed
 * event wipes history, cache and scopes. Eviction disposes a cached instance and its scope and
 * purges it from both stacks and from CurrentViewModel.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Amazon;
using RenlaRa.Desktop.ViewModels.Marketplace;
using RenlaRa.Desktop.ViewModels.Attachments;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Budgets;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Desktop.ViewModels.Chat;
using RenlaRa.Desktop.ViewModels.Dashboard;
using RenlaRa.Desktop.ViewModels.Import;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Desktop.ViewModels.Investments;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Desktop.ViewModels.Mileage;
using RenlaRa.Desktop.ViewModels.Customers;
using RenlaRa.Desktop.ViewModels.Bills;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Desktop.ViewModels.Services;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.ViewModels.Subscriptions;
using RenlaRa.Desktop.ViewModels.Tools;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.ViewModels.Vendors;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Navigation service with back/forward history and ViewModel resolution.
/// </summary>
public class NavigationService : INavigationService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IFileManagementService _fileManagementService;
    private readonly ILogger<NavigationService> _logger;
    /// <summary>
    /// Back history, with the most recent view on top; NavigateTo and GoForward push the outgoing
    /// view here and GoBack pops from it.
    /// </summary>
    private readonly Stack<ViewModelBase> _navigationStack = new();
    /// <summary>
    /// Views left by GoBack, with the most recent on top; any NavigateTo that has a current view
    /// empties it.
    /// </summary>
    private readonly Stack<ViewModelBase> _forwardStack = new();
    /// <summary>
    /// Keys are matched exactly and case-sensitively by the default string comparer, and several
    /// aliases may point at one type.
    /// </summary>
    private readonly Dictionary<string, Type> _viewNameMappings = new();
    /// <summary>
    /// Read only by GetDisplayName; types absent here get a name derived from the type name.
    /// </summary>
    private readonly Dictionary<Type, string> _displayNameMappings = new();
    /// <summary>
    /// Holds one instance per type, and NavigateTo adds every instance it resolves, so revisiting a
    /// type reuses the same object until it is evicted or the file closes.
    /// </summary>
    private readonly Dictionary<Type, ViewModelBase> _viewModelCache = new();
    /// <summary>
    /// Keyed by the view-model instance, and each scope is disposed when its instance is evicted or
    /// when the file closes.
    /// </summary>
    private readonly Dictionary<ViewModelBase, IServiceScope> _viewModelScopes = new(); // Track scopes for cached ViewModels
    /// <summary>
    /// GetActiveChildView scans each list in order, so the first child that qualifies wins.
    /// </summary>
    private readonly Dictionary<Type, List<Type>> _parentChildMappings = new(); // Parent → Child ViewModel mappings
    private readonly Dictionary<Type, Type> _lastActiveChildView = new(); // Track last active child for parent navigation

    /// <summary>
    /// Null before the first navigation, after a file closes, and after the current instance is
    /// evicted from the cache.
    /// </summary>
    public ViewModelBase? CurrentViewModel { get; private set; }

    /// <summary>
    /// Even with history present this is false while an import runs, and GoBack checks it before
    /// doing anything.
    /// </summary>
    public bool CanGoBack => _navigationStack.Count > 0 && !_fileManagementService.IsImportInProgress;

    public bool CanGoForward => _forwardStack.Count > 0 && !_fileManagementService.IsImportInProgress;

    /// <summary>
    /// Mirrors the import flag; NavigationLockChanged tells listeners when to read it again.
    /// </summary>
    public bool IsNavigationLocked => _fileManagementService.IsImportInProgress;

    public IReadOnlyList<Type> BreadcrumbTrail
    {
        get
        {
            // Stack.ToArray returns the top first, so walking it backwards yields oldest to
            // newest; pushes A then B with current C give [A, B, C].
            var trail = new List<Type>();
            var stackItems = _navigationStack.ToArray();
            for (int i = stackItems.Length - 1; i >= 0; i--)
            {
                trail.Add(stackItems[i].GetType());
            }
            if (CurrentViewModel != null)
            {
                trail.Add(CurrentViewModel.GetType());
            }
            return trail;
        }
    }

    /// <summary>
    /// Looks up the explicit breadcrumb label first and otherwise derives a label from the CLR type
    /// name.
    /// </summary>
    public string GetDisplayName(Type viewModelType)
    {
        if (_displayNameMappings.TryGetValue(viewModelType, out var displayName))
        {
            return displayName;
        }

        // Fallback: convert type name to readable format
        var name = viewModelType.Name;
        // The suffix check is case-sensitive, and names without the suffix come back unchanged,
        // with no spaces inserted.
        if (name.EndsWith("ViewModel"))
        {
            // Drops the last nine characters, the length of "ViewModel", so
            // InvestmentTransactionsViewModel, which has no explicit label, becomes
            // "InvestmentTransactions".
            name = name[..^9];
        }
        return name;
    }

    /// <summary>
    /// Raised after CurrentViewModel changes and carries the type actually shown, which may be a
    /// redirected child type.
    /// </summary>
    public event EventHandler<NavigationEventArgs>? Navigated;
    public event EventHandler<EventArgs>? NavigationLockChanged;
    /// <summary>
    /// Raised only by ClearAllCaches, after every cached instance has been evicted.
    /// </summary>
    public event EventHandler? ViewCacheShouldClear;

    /// <summary>
    /// The service keeps its own history and cache, so a single instance has to serve every
    /// navigation call to share them.
    /// </summary>
    public NavigationService(
        IServiceScopeFactory scopeFactory,
        IFileManagementService fileManagementService,
        ILogger<NavigationService> logger)
    {
        _scopeFactory = scopeFactory;
        _fileManagementService = fileManagementService;
        _logger = logger;

        // The lookup tables are filled before the event subscriptions, so they are complete before
        // any callback can run.
        InitializeViewMappings();

        // Subscribe to file closure to clear navigation history
        _fileManagementService.FileClosed += OnFileClosed;

        // Forward import state changes to UI
        _fileManagementService.ImportStateChanged += (_, _) =>
        {
            // The event arguments are ignored; listeners re-read IsNavigationLocked, CanGoBack and
            // CanGoForward.
            NavigationLockChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Resets the service to its starting state when the file closes: empty history, empty cache,
    /// no current view.
    /// </summary>
    private void OnFileClosed(object? sender, EventArgs e)
    {
        _navigationStack.Clear();
        _forwardStack.Clear();
        
        // Clear ViewModel cache - ViewModels from closed file must not be reused
        _viewModelCache.Clear();
        // Disposing each scope releases the services resolved for its view model; the instances
        // themselves are only dropped from the cache here.
        foreach (var scope in _viewModelScopes.Values)
        {
            scope.Dispose();
        }
        _viewModelScopes.Clear();
        
        // No Navigated event is raised here, so CurrentViewModel simply reads null afterwards.
        CurrentViewModel = null;
    }

    /// <summary>
    /// Fills the string-to-type table used by NavigateTo(string), the parent-to-child table used
    /// for redirection, and then the breadcrumb labels.
    /// </summary>
    private void InitializeViewMappings()
    {
        // Report export aliases - map export view names to their ViewModels
        _viewNameMappings["Reports"] = typeof(ReportGalleryViewModel);
        _viewNameMappings["SpendingByCategoryReport"] = typeof(SpendingByCategoryReportViewModel);
        _viewNameMappings["SpendingByPayeeReport"] = typeof(SpendingByPayeeReportViewModel);
        _viewNameMappings["SpendingTrendsReport"] = typeof(SpendingTrendsReportViewModel);
        _viewNameMappings["TaxSummaryReport"] = typeof(TaxSummaryReportViewModel);
        _viewNameMappings["IncomeVsExpenseReport"] = typeof(IncomeVsExpenseReportViewModel);
        _viewNameMappings["CashFlowReport"] = typeof(CashFlowReportViewModel);
        _viewNameMappings["NetWorthReport"] = typeof(NetWorthReportViewModel);
        _viewNameMappings["ScheduleCReport"] = typeof(ScheduleCReportViewModel);
        _viewNameMappings["ProfitLossReport"] = typeof(ProfitLossReportViewModel);
        _viewNameMappings["ProfitLossComparisonReport"] = typeof(ProfitLossComparisonViewModel);
        _viewNameMappings["BalanceSheetReport"] = typeof(BalanceSheetReportViewModel);
        _viewNameMappings["Report1099Summary"] = typeof(Report1099SummaryViewModel);

        // New Reports
        _viewNameMappings["BudgetVsActualReport"] = typeof(BudgetVsActualReportViewModel);
        _viewNameMappings["LoanSummaryReport"] = typeof(LoanSummaryReportViewModel);
        // Two keys resolve to the same type, so both names share one cached instance.
        _viewNameMappings["MortgageDetailReport"] = typeof(LoanDetailReportViewModel);
        _viewNameMappings["LoanDetailReport"] = typeof(LoanDetailReportViewModel);
        _viewNameMappings["LoanPayoffProjectionReport"] = typeof(LoanPayoffProjectionReportViewModel);
        _viewNameMappings["CreditCardSummaryReport"] = typeof(CreditCardSummaryReportViewModel);
        _viewNameMappings["AssetSummaryReport"] = typeof(AssetSummaryReportViewModel);
        _viewNameMappings["InvestmentPortfolioReport"] = typeof(InvestmentPortfolioReportViewModel);
        _viewNameMappings["AssetAllocationReport"] = typeof(AssetAllocationReportViewModel);

        // Loan Center
        _viewNameMappings["Loans"] = typeof(LoanCenterViewModel);
        // Aliases such as "Loans" and "LoanCenter" resolve to the same type, and therefore the
        // same cache entry.
        _viewNameMappings["LoanCenter"] = typeof(LoanCenterViewModel);

        // Financial Management
        _viewNameMappings["Scheduled"] = typeof(ScheduledTransactionsViewModel);
        _viewNameMappings["Subscriptions"] = typeof(SubscriptionListViewModel);
        _viewNameMappings["Bills"] = typeof(BillRemindersViewModel);
        _viewNameMappings["AnnualBudget"] = typeof(AnnualBudgetViewModel);
        _viewNameMappings["Budget"] = typeof(AnnualBudgetViewModel);

        // Business Tools
        _viewNameMappings["MileageLog"] = typeof(MileageLogViewModel);
        _viewNameMappings["Mileage"] = typeof(MileageLogViewModel);

        // Business Management
        _viewNameMappings["Customers"] = typeof(CustomersViewModel);
        _viewNameMappings["Services"] = typeof(ServicesViewModel);
        _viewNameMappings["Invoices"] = typeof(InvoicesViewModel);
        _viewNameMappings["InvoiceEditor"] = typeof(InvoiceEditorViewModel);
        _viewNameMappings["CreateInvoice"] = typeof(InvoiceEditorViewModel);
        _viewNameMappings["InvoiceDetail"] = typeof(InvoiceDetailViewModel);
        _viewNameMappings["RecurringInvoices"] = typeof(RecurringInvoicesViewModel);
        _viewNameMappings["RecurringInvoiceEditor"] = typeof(RecurringInvoiceEditorViewModel);
        _viewNameMappings["CreateRecurringInvoice"] = typeof(RecurringInvoiceEditorViewModel);
        _viewNameMappings["GeneratedInvoices"] = typeof(GeneratedInvoicesViewModel);
        _viewNameMappings["ARAgingReport"] = typeof(ARAgingReportViewModel);
        _viewNameMappings["InvoicePaymentsReport"] = typeof(InvoicePaymentsReportViewModel);
        _viewNameMappings["Attachments"] = typeof(AttachmentManagerViewModel);
        _viewNameMappings["AttachmentManager"] = typeof(AttachmentManagerViewModel);

        // Vendors (1099)
        _viewNameMappings["Vendors"] = typeof(VendorsViewModel);
        // This key was already set above to the same type; the indexer overwrites it, so the entry
        // stays the same.
        _viewNameMappings["Report1099Summary"] = typeof(Report1099SummaryViewModel);
        _viewNameMappings["1099Report"] = typeof(Report1099SummaryViewModel);

        // Investments
        _viewNameMappings["Investments"] = typeof(InvestmentShellViewModel);
        _viewNameMappings["Holdings"] = typeof(InvestmentShellViewModel);
        _viewNameMappings["InvestmentTransactions"] = typeof(InvestmentTransactionsViewModel);

        // Banking
        _viewNameMappings["Banking"] = typeof(BankingCenterViewModel);
        _viewNameMappings["BankingCenter"] = typeof(BankingCenterViewModel);

        // Reconciliation
        _viewNameMappings["Reconciliation"] = typeof(ReconciliationViewModel);
        _viewNameMappings["Reconcile"] = typeof(ReconciliationViewModel);

        // Import
        _viewNameMappings["Import"] = typeof(ImportWizardViewModel);
        _viewNameMappings["ImportWizard"] = typeof(ImportWizardViewModel);

        // QBO Migration Wizard
        _viewNameMappings["QboMigration"] = typeof(QboMigrationWizardViewModel);
        _viewNameMappings["QboMigrationWizard"] = typeof(QboMigrationWizardViewModel);

        // Transactions
        _viewNameMappings["Transactions"] = typeof(TransactionListViewModel);
        _viewNameMappings["TransactionList"] = typeof(TransactionListViewModel);

        // Accounts
        _viewNameMappings["Accounts"] = typeof(AccountListViewModel);
        _viewNameMappings["AccountList"] = typeof(AccountListViewModel);

        // Categories
        _viewNameMappings["Categories"] = typeof(CategoryManagerViewModel);
        _viewNameMappings["CategoryManager"] = typeof(CategoryManagerViewModel);

        // Marketplace
        _viewNameMappings["Marketplace"] = typeof(MarketplaceDashboardViewModel);
        _viewNameMappings["SettlementDetail"] = typeof(SettlementDetailViewModel);
        _viewNameMappings["MarketplaceProfitability"] = typeof(MarketplaceProfitabilityViewModel);
        _viewNameMappings["MarketplaceFeeTrends"] = typeof(MarketplaceFeeTrendsReportViewModel);
        _viewNameMappings["MarketplaceMonthlyComparison"] = typeof(MarketplaceMonthlyComparisonReportViewModel);
        _viewNameMappings["MarketplaceProductProfit"] = typeof(MarketplaceProductProfitReportViewModel);

        // Tools
        _viewNameMappings["RecategorizeAll"] = typeof(RecategorizationToolViewModel);
        // A key containing a hyphen works because lookup is a plain string match, but callers must
        // pass exactly this spelling.
        _viewNameMappings["Re-Categorize"] = typeof(RecategorizationToolViewModel);

        // Parent-Child ViewModel Mappings (child views that parent should navigate to)
        _parentChildMappings[typeof(BankingCenterViewModel)] = new List<Type>
        {
            typeof(ImportWizardViewModel),
            typeof(QboMigrationWizardViewModel)
        };

        // Invoices module parent-child mappings
        _parentChildMappings[typeof(InvoicesViewModel)] = new List<Type>
        {
            typeof(InvoiceEditorViewModel)
        };

        // Build display name mappings for breadcrumbs
        BuildDisplayNameMappings();
    }

    /// <summary>
    /// Labels are keyed by type, independently of the string aliases, and a type can have a label
    /// without being reachable by name.
    /// </summary>
    private void BuildDisplayNameMappings()
    {
        _displayNameMappings[typeof(DashboardViewModel)] = "Dashboard";
        _displayNameMappings[typeof(AccountListViewModel)] = "Accounts";
        _displayNameMappings[typeof(TransactionListViewModel)] = "Transactions";
        _displayNameMappings[typeof(BankingCenterViewModel)] = "Banking";
        _displayNameMappings[typeof(ReconciliationViewModel)] = "Reconciliation";
        // "Reconcile" as a view name resolves to ReconciliationViewModel, while this label belongs
        // to ReconciliationCenterViewModel, a different type.
        _displayNameMappings[typeof(ReconciliationCenterViewModel)] = "Reconcile";
        _displayNameMappings[typeof(CategoryManagerViewModel)] = "Categories";
        _displayNameMappings[typeof(ReportGalleryViewModel)] = "Reports";
        _displayNameMappings[typeof(LoanCenterViewModel)] = "Loans";
        _displayNameMappings[typeof(SettingsShellViewModel)] = "Settings";
        _displayNameMappings[typeof(AIAssistantViewModel)] = "AI Assistant";
        _displayNameMappings[typeof(RecategorizationToolViewModel)] = "Re-Categorize";

        // Financial Management
        _displayNameMappings[typeof(AnnualBudgetViewModel)] = "Budget";
        _displayNameMappings[typeof(ScheduledTransactionsViewModel)] = "Scheduled";
        _displayNameMappings[typeof(SubscriptionListViewModel)] = "Subscriptions";
        _displayNameMappings[typeof(BillRemindersViewModel)] = "Bills";

        // Business Management
        _displayNameMappings[typeof(CustomersViewModel)] = "Customers";
        _displayNameMappings[typeof(VendorsViewModel)] = "Vendors";
        _displayNameMappings[typeof(PayeesViewModel)] = "Payees";
        _displayNameMappings[typeof(ServicesViewModel)] = "Services";
        _displayNameMappings[typeof(InvoicesViewModel)] = "Invoices";
        _displayNameMappings[typeof(InvoiceEditorViewModel)] = "Invoice Editor";
        _displayNameMappings[typeof(InvoiceDetailViewModel)] = "Invoice Detail";
        _displayNameMappings[typeof(RecurringInvoicesViewModel)] = "Recurring Invoices";

        // Investments
        _displayNameMappings[typeof(InvestmentShellViewModel)] = "Investments";

        // Mileage
        _displayNameMappings[typeof(MileageLogViewModel)] = "Mileage";

        // Import & Migration
        _displayNameMappings[typeof(ImportWizardViewModel)] = "Import";
        _displayNameMappings[typeof(QboMigrationWizardViewModel)] = "QBO Migration";

        // Amazon
        _displayNameMappings[typeof(AmazonSyncViewModel)] = "Amazon";

        // Marketplace
        _displayNameMappings[typeof(MarketplaceDashboardViewModel)] = "Marketplace";
        _displayNameMappings[typeof(SettlementDetailViewModel)] = "Settlement Detail";
        _displayNameMappings[typeof(MarketplaceProfitabilityViewModel)] = "Marketplace Profitability";
        _displayNameMappings[typeof(MarketplaceFeeTrendsReportViewModel)] = "Fee Trends";
        _displayNameMappings[typeof(MarketplaceMonthlyComparisonReportViewModel)] = "Monthly Comparison";
        _displayNameMappings[typeof(MarketplaceProductProfitReportViewModel)] = "Product Profitability";

        // Reports
        _displayNameMappings[typeof(SpendingByCategoryReportViewModel)] = "Spending by Category";
        _displayNameMappings[typeof(SpendingByPayeeReportViewModel)] = "Spending by Payee";
        _displayNameMappings[typeof(SpendingTrendsReportViewModel)] = "Spending Trends";
        _displayNameMappings[typeof(TaxSummaryReportViewModel)] = "Tax Summary";
        _displayNameMappings[typeof(IncomeVsExpenseReportViewModel)] = "Income vs Expense";
        _displayNameMappings[typeof(CashFlowReportViewModel)] = "Cash Flow";
        _displayNameMappings[typeof(NetWorthReportViewModel)] = "Net Worth";
        _displayNameMappings[typeof(ScheduleCReportViewModel)] = "Schedule C";
        _displayNameMappings[typeof(ProfitLossReportViewModel)] = "Profit & Loss";
        _displayNameMappings[typeof(ProfitLossComparisonViewModel)] = "P&L Comparison";
        _displayNameMappings[typeof(BalanceSheetReportViewModel)] = "Balance Sheet";
        _displayNameMappings[typeof(Report1099SummaryViewModel)] = "1099 Summary";

        // New Reports
        _displayNameMappings[typeof(BudgetVsActualReportViewModel)] = "Budget vs Actual";
        _displayNameMappings[typeof(LoanSummaryReportViewModel)] = "Loan Summary";
        _displayNameMappings[typeof(LoanDetailReportViewModel)] = "Loan Detail";
        _displayNameMappings[typeof(LoanPayoffProjectionReportViewModel)] = "Loan Payoff";
        _displayNameMappings[typeof(CreditCardSummaryReportViewModel)] = "Credit Card Summary";
        _displayNameMappings[typeof(AssetSummaryReportViewModel)] = "Asset Summary";
        _displayNameMappings[typeof(InvestmentPortfolioReportViewModel)] = "Investment Portfolio";
        _displayNameMappings[typeof(AssetAllocationReportViewModel)] = "Asset Allocation";

        // Invoicing Reports
        _displayNameMappings[typeof(ARAgingReportViewModel)] = "A/R Aging";
        _displayNameMappings[typeof(InvoicePaymentsReportViewModel)] = "Invoice Payments";
    }

    /// <summary>
    /// Generic convenience that funnels into the Type overload, so every rule there applies.
    /// </summary>
    public void NavigateTo<TViewModel>(object? parameter = null) where TViewModel : ViewModelBase
    {
        NavigateTo(typeof(TViewModel), parameter);
    }

    /// <summary>
    /// Unknown names throw instead of failing silently, even while an import is running, because
    /// the lookup comes before the import check.
    /// </summary>
    public void NavigateTo(string viewName, object? parameter = null)
    {
        if (_viewNameMappings.TryGetValue(viewName, out var viewType))
        {
            NavigateTo(viewType, parameter);
        }
        else
        {
            // The lookup is exact, so a name that differs only in case also ends up here.
            throw new ArgumentException($"Unknown view name: {viewName}", nameof(viewName));
        }
    }

    /// <summary>
    /// Runs the full navigation sequence: lock check, validation, same-view skip, child
    /// redirection, history update, cache lookup or creation, lifecycle hooks, and the Navigated
    /// event.
    /// </summary>
    public void NavigateTo(Type viewModelType, object? parameter = null)
    {
        // Block navigation during import
        if (_fileManagementService.IsImportInProgress)
        {
            // Returns without any exception or event, so callers cannot tell from this method that
            // the request was dropped.
            _logger.LogDebug("Navigation blocked - import in progress");
            return;
        }

        // This check comes after the import check, so an invalid type passed during an import is
        // ignored rather than rejected.
        if (!typeof(ViewModelBase).IsAssignableFrom(viewModelType))
        {
            throw new ArgumentException($"Type {viewModelType.Name} must derive from ViewModelBase", nameof(viewModelType));
        }

        // Skip navigation if already on the target view (prevents flickering)
        if (CurrentViewModel?.GetType() == viewModelType && parameter == null)
        {
            // The check uses the requested type before child redirection, and any non-null
            // parameter forces a navigation even to the current type.
            _logger.LogDebug("NavigateTo skipped - already on {ViewModelType}", viewModelType.Name);
            return;
        }

        // Smart child view redirection: if this is a parent view, navigate to active child
        var activeChildView = GetActiveChildView(viewModelType);
        if (activeChildView != null)
        {
            _logger.LogInformation("Redirecting from {Parent} to active child view {Child}",
                viewModelType.Name, activeChildView.Name);
            // From here on the redirected type drives the cache lookup, the hooks and the
            // Navigated event.
            viewModelType = activeChildView;
        }

        _logger.LogDebug("NavigateTo: {ViewModelType}", viewModelType.Name);

        // Notify current view model of navigation away
        if (CurrentViewModel is INavigationAware currentAware)
        {
            _logger.LogDebug("Calling OnNavigatedFrom on {CurrentType}", CurrentViewModel.GetType().Name);
            // The outgoing view is notified before it is pushed and before the target is resolved.
            currentAware.OnNavigatedFrom();
        }

        // Push current to back stack (if not null)
        if (CurrentViewModel != null)
        {
            // Because instances are cached per type, the same object can sit in the back stack and
            // also become current again, for example after going A, B, then A.
            _navigationStack.Push(CurrentViewModel);
            // A new navigation invalidates forward history, but only when a current view existed
            // to push.
            _forwardStack.Clear(); // Clear forward history on new navigation
        }

        // Resolve or get from cache
        ViewModelBase viewModel;
        // Decides which lifecycle hook runs further down.
        bool isNewlyCreated = false;
        
        // A hit reuses the existing instance together with its existing scope, and no new scope is
        // created.
        if (_viewModelCache.TryGetValue(viewModelType, out var cached))
        {
            _logger.LogInformation("CACHE HIT: Found cached ViewModel {ViewModelType} (hash: {Hash})", viewModelType.Name, cached.GetHashCode());
            viewModel = cached;
        }
        else
        {
            _logger.LogInformation("CACHE MISS: Creating new ViewModel {ViewModelType}", viewModelType.Name);
            viewModel = ResolveNewViewModel(viewModelType);
            isNewlyCreated = true;
            _logger.LogDebug("Created new ViewModel {ViewModelType} (hash: {Hash})", viewModelType.Name, viewModel.GetHashCode());
        }
        
        // Every navigated instance is cached, whether or not it implements ICacheableViewModel.
        _viewModelCache[viewModelType] = viewModel;
        _logger.LogDebug("ViewModel cache now contains {Count} entries", _viewModelCache.Count);

        // Handle lifecycle callbacks based on whether this is cached or newly created
        if (!isNewlyCreated)
        {
            // Restored from cache - allow ViewModel to refresh data
            // If parameter is provided (e.g., mode change), call OnNavigatedTo to handle it
            if (parameter != null && viewModel is INavigationAware navAware)
            {
                _logger.LogDebug("Restored from cache WITH parameter, calling OnNavigatedTo");
                // A cached instance that receives a parameter is treated like a fresh arrival so
                // it can apply the parameter.
                navAware.OnNavigatedTo(parameter);
            }
            else if (viewModel is ICacheableViewModel cacheable)
            {
                _logger.LogDebug("Restored from cache, calling OnRestoredFromCache");
                // A cached instance without a parameter, or one with a parameter that is not
                // INavigationAware, gets OnRestoredFromCache, and one implementing neither
                // interface gets no call.
                cacheable.OnRestoredFromCache();
            }
        }
        else
        {
            // Newly created - normal navigation lifecycle
            _logger.LogDebug("New ViewModel, calling OnNavigatedTo");
            if (viewModel is INavigationAware navAware)
            {
                // New instances get OnNavigatedTo even when the parameter is null.
                navAware.OnNavigatedTo(parameter);
            }
        }

        // CurrentViewModel changes only after the hooks have run, so the hooks still see the old
        // value.
        CurrentViewModel = viewModel;
        _logger.LogDebug("Set CurrentViewModel to {ViewModelType} (hash: {Hash})", viewModelType.Name, viewModel.GetHashCode());

        // The parameter is passed through unchanged, including null.
        Navigated?.Invoke(this, new NavigationEventArgs(viewModelType, viewModel, parameter));
    }

    private ViewModelBase ResolveNewViewModel(Type viewModelType)
    {
        // Each view model gets its own scope, so its scoped dependencies live exactly as long as
        // the cached instance and are disposed along with it.
        var scope = _scopeFactory.CreateScope();
        var viewModel = scope.ServiceProvider.GetRequiredService(viewModelType) as ViewModelBase
            ?? throw new InvalidOperationException($"Could not resolve ViewModel of type {viewModelType.Name}");

        // Store scope for proper disposal later
        _viewModelScopes[viewModel] = scope;

        return viewModel;
    }

    private void DisposeViewModelScope(ViewModelBase viewModel)
    {
        // Does nothing for an instance without a tracked scope, and it leaves the cache and the
        // history stacks untouched.
        if (_viewModelScopes.TryGetValue(viewModel, out var scope))
        {
            scope.Dispose();
            _viewModelScopes.Remove(viewModel);
        }
    }

    /// <summary>
    /// Gets the active child view for a parent view with ShouldCache=true.
    /// Used for smart navigation redirection (e.g., navigating to Banking redirects to Import if still active).
    /// </summary>
    private Type? GetActiveChildView(Type parentViewModelType)
    {
        // Types not registered as parents never redirect.
        if (!_parentChildMappings.TryGetValue(parentViewModelType, out var childTypes))
        {
            return null;
        }

        // Check if any child has ShouldCache=true (actively processing)
        foreach (var childType in childTypes)
        {
            // A child counts only once it has been navigated to and is still cached; an uncached
            // child is skipped.
            if (_viewModelCache.TryGetValue(childType, out var childViewModel))
            {
                // ShouldCache is read fresh on each call, so redirection stops as soon as the
                // child reports false.
                if (childViewModel is ICacheableViewModel cacheable && cacheable.ShouldCache)
                {
                    _logger.LogDebug("Found active child view {ChildType} with ShouldCache=true", childType.Name);
                    return childType;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Tracks the last active child view for proper navigation state management.
    /// </summary>
    private void TrackChildViewForParent(Type childViewModelType)
    {
        // Find parent type for this child
        foreach (var mapping in _parentChildMappings)
        {
            // A child listed under several parents is recorded only for the first parent found in
            // dictionary enumeration order.
            if (mapping.Value.Contains(childViewModelType))
            {
                _lastActiveChildView[mapping.Key] = childViewModelType;
                _logger.LogDebug("Tracked {Child} as last active child of {Parent}",
                    childViewModelType.Name, mapping.Key.Name);
                break;
            }
        }
    }

    public void GoBack()
    {
        // Blocked both by empty history and by a running import.
        if (!CanGoBack) return;

        // The popped instance is reused as is, never resolved again or looked up in the cache.
        var previous = _navigationStack.Pop();
        
        // Notify current of navigation away
        if (CurrentViewModel is INavigationAware currentAware)
        {
            currentAware.OnNavigatedFrom();
        }

        if (CurrentViewModel != null)
        {
            _forwardStack.Push(CurrentViewModel);
        }
        CurrentViewModel = previous;

        // Notify restored view model
        if (previous is INavigationAware previousAware)
        {
            // Restored views always get OnNavigatedTo with null, never OnRestoredFromCache,
            // whatever their cached state.
            previousAware.OnNavigatedTo(null);
        }

        // The event type comes from the instance itself, because no requested type exists here.
        Navigated?.Invoke(this, new NavigationEventArgs(previous.GetType(), previous, null));
    }

    public void GoForward()
    {
        // Blocked both by an empty forward stack and by a running import.
        if (!CanGoForward) return;

        var next = _forwardStack.Pop();
        
        // Notify current of navigation away
        if (CurrentViewModel is INavigationAware currentAware)
        {
            currentAware.OnNavigatedFrom();
        }

        if (CurrentViewModel != null)
        {
            // Going forward pushes onto the back stack but leaves the remaining forward history in
            // place.
            _navigationStack.Push(CurrentViewModel);
        }
        CurrentViewModel = next;

        // Notify restored view model
        if (next is INavigationAware nextAware)
        {
            // Mirrors GoBack: the view reached gets OnNavigatedTo with null.
            nextAware.OnNavigatedTo(null);
        }

        Navigated?.Invoke(this, new NavigationEventArgs(next.GetType(), next, null));
    }

    public void ClearCache<TViewModel>() where TViewModel : ViewModelBase
    {
        // Evicts one type; does nothing if that type is not cached.
        EvictFromCache(typeof(TViewModel));
    }

    public void ClearAllCaches()
    {
        // The keys are copied to a list first, because EvictFromCache removes entries and changing
        // a Dictionary while enumerating it throws. Afterwards ViewCacheShouldClear is raised
        // once.
        foreach (var viewModelType in _viewModelCache.Keys.ToList())
        {
            EvictFromCache(viewModelType);
        }

        // Notify views to clear their cached UI controls
        ViewCacheShouldClear?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Evicts a ViewModel from cache and disposes it properly.
    /// Ensures that cleanup code (CTS disposal, event unsubscription) runs correctly.
    /// </summary>
    private void EvictFromCache(Type viewModelType)
    {
        // Uncached types are ignored, so calling this twice is harmless.
        if (_viewModelCache.TryGetValue(viewModelType, out var viewModel))
        {
            // Dispose scope first (if exists)
            if (_viewModelScopes.TryGetValue(viewModel, out var scope))
            {
                // The scope is disposed before the view model's own Dispose, so scoped
                // dependencies are released first.
                scope.Dispose();
                _viewModelScopes.Remove(viewModel);
            }
            // Only instances implementing IDisposable get their own Dispose call.
            if (viewModel is IDisposable disposable)
            {
                disposable.Dispose();
            }
            // The next NavigateTo for this type misses the cache and resolves a new instance in a
            // new scope.
            _viewModelCache.Remove(viewModelType);

            // A disposed ViewModel must not be restored by back/forward or kept as current.
            RemoveFromStack(_navigationStack, viewModel);
            // Every reference to the evicted instance is removed from both stacks, so GoBack or
            // GoForward can never bring it back.
            RemoveFromStack(_forwardStack, viewModel);
            // Reference equality avoids any Equals override on the view model; current becomes
            // null without a Navigated event.
            if (ReferenceEquals(CurrentViewModel, viewModel))
            {
                CurrentViewModel = null;
            }
        }
    }

    /// <summary>
    /// Removes every occurrence of the instance by reference and keeps the order of everything
    /// else.
    /// </summary>
    private static void RemoveFromStack(Stack<ViewModelBase> stack, ViewModelBase viewModel)
    {
        // Enumeration yields the top first, so the kept items are pushed back in reverse order.
        var kept = stack.Where(vm => !ReferenceEquals(vm, viewModel)).ToArray();
        // The stack is rebuilt in place, so fields holding this stack object stay valid.
        stack.Clear();
        // Walking backwards restores the order: with X, Y, Z pushed and Y removed, kept is [Z, X],
        // so X is pushed and then Z, leaving Z on top again.
        for (int i = kept.Length - 1; i >= 0; i--)
        {
            stack.Push(kept[i]);
        }
    }
}
