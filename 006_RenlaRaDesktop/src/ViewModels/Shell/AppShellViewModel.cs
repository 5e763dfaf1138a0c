using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FluentIcons.Common;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Setup;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.Licensing.Services;

namespace RenlaRa.Desktop.ViewModels.Shell;

/// <summary>
/// ViewModel for the application shell (main window).
/// </summary>
public partial class AppShellViewModel : ViewModelBase, IRecipient<Marketplace.MarketplaceBadgeChangedMessage>
{
    #region Private Fields

    private readonly INavigationService _navigationService;
    private readonly IViewModeService _viewModeService;
    private readonly IFileManagementService _fileManagementService;
    private readonly IDesktopSettingsService _desktopSettingsService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IChatAISettingsProvider? _aiSettingsProvider;
    private readonly ILocalLlamaService? _localLlamaService;
    private readonly IPdfExtractionClient? _pdfExtractionClient;
    private readonly IAICategorizationProvider? _xgboostProvider;
    private readonly IModelDownloadService? _modelDownloadService;
    private readonly IMediator? _mediator;
    private readonly IHardwareDetectionService? _hardwareDetectionService;
    private readonly IPdfServiceManager? _pdfServiceManager;
    private readonly ILogger<AppShellViewModel>? _logger;
    private readonly Func<SetupWizardViewModel>? _setupWizardFactory;
    private readonly IUserGuideService? _userGuideService;
    private readonly IDocSearchService? _docSearchService;
    private readonly IFeatureGateService? _featureGateService;
    private readonly RenlaRa.Application.Common.Interfaces.IUserPreferencesService? _userPreferencesService;

    #endregion

    #region Setup Wizard Properties

    [ObservableProperty]
    public partial bool IsSetupWizardVisible { get; set; }

    [ObservableProperty]
    public partial SetupWizardViewModel? SetupWizardViewModel { get; set; }

    /// <summary>
    /// Indicates whether the setup wizard should be shown on app startup.
    /// </summary>
    public bool ShouldShowSetupWizard { get; set; }

    #endregion

    #region Sidebar Properties

    [ObservableProperty]
    private bool _isSidebarExpanded = true;

    [ObservableProperty]
    private double _sidebarWidth = 240;

    public ObservableCollection<NavigationItemViewModel> NavigationItems { get; } = [];
    public ObservableCollection<NavigationItemViewModel> FooterNavigationItems { get; } = [];

    /// <summary>
    /// Sidebar account balances displayed below navigation items.
    /// </summary>
    public ObservableCollection<SidebarAccountItem> SidebarAccounts { get; } = [];

    #endregion

    #region Content Area Properties

    [ObservableProperty]
    public partial ViewModelBase? CurrentContent { get; set; }

    [ObservableProperty]
    public partial bool IsNavigating { get; set; }

    #endregion

    #region Header Properties

    [ObservableProperty]
    public partial string SearchQuery { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsDocSearching { get; set; }

    [ObservableProperty]
    public partial string? DocSearchAnswer { get; set; }

    [ObservableProperty]
    public partial bool IsDocSearchResultVisible { get; set; }

    /// <summary>
    /// True when the search result is a topic list (fallback keyword match, not an AI answer).
    /// </summary>
    [ObservableProperty]
    public partial bool IsDocSearchTopicMode { get; set; }

    /// <summary>
    /// Tappable topic links shown in topic-list fallback mode.
    /// </summary>
    public ObservableCollection<GuideTopic> DocSearchTopics { get; } = [];

    [ObservableProperty]
    public partial string DocSearchSources { get; set; } = string.Empty;

    [ObservableProperty]
    private bool _isDarkTheme;

    /// <summary>
    /// Gets or sets whether reconciled transactions are locked.
    /// When locked, reconciled transactions cannot be edited or deleted.
    /// When unlocked, users can modify reconciled transactions.
    /// </summary>
    [ObservableProperty]
    private bool _isReconciledLocked = true;

    /// <summary>
    /// Tooltip text for the reconciled lock toggle.
    /// </summary>
    public string ReconciledLockTooltip => IsReconciledLocked
        ? "Reconciled transactions locked (click to unlock)"
        : "Reconciled transactions unlocked (click to lock)";

    /// <summary>
    /// Toggles the reconciled lock state.
    /// </summary>
    [RelayCommand]
    private void ToggleReconciledLock()
    {
        IsReconciledLocked = !IsReconciledLocked;
    }

    /// <summary>
    /// Gets the application version string for display.
    /// Returns a friendly version like "OtterLedger v0.1.0-beta.1".
    /// </summary>
    public string VersionString { get; } = GetVersionString();

    private static string GetVersionString()
    {
        var assembly = Assembly.GetExecutingAssembly();

        // Try to get the informational version first (includes beta designation)
        var infoVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrEmpty(infoVersion))
        {
            // Strip any build metadata (e.g., "0.1.0-beta.1+abc123" -> "0.1.0-beta.1")
            var plusIndex = infoVersion.IndexOf('+');
            // Only the text before the first '+' is kept. For example, "0.1.0-beta.1+abc123" gives
            // "0.1.0-beta.1". A '+' at index 0 leaves the string unchanged.
            if (plusIndex > 0)
            {
                infoVersion = infoVersion[..plusIndex];
            }
            return $"OtterLedger v{infoVersion}";
        }

        // Fall back to assembly version
        var version = assembly.GetName().Version;
        return version != null
            ? $"OtterLedger v{version.Major}.{version.Minor}.{version.Build}"
            : "OtterLedger v0.1.0";
    }

    [ObservableProperty]
    public partial string StatusMessage { get; set; } = "Ready";

    [ObservableProperty]
    public partial string LastSyncTime { get; set; } = "Never";

    // AI Connection Status
    [ObservableProperty]
    public partial bool IsAIConnected { get; set; }

    [ObservableProperty]
    public partial string AiStatusTooltip { get; set; } = "AI: Not configured";

    // Individual AI Provider Status
    [ObservableProperty]
    public partial bool IsLocalLlmEnabled { get; set; }

    [ObservableProperty]
    public partial bool IsLocalLlmConnected { get; set; }

    [ObservableProperty]
    public partial string LocalLlmTooltip { get; set; } = "Local LLM: Not configured";

    [ObservableProperty]
    public partial bool IsClaudeEnabled { get; set; }

    [ObservableProperty]
    public partial bool IsClaudeConnected { get; set; }

    [ObservableProperty]
    public partial string ClaudeTooltip { get; set; } = "Claude: Not configured";

    [ObservableProperty]
    public partial bool IsGeminiEnabled { get; set; }

    [ObservableProperty]
    public partial bool IsGeminiConnected { get; set; }

    [ObservableProperty]
    public partial string GeminiTooltip { get; set; } = "Gemini: Not configured";

    [ObservableProperty]
    public partial bool IsOpenAIEnabled { get; set; }

    [ObservableProperty]
    public partial bool IsOpenAIConnected { get; set; }

    [ObservableProperty]
    public partial string OpenAITooltip { get; set; } = "OpenAI: Not configured";

    // Active AI Model Display
    [ObservableProperty]
    public partial bool HasActiveModel { get; set; }

    [ObservableProperty]
    public partial string ActiveModelName { get; set; } = "";

    [ObservableProperty]
    public partial string ActiveModelTooltip { get; set; } = "No AI model active";

    // AI Strength Indicator
    [ObservableProperty]
    public partial AiStrengthLevel AiStrength { get; set; }

    [ObservableProperty]
    public partial string AiStrengthText { get; set; } = "Detecting...";

    [ObservableProperty]
    public partial string AiStrengthTooltip { get; set; } = "Detecting hardware capabilities...";

    /// <summary>
    /// Returns a hex color code based on AI strength.
    /// </summary>
    public string AiStrengthColor => AiStrength switch
    {
        AiStrengthLevel.Gpu => "#22C55E",    // Green - GPU acceleration
        AiStrengthLevel.Cpu => "#F59E0B",    // Orange - CPU only
        AiStrengthLevel.None => "#EF4444",   // Red - no AI configured
        _ => "#6B7280"                        // Gray - unknown/detecting
    };

    // PDF Service Status
    [ObservableProperty]
    public partial bool IsPythonServiceRunning { get; set; }

    [ObservableProperty]
    public partial bool IsPdfServiceRestarting { get; set; }

    [ObservableProperty]
    public partial string PythonServiceTooltip { get; set; } = "PDF Service: Checking...";

    private CancellationTokenSource? _serviceStatusCts;

    // XGBoost Categorization Service Status
    [ObservableProperty]
    public partial bool IsXGBoostRunning { get; set; }

    [ObservableProperty]
    public partial string XGBoostTooltip { get; set; } = "XGBoost: Checking...";

    // Model Download Progress
    [ObservableProperty]
    public partial bool IsModelDownloading { get; set; }

    [ObservableProperty]
    public partial double ModelDownloadProgress { get; set; }

    [ObservableProperty]
    public partial string ModelDownloadStatus { get; set; } = string.Empty;

    #endregion

    #region View Mode Properties

    /// <summary>
    /// Gets the current view mode.
    /// </summary>
    [ObservableProperty]
    private ViewMode _currentViewMode;

    /// <summary>
    /// Gets whether the current view mode is filtering data (not showing all).
    /// </summary>
    public bool IsViewFiltered => CurrentViewMode != ViewMode.All;

    /// <summary>
    /// Gets the display name for the current view mode.
    /// </summary>
    public string ViewModeDisplayName => _viewModeService?.CurrentModeDisplayName ?? "All";

    /// <summary>
    /// Gets the description of the current view mode.
    /// </summary>
    public string ViewModeDescription => _viewModeService?.CurrentModeDescription ?? "Showing all transactions and accounts";

    #endregion

    #region Navigation Breadcrumbs

    /// <summary>
    /// Breadcrumb items for navigation history display.
    /// </summary>
    public ObservableCollection<BreadcrumbItem> BreadcrumbItems { get; } = [];

    /// <summary>
    /// Gets whether we can navigate back.
    /// </summary>
    [ObservableProperty]
    public partial bool CanGoBack { get; set; }

    /// <summary>
    /// Gets whether we can navigate forward.
    /// </summary>
    [ObservableProperty]
    public partial bool CanGoForward { get; set; }

    /// <summary>
    /// Gets or sets the currently selected navigation item.
    /// </summary>
    [ObservableProperty]
    public partial NavigationItemViewModel? SelectedNavigationItem { get; set; }

    #endregion

    #region User Guide

    /// <summary>
    /// Gets or sets whether the User Guide panel is open.
    /// </summary>
    [ObservableProperty]
    public partial bool IsGuideOpen { get; set; }

    /// <summary>
    /// Gets the User Guide view model.
    /// </summary>
    [ObservableProperty]
    public partial Guide.UserGuideViewModel? UserGuide { get; set; }

    #endregion

    #region File Info Properties

    /// <summary>
    /// Gets the name of the currently open file, or null if no file is open.
    /// </summary>
    public string? CurrentFileName => _fileManagementService.CurrentFileName;

    /// <summary>Whether a server database is open — shows "Logout" instead of "Close File".</summary>
    public bool IsServerDatabaseOpen => _fileManagementService.IsServerDatabaseOpen;

    /// <summary>Label for the user-session close command in the header.</summary>
    public string CloseOrLogoutLabel => IsServerDatabaseOpen ? "Logout" : "Close File";

    /// <summary>
    /// Recent files shown in the file menu.
    /// </summary>
    public ObservableCollection<RecentFileMenuItemViewModel> RecentFileMenuItems { get; } = [];

    /// <summary>
    /// Gets whether there are any recent files to show.
    /// </summary>
    public bool HasRecentFiles => RecentFileMenuItems.Count > 0;

    /// <summary>
    /// Event raised when the file is closed and we should return to the file selection screen.
    /// </summary>
    public event EventHandler? CloseFileRequested;

    /// <summary>
    /// Event raised when the user selects a recent file to open.
    /// </summary>
    public event Action<string>? OpenRecentFileRequested;

    /// <summary>
    /// Event raised when a database is successfully migrated to SQLite.
    /// The app should immediately open the migrated file.
    /// </summary>
    public event Action? MigratedDatabaseOpened;

    #endregion

    #region Constructor

    public AppShellViewModel(
        INavigationService navigationService,
        IViewModeService viewModeService,
        IFileManagementService fileManagementService,
        IDesktopSettingsService desktopSettingsService,
        IAppSettingsService appSettingsService,
        RenlaRa.Application.Common.Services.IFormatService? formatService = null,
        IChatAISettingsProvider? aiSettingsProvider = null,
        ILocalLlamaService? localLlamaService = null,
        IPdfExtractionClient? pdfExtractionClient = null,
        IEnumerable<IAICategorizationProvider>? categorizationProviders = null,
        IModelDownloadService? modelDownloadService = null,
        IMediator? mediator = null,
        IHardwareDetectionService? hardwareDetectionService = null,
        IPdfServiceManager? pdfServiceManager = null,
        ILogger<AppShellViewModel>? logger = null,
        Func<SetupWizardViewModel>? setupWizardFactory = null,
        IUserGuideService? userGuideService = null,
        IDocSearchService? docSearchService = null,
        IFeatureGateService? featureGateService = null,
        RenlaRa.Application.Common.Interfaces.IUserPreferencesService? userPreferencesService = null)
    {
        _navigationService = navigationService;
        _viewModeService = viewModeService;
        _fileManagementService = fileManagementService;
        _desktopSettingsService = desktopSettingsService;
        _appSettingsService = appSettingsService;
        _aiSettingsProvider = aiSettingsProvider;
        _localLlamaService = localLlamaService;
        _pdfExtractionClient = pdfExtractionClient;
        // Only one categorization provider is kept: the first whose Name contains "XGBoost",
        // ignoring case. With no match, or with no providers injected, XGBoost status shows "Not
        // configured".
        _xgboostProvider = categorizationProviders?.FirstOrDefault(p => p.Name.Contains("XGBoost", StringComparison.OrdinalIgnoreCase));
        _modelDownloadService = modelDownloadService;
        _mediator = mediator;
        _hardwareDetectionService = hardwareDetectionService;
        _pdfServiceManager = pdfServiceManager;
        _logger = logger;
        _userGuideService = userGuideService;
        _docSearchService = docSearchService;
        _featureGateService = featureGateService;
        _userPreferencesService = userPreferencesService;
        _setupWizardFactory = setupWizardFactory;

        // Subscribe to navigation events
        _navigationService.Navigated += OnNavigated;
        _navigationService.NavigationLockChanged += OnNavigationLockChanged;
        _viewModeService.ViewModeChanged += OnViewModeChanged;

        // Initialize the FormatProvider with the injected FormatService
        // This ensures ToMoney()/ToAmount() use the database's locale settings
        if (formatService != null)
        {
            // FormatProvider is static, so this call affects money formatting across the whole
            // app, not only in this shell.
            RenlaRa.Desktop.Services.FormatProvider.Initialize(formatService);
        }

        // Initialize navigation
        InitializeNavigationItems();

        // Initialize theme state from saved settings
        _currentViewMode = _viewModeService.CurrentMode;
        // Four named themes count as dark, so the toggle starts in the dark position for any of
        // them.
        _isDarkTheme = _desktopSettingsService.Theme == AppTheme.Dark
                    || _desktopSettingsService.Theme == AppTheme.Black
                    || _desktopSettingsService.Theme == AppTheme.Sunset
                    || _desktopSettingsService.Theme == AppTheme.Evening;
        // The preference stores the opposite meaning, "unlocked", so it is inverted here. A
        // missing preference service means locked.
        _isReconciledLocked = !(_userPreferencesService?.UnlockReconciledTransactions ?? false);
        _isSidebarExpanded = !_desktopSettingsService.StartWithSidebarCollapsed;
        // The width tracks the expanded state: 240 when expanded, 64 when collapsed. This initial
        // value is assigned directly, so no change notification fires during construction.
        _sidebarWidth = _isSidebarExpanded ? 240 : 64;

        // Initialize User Guide ViewModel
        if (_userGuideService != null)
        {
            UserGuide = new Guide.UserGuideViewModel(_userGuideService);
            _userGuideService.PanelStateChanged += OnGuidePanelStateChanged;
        }

        // Subscribe to settings changes
        _desktopSettingsService.SettingChanged += OnSettingChanged;
        _desktopSettingsService.SetupWizardRequested += OnSetupWizardRequested;

        // Refresh recent files when settings change (e.g. migrated file added)
        _appSettingsService.SettingsChanged += (_, _) => LoadRecentFileMenuItems();
        // The menu is built once at start-up and again each time app settings change, for example
        // when a migrated file is added.
        LoadRecentFileMenuItems();

        // Check AI connection status
        UpdateAIStatus();

        // Check PDF service status (async, don't await in constructor)
        _ = UpdatePythonServiceStatusAsync();

        // Check XGBoost service status (async, don't await in constructor)
        _ = UpdateXGBoostStatusAsync();

        // Start background service-status poller (runs until the file is closed and this shell is left)
        _serviceStatusCts = new CancellationTokenSource();
        _fileManagementService.FileClosed += (_, _) => _serviceStatusCts.Cancel();
        // The token source is kept in a field. The task result is discarded, so a failure outside
        // the loop's catch blocks goes unobserved.
        _ = PollServiceStatusAsync(_serviceStatusCts.Token);

        // Update Last Sync time display
        UpdateLastSyncTimeDisplay();

        // Load sidebar accounts (async, will update when ready)
        _ = LoadSidebarAccountsAsync();

        // Load marketplace badge count
        _ = RefreshMarketplaceBadgeAsync();

        // Register for Marketplace badge change messages
        WeakReferenceMessenger.Default.Register<Marketplace.MarketplaceBadgeChangedMessage>(this);

        // Subscribe to model download events
        if (_modelDownloadService != null)
        {
            _modelDownloadService.DownloadProgressChanged += OnModelDownloadProgressChanged;
            _modelDownloadService.DownloadCompleted += OnModelDownloadCompleted;

            // If a download is already in progress, reflect that state in the status bar immediately.
            if (_modelDownloadService.IsDownloading)
            {
                IsModelDownloading = true;
                ModelDownloadStatus = "Downloading AI model...";
            }

            // Auto-download model if local LLM mode is enabled but model is missing
            _ = EnsureLocalModelDownloadedAsync();
        }

        // Select first navigation item
        if (NavigationItems.Count > 0)
        {
            // The first item is selected when the shell starts, and selecting it navigates to it.
            // Since the Dashboard is always added first, the shell opens on the Dashboard.
            SelectNavigationItem(NavigationItems[0]);
        }
    }

    #endregion

    #region Navigation Items

    private void InitializeNavigationItems()
    {
        // Both lists are cleared so that a rebuild after a feature toggle does not duplicate
        // entries.
        NavigationItems.Clear();
        FooterNavigationItems.Clear();

        // Core navigation items
        var dashboardItem = new NavigationItemViewModel(
            "Dashboard",
            Symbol.SlideText,
            typeof(Dashboard.DashboardViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "AccentPrimaryBrush"
        };

        var accountsItem = new NavigationItemViewModel(
            "Accounts",
            Symbol.BuildingBank,
            typeof(Accounts.AccountListViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticSuccessBrush"
        };

        var transactionsItem = new NavigationItemViewModel(
            "Transactions",
            Symbol.GroupList,
            typeof(Transactions.TransactionListViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticInfoBrush"
        };

        var reconcileItem = new NavigationItemViewModel(
            "Reconcile",
            Symbol.Checkmark,
            typeof(Reconciliation.ReconciliationCenterViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticSuccessBrush"
        };

        var categoriesItem = new NavigationItemViewModel(
            "Categories",
            Symbol.Tag,
            typeof(Categories.CategoryManagerViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "AccentSecondaryBrush"
        };

        var reportsItem = new NavigationItemViewModel(
            "Reports",
            Symbol.ChartMultiple,
            typeof(Reports.ReportGalleryViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "AccentSecondaryBrush"
        };

        var aiAssistantItem = new NavigationItemViewModel(
            "AI Assistant",
            Symbol.BotSparkle,
            typeof(Chat.AIAssistantViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticWarningBrush"
        };

        // The order of these Add calls is the sidebar order. Items created earlier are only added
        // at their place in this sequence.
        NavigationItems.Add(dashboardItem);
        NavigationItems.Add(accountsItem);

        // Banking is always available
        var bankingItem = new NavigationItemViewModel(
            "Banking",
            Symbol.TopSpeed,
            typeof(Banking.BankingCenterViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "AccentSecondaryBrush"
        };
        NavigationItems.Add(bankingItem);

        // Marketplace — shown only when the feature setting is on.
        var marketplaceItem = new NavigationItemViewModel(
            "Marketplace",
            Symbol.Globe,
            typeof(Marketplace.MarketplaceShellViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticSuccessBrush"
        };
        // The Marketplace item is built whether or not the feature is on, but only added when it
        // is. The badge code looks it up by label, so the badge does nothing while it is hidden.
        if (_desktopSettingsService.FeatureMarketplacesEnabled)
            NavigationItems.Add(marketplaceItem);

        NavigationItems.Add(transactionsItem);
        NavigationItems.Add(reconcileItem);

        // Amazon Business vendor sync — shown only when the feature setting is on.
        var amazonItem = new NavigationItemViewModel(
            "Amazon Business",
            Symbol.BuildingShop,
            typeof(Amazon.AmazonSyncViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticWarningBrush"
        };
        if (_desktopSettingsService.FeatureAmazonEnabled)
            NavigationItems.Add(amazonItem);

        NavigationItems.Add(categoriesItem);

        // Planning unified item — children added based on feature toggles
        var showBudget = _desktopSettingsService.FeatureBudgetsEnabled;
        var showScheduled = _desktopSettingsService.FeatureScheduledEnabled;
        var showBills = _desktopSettingsService.FeatureBillsEnabled;
        var showSubscriptions = _desktopSettingsService.FeatureSubscriptionsEnabled;

        // Planning appears only when at least one child feature is on, so an empty group is never
        // shown.
        if (showBudget || showScheduled || showBills || showSubscriptions)
        {
            var planningItem = new NavigationItemViewModel(
                "Planning",
                Symbol.Planet,
                null)
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "SemanticInfoBrush"
            };

            // Child items get no OnSelected callback. Their selection is handled by the
            // NavigationItemViewModel shown here.
            if (showBudget)
                planningItem.AddChild(new NavigationItemViewModel("Budget", Symbol.Money,
                    typeof(Budgets.AnnualBudgetViewModel)) { IconColorKey = "SemanticInfoBrush" });
            if (showScheduled)
                planningItem.AddChild(new NavigationItemViewModel("Scheduled", Symbol.CalendarClock,
                    typeof(Scheduled.ScheduledTransactionsViewModel)) { IconColorKey = "AccentPrimaryBrush" });
            if (showBills)
                planningItem.AddChild(new NavigationItemViewModel("Bills", Symbol.AlertOn,
                    typeof(Bills.BillRemindersViewModel)) { IconColorKey = "SemanticErrorBrush" });
            if (showSubscriptions)
                planningItem.AddChild(new NavigationItemViewModel("Subscriptions", Symbol.ShoppingBagPercent,
                    typeof(Subscriptions.SubscriptionListViewModel)) { IconColorKey = "SemanticWarningBrush" });

            NavigationItems.Add(planningItem);
        }

        // Contacts
        var contactsItem = new NavigationItemViewModel(
            "Contacts",
            Symbol.ContactCard,
            null)
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "AccentPrimaryBrush"
        };

        contactsItem.AddChild(new NavigationItemViewModel("Payees", Symbol.PersonAccounts,
            typeof(Payees.PayeesViewModel))
            { IconColorKey = "AccentPrimaryBrush" });
        // Customers is tied to the invoices feature, the same flag that shows the Sales group.
        // Payees and Vendors always appear.
        var hideContactsCustomers = !_desktopSettingsService.FeatureInvoicesEnabled;
        if (!hideContactsCustomers)
            contactsItem.AddChild(new NavigationItemViewModel("Customers", Symbol.People,
                typeof(Customers.CustomersViewModel))
                { IconColorKey = "SemanticSuccessBrush" });
        contactsItem.AddChild(new NavigationItemViewModel("Vendors", Symbol.PersonSearch,
            typeof(Vendors.VendorsViewModel))
            { IconColorKey = "SemanticWarningBrush" });
        NavigationItems.Add(contactsItem);

        // Invoicing unified item (includes Services)
        if (_desktopSettingsService.FeatureInvoicesEnabled)
        {
            var invoiceItem = new NavigationItemViewModel(
                "Sales",
                Symbol.ReceiptMoney,
                null)
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "SemanticSuccessBrush"
            };

            invoiceItem.AddChild(new NavigationItemViewModel("Services", Symbol.CalendarAgenda,
                typeof(Services.ServicesViewModel))
                { IconColorKey = "SemanticSuccessBrush" });
            invoiceItem.AddChild(new NavigationItemViewModel("Invoices", Symbol.Receipt,
                typeof(Invoices.InvoicesViewModel))
                { IconColorKey = "SemanticSuccessBrush" });

            NavigationItems.Add(invoiceItem);
        }

        // Investments (conditional)
        if (_desktopSettingsService.FeatureInvestmentsEnabled)
        {
            var investmentsItem = new NavigationItemViewModel(
                "Investments",
                Symbol.DataTrending,
                typeof(Investments.InvestmentShellViewModel))
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "SemanticWarningBrush"
            };
            NavigationItems.Add(investmentsItem);
        }

        // Loans (always available — no feature toggle required)
        var loansItem = new NavigationItemViewModel(
            "Loans",
            Symbol.DataBarVerticalStar,
            typeof(Loans.LoanCenterViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "SemanticErrorBrush"
        };
        NavigationItems.Add(loansItem);

        // Mileage (conditional)
        if (_desktopSettingsService.FeatureMileageEnabled)
        {
            var mileageItem = new NavigationItemViewModel(
                "Mileage",
                Symbol.VehicleCar,
                typeof(Mileage.MileageLogViewModel))
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "AccentPrimaryBrush"
            };
            NavigationItems.Add(mileageItem);
        }

        NavigationItems.Add(reportsItem);
        NavigationItems.Add(aiAssistantItem);

        // Re-Categorize tool (conditional on the feature flag and all 3 cloud AI providers being enabled)
        if (_desktopSettingsService.FeatureRecategorizationEnabled &&
            _desktopSettingsService.ClaudeEnabled &&
            _desktopSettingsService.GeminiEnabled &&
            _desktopSettingsService.OpenAIEnabled)
        {
            var recategorizeItem = new NavigationItemViewModel(
                "Re-Categorize",
                Symbol.Wand,
                typeof(Tools.RecategorizationToolViewModel))
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "SemanticWarningBrush"
            };
            NavigationItems.Add(recategorizeItem);
        }

        // Statement Extractor (conditional on at least one AI provider being enabled)
        if (_desktopSettingsService.ClaudeEnabled ||
            _desktopSettingsService.GeminiEnabled ||
            _desktopSettingsService.OpenAIEnabled)
        {
            var statementExtractorItem = new NavigationItemViewModel(
                "Statement Extractor",
                Symbol.Table,
                typeof(StatementExtractor.StatementExtractorWizardViewModel))
            {
                OnSelected = SelectNavigationItem,
                IconColorKey = "AccentSecondaryBrush"
            };
            NavigationItems.Add(statementExtractorItem);
        }

        // Footer items
        var settingsItem = new NavigationItemViewModel(
            "Settings",
            Symbol.Settings,
            typeof(Settings.SettingsShellViewModel))
        {
            OnSelected = SelectNavigationItem,
            IconColorKey = "TextSecondaryBrush"
        };

        FooterNavigationItems.Add(settingsItem);
    }

    /// <summary>
    /// Rebuilds navigation items (e.g., after import changes which accounts are visible).
    /// Preserves the currently selected navigation target.
    /// </summary>
    public void RefreshNavigationItems()
    {
        // The target type and the content type are captured before the rebuild, because
        // InitializeNavigationItems replaces every item and the old selected item is no longer in
        // the lists.
        var previousType = SelectedNavigationItem?.TargetViewModelType;
        var currentContentType = CurrentContent?.GetType();
        InitializeNavigationItems();

        // Restore selection without re-navigating if the content is already correct
        if (previousType != null)
        {
            var itemToSelect = FindNavigationItemByType(previousType);
            if (itemToSelect != null)
            {
                // If navigation already landed on this type, just update selection state
                if (currentContentType == previousType)
                {
                    UpdateNavigationSelectionOnly(itemToSelect);
                }
                else
                {
                    SelectNavigationItem(itemToSelect);
                }
            }
            else
            {
                // Previous type no longer exists, select first item
                var firstItem = NavigationItems.FirstOrDefault();
                if (firstItem != null)
                    SelectNavigationItem(firstItem);
            }
        }
    }

    /// <summary>
    /// Updates IsSelected flags without triggering navigation.
    /// Used when the correct content is already displayed after a refresh.
    /// </summary>
    private void UpdateNavigationSelectionOnly(NavigationItemViewModel item)
    {
        // Clear all selections first
        foreach (var navItem in NavigationItems)
        {
            navItem.IsSelected = false;
            foreach (var child in navItem.Children)
                child.IsSelected = false;
        }
        foreach (var footerItem in FooterNavigationItems)
            footerItem.IsSelected = false;

        item.IsSelected = true;
        SelectedNavigationItem = item;
    }

    private void SelectNavigationItem(NavigationItemViewModel item)
    {
        // Clear all selections
        foreach (var navItem in NavigationItems)
        {
            navItem.IsSelected = false;
            foreach (var child in navItem.Children)
                child.IsSelected = false;
        }
        foreach (var footerItem in FooterNavigationItems)
            footerItem.IsSelected = false;

        // Set new selection
        item.IsSelected = true;
        SelectedNavigationItem = item;

        // Navigate to target view model
        if (item.TargetViewModelType != null)
        {
            IsNavigating = true;

            // Show a busy cursor immediately — user action is reflected before the
            // potentially blocking ViewModel construction fires.
            var busyCursor = BusyCursorScope.Enter();

            // Defer navigation to Background priority so the cursor change (above)
            // and any other UI-thread work is flushed to the screen before the
            // potentially blocking ViewModel construction runs.
            Dispatcher.UIThread.Post(
                () =>
                {
                    try
                    {
                        _navigationService.NavigateTo(item.TargetViewModelType);
                    }
                    finally
                    {
                        // IsNavigating is cleared whether NavigateTo succeeds or throws, so the
                        // shell cannot be left stuck in a navigating state.
                        IsNavigating = false;
                        busyCursor.Dispose();
                    }
                },
                DispatcherPriority.Background);
        }
    }

    #endregion

    #region Event Handlers

    private void OnNavigated(object? sender, NavigationEventArgs e)
    {
        CurrentContent = e.ViewModel as ViewModelBase;
        SyncNavigationSelection(e.ViewModelType);
        UpdateBreadcrumbs();
    }

    /// <summary>
    /// Updates CanGoBack/CanGoForward when navigation locks change (e.g., wizard started/ended).
    /// </summary>
    private void OnNavigationLockChanged(object? sender, EventArgs e)
    {
        CanGoBack = _navigationService.CanGoBack;
        CanGoForward = _navigationService.CanGoForward;
    }

    /// <summary>
    /// Ensures the navigation sidebar matches the currently displayed view model.
    /// Called when navigation changes the displayed content (e.g., back/forward, cross-page drill-in).
    /// </summary>
    private void SyncNavigationSelection(Type viewModelType)
    {
        var matchingItem = FindNavigationItemByType(viewModelType);
        // The check skips items already selected, so navigation started by the sidebar does not
        // reset flags it has just set.
        if (matchingItem != null && matchingItem != SelectedNavigationItem)
        {
            // Direct assignment instead of SelectNavigationItem to avoid triggering
            // another navigation (which would double-add to history and break back/forward)
            foreach (var navItem in NavigationItems)
            {
                navItem.IsSelected = false;
                foreach (var child in navItem.Children)
                    child.IsSelected = false;
            }
            foreach (var footerItem in FooterNavigationItems)
                footerItem.IsSelected = false;

            matchingItem.IsSelected = true;
            SelectedNavigationItem = matchingItem;
        }
    }

    /// <summary>
    /// Finds a navigation item that targets the specified view model type.
    /// </summary>
    private NavigationItemViewModel? FindNavigationItemByType(Type viewModelType)
    {
        // The first match wins, searching top-level items, then their children, then the footer.
        // If two items targeted the same type, the later one could never be found.
        foreach (var navItem in NavigationItems)
        {
            if (navItem.TargetViewModelType == viewModelType) return navItem;
            foreach (var child in navItem.Children)
                if (child.TargetViewModelType == viewModelType) return child;
        }
        foreach (var footerItem in FooterNavigationItems)
        {
            if (footerItem.TargetViewModelType == viewModelType) return footerItem;
        }
        return null;
    }

    #endregion

    #region Command Handlers

    [RelayCommand]
    private void ToggleSidebar()
    {
        IsSidebarExpanded = !IsSidebarExpanded;
        SidebarWidth = IsSidebarExpanded ? 240 : 64;
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        IsDarkTheme = !IsDarkTheme;
        // The local flag flips even when the application is not an App instance, but then nothing
        // is saved or restyled.
        if (Avalonia.Application.Current is App app)
        {
            app.ToggleTheme();
            // The saved theme is reduced to Dark or Light. Toggling from Black, Sunset or Evening
            // and back therefore ends on Dark, not on the original theme.
            _desktopSettingsService.Theme = IsDarkTheme ? AppTheme.Dark : AppTheme.Light;

            // Refresh navigation item icon/text colors for new theme
            foreach (var item in NavigationItems)
                item.RefreshAppearance();
            foreach (var item in FooterNavigationItems)
                item.RefreshAppearance();
        }
    }

    [RelayCommand]
    private void Search()
    {
        // This only reports the query in the status bar. Documentation search is the separate
        // command SearchDocumentationAsync.
        StatusMessage = string.IsNullOrWhiteSpace(SearchQuery) ? "Ready" : $"Search not yet implemented: {SearchQuery}";
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchQuery = string.Empty;
        StatusMessage = "Ready";
    }

    [RelayCommand]
    private void RefreshAll()
    {
        var currentContentType = CurrentContent?.GetType();

        // Clear all cached ViewModels so they recreate with fresh data on next navigation
        _navigationService.ClearAllCaches();

        // Re-navigate to the current view to refresh its data immediately
        // ("refresh" signals a forced reload)
        if (currentContentType != null)
        {
            // The "refresh" parameter marks this as a forced reload of the same view model type.
            _navigationService.NavigateTo(currentContentType, parameter: "refresh");
        }

        StatusMessage = "Refreshed";
    }

    [RelayCommand]
    private void NavigateBack()
    {
        _navigationService.GoBack();
    }

    [RelayCommand]
    private void NavigateForward()
    {
        _navigationService.GoForward();
    }

    /// <summary>
    /// Updates breadcrumb items with proper truncation.
    /// Shows max: … (older items omitted) > last 4 items
    /// </summary>
    private void UpdateBreadcrumbs()
    {
        BreadcrumbItems.Clear();

        var trail = _navigationService.BreadcrumbTrail;

        // Determine which items to show
        // If trail has more than 5 items, truncate the beginning
        int startIndex = 0;
        // The trail is cut only when it holds more than 5 entries, and then the last 4 are kept.
        // For example, 7 entries give startIndex 3, and the bar shows "…" followed by entries 3 to
        // 6. At exactly 5 entries all of them are shown.
        bool showEllipsis = trail.Count > 5;

        if (showEllipsis)
        {
            // Keep the last 4 items visible
            startIndex = trail.Count - 4;
            // The ellipsis item takes the first-item styling, because it is now leftmost.
            BreadcrumbItems.Add(new BreadcrumbItem("…", false, true));
        }

        // Add visible breadcrumb items
        for (int i = startIndex; i < trail.Count; i++)
        {
            var displayName = _navigationService.GetDisplayName(trail[i]);
            var isCurrent = i == trail.Count - 1;
            // "First" is marked only when nothing was cut. When the ellipsis is present it holds
            // that role instead.
            var isFirst = i == startIndex && !showEllipsis;

            BreadcrumbItems.Add(new BreadcrumbItem(displayName, isCurrent, isFirst));
        }

        // Update CanGoBack/CanGoForward
        CanGoBack = _navigationService.CanGoBack;
        CanGoForward = _navigationService.CanGoForward;
    }

    [RelayCommand]
    private void ToggleGuide()
    {
        if (_userGuideService == null) return;
        _userGuideService.TogglePanel();
    }

    [RelayCommand]
    private async Task SearchDocumentationAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchQuery) || _docSearchService == null) return;

        // Earlier results are cleared before the await, so a slow search never shows the previous
        // answer beside the new spinner.
        IsDocSearching = true;
        IsDocSearchResultVisible = true;
        DocSearchAnswer = null;
        DocSearchTopics.Clear();
        IsDocSearchTopicMode = false;
        DocSearchSources = string.Empty;

        try
        {
            var result = await _docSearchService.SearchAsync(SearchQuery);

            // There are three outcomes. An AI answer comes with a source list, a keyword fallback
            // comes with topic links, and anything else shows the error or a default message.
            if (result.Success && result.Answer != null)
            {
                DocSearchAnswer = result.Answer;
                IsDocSearchTopicMode = false;

                if (result.SourceTopicIds.Count > 0)
                {
                    // Source ids that the guide cannot resolve, or any id when the guide service
                    // is absent, are dropped. This avoids empty entries in the list.
                    var titles = result.SourceTopicIds
                        .Select(id => _userGuideService?.GetTopicById(id)?.Title)
                        .Where(t => t != null);
                    DocSearchSources = string.Join(", ", titles);
                }
            }
            else if (result.Success && result.MatchingTopics.Count > 0)
            {
                // Topic fallback mode — show tappable guide links
                IsDocSearchTopicMode = true;
                foreach (var topic in result.MatchingTopics)
                    DocSearchTopics.Add(topic);
            }
            else
            {
                DocSearchAnswer = result.ErrorMessage
                    ?? "No matching documentation found. Try rephrasing your question.";
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Documentation search failed");
            DocSearchAnswer = "Search failed. Please try again.";
        }
        finally
        {
            IsDocSearching = false;
        }
    }

    [RelayCommand]
    private void CloseDocSearch()
    {
        IsDocSearchResultVisible = false;
        DocSearchAnswer = null;
        DocSearchTopics.Clear();
    }

    [RelayCommand]
    private void OpenGuideFromSearch(string topicId)
    {
        if (_userGuideService == null) return;
        _userGuideService.NavigateToTopic(topicId);
        // The panel is opened through the service, and IsGuideOpen follows through
        // PanelStateChanged.
        _userGuideService.IsPanelOpen = true;
        IsDocSearchResultVisible = false;
    }

    private void OnGuidePanelStateChanged(object? sender, EventArgs e)
    {
        if (_userGuideService != null)
        {
            IsGuideOpen = _userGuideService.IsPanelOpen;
        }
    }

    #endregion

    #region View Mode Commands

    [RelayCommand]
    private void SetViewMode(ViewMode mode)
    {
        _viewModeService.CurrentMode = mode;
    }

    [RelayCommand]
    private void CycleViewMode()
    {
        _viewModeService.CycleMode();
    }

    [RelayCommand]
    private void SwitchToAllMode()
    {
        _viewModeService.CurrentMode = ViewMode.All;
    }

    private void OnViewModeChanged(object? sender, ViewModeChangedEventArgs e)
    {
        CurrentViewMode = e.NewMode;
        OnPropertyChanged(nameof(IsViewFiltered));
        OnPropertyChanged(nameof(ViewModeDisplayName));
        OnPropertyChanged(nameof(ViewModeDescription));
        StatusMessage = $"View mode: {ViewModeDisplayName}";
    }

    #endregion

    #region AI Status Methods

    /// <summary>
    /// Updates the AI connection status indicator.
    /// </summary>
    public void UpdateAIStatus()
    {
        var connectedProviders = new List<string>();

        // Check Local LLM status
        IsLocalLlmEnabled = _aiSettingsProvider?.IsLocalLlamaEnabled ?? false;
        // "Connected" is true either when the model is loaded or when the file merely exists on
        // disk. The standby state in UpdateActiveModelName relies on a present but unloaded model
        // counting as connected.
        IsLocalLlmConnected = _localLlamaService?.IsReady == true || _localLlamaService?.ModelExists == true;
        if (IsLocalLlmEnabled)
        {
            // The tooltip wording assumes the only way to be disconnected is a missing model file,
            // because ModelExists alone is enough to count as connected.
            LocalLlmTooltip = IsLocalLlmConnected ? "Local LLM: Connected" : "Local LLM: Not connected - model not found";
            if (IsLocalLlmConnected) connectedProviders.Add("Local LLM");
        }
        else
        {
            LocalLlmTooltip = "Local LLM: Disabled";
        }

        // Check Cloud AI providers
        if (_aiSettingsProvider != null)
        {
            // Claude
            IsClaudeEnabled = _aiSettingsProvider.IsClaudeEnabled;
            // "Connected" for a cloud provider means an API key is configured. No network call is
            // made here.
            IsClaudeConnected = _aiSettingsProvider.IsClaudeConfigured;
            if (IsClaudeEnabled)
            {
                ClaudeTooltip = IsClaudeConnected ? "Claude: Configured" : "Claude: API key not set";
                if (IsClaudeConnected) connectedProviders.Add("Claude");
            }
            else
            {
                ClaudeTooltip = "Claude: Disabled";
            }

            // Gemini
            IsGeminiEnabled = _aiSettingsProvider.IsGeminiEnabled;
            IsGeminiConnected = _aiSettingsProvider.IsGeminiConfigured;
            if (IsGeminiEnabled)
            {
                GeminiTooltip = IsGeminiConnected ? "Gemini: Configured" : "Gemini: API key not set";
                if (IsGeminiConnected) connectedProviders.Add("Gemini");
            }
            else
            {
                GeminiTooltip = "Gemini: Disabled";
            }

            // OpenAI
            IsOpenAIEnabled = _aiSettingsProvider.IsOpenAIEnabled;
            IsOpenAIConnected = _aiSettingsProvider.IsOpenAIConfigured;
            if (IsOpenAIEnabled)
            {
                OpenAITooltip = IsOpenAIConnected ? "OpenAI: Configured" : "OpenAI: API key not set";
                if (IsOpenAIConnected) connectedProviders.Add("OpenAI");
            }
            else
            {
                OpenAITooltip = "OpenAI: Disabled";
            }
        }

        // Update overall status
        IsAIConnected = connectedProviders.Count > 0;

        if (connectedProviders.Count > 0)
        {
            AiStatusTooltip = $"AI Connected: {string.Join(", ", connectedProviders)}";
        }
        else
        {
            AiStatusTooltip = "AI: Not configured - Go to Settings > AI Settings";
        }

        // Update active model name display
        UpdateActiveModelName();

        // Update AI Strength indicator
        UpdateAiStrength();
    }

    /// <summary>
    /// Updates the active model name based on what's currently connected.
    /// Priority: Local LLM (if loaded) > Cloud providers > None
    /// </summary>
    private void UpdateActiveModelName()
    {
        // Priority 1: Local LLM if loaded and running
        if (IsLocalLlmConnected && _localLlamaService?.LoadedModel != null)
        {
            // The label is the family plus the size in billions, for example Family "qwen" with
            // SizeBillions 3 gives "qwen-3B".
            var model = _localLlamaService.LoadedModel;
            // Format: "qwen-3B" or "llama-8B" (shorter format for status bar)
            ActiveModelName = $"{model.Family}-{model.SizeBillions}B";
            ActiveModelTooltip = $"Local LLM: {model.DisplayName}\n" +
                                 $"File: {model.FileName}\n" +
                                 $"Size: {model.FileSizeGB:F1} GB\n" +
                                 $"Quantization: {model.Quantization}";
            HasActiveModel = true;
            return;
        }

        // Priority 1.5: Local LLM enabled but not loaded yet (lazy loading)
        // Show the model that would be loaded to inform the user
        if (IsLocalLlmEnabled && _localLlamaService?.ModelExists == true)
        {
            // Try to get the selected model from settings
            var selectedModel = GetModelNameFromSettings();
            ActiveModelName = selectedModel != null ? $"{selectedModel} (standby)" : "standby";
            ActiveModelTooltip = "Local LLM model available\nWill load when first needed (saves memory)";
            HasActiveModel = true;
            return;
        }

        // Priority 2: Cloud providers (Gemini > Claude > OpenAI)
        if (IsGeminiConnected)
        {
            ActiveModelName = "gemini";
            ActiveModelTooltip = "Gemini AI (Google)\nCloud-based AI provider";
            HasActiveModel = true;
            return;
        }

        if (IsClaudeConnected)
        {
            ActiveModelName = "claude";
            ActiveModelTooltip = "Claude AI (Anthropic)\nCloud-based AI provider";
            HasActiveModel = true;
            return;
        }

        if (IsOpenAIConnected)
        {
            ActiveModelName = "gpt-4";
            ActiveModelTooltip = "OpenAI GPT-4\nCloud-based AI provider";
            HasActiveModel = true;
            return;
        }

        // No model active
        ActiveModelName = "";
        ActiveModelTooltip = "No AI model configured";
        HasActiveModel = false;
    }

    /// <summary>
    /// Gets a short model name from the configured settings.
    /// </summary>
    private string? GetModelNameFromSettings()
    {
        try
        {
            var modelPath = _desktopSettingsService.LocalLlamaModelPath;
            // "auto" means no fixed file is chosen, so there is no name to show.
            if (string.IsNullOrEmpty(modelPath) || modelPath == "auto")
                return null;

            // Extract model name from path like "llama-3.2-3b-instruct-q4_k_m.gguf"
            var fileName = Path.GetFileName(modelPath).ToLowerInvariant();

            // Try to extract family and size
            string? family = null;
            // The first matching family wins in this order. A file name containing both "llama"
            // and "qwen" reports "llama".
            if (fileName.Contains("llama")) family = "llama";
            else if (fileName.Contains("qwen")) family = "qwen";
            else if (fileName.Contains("mistral")) family = "mistral";
            else if (fileName.Contains("phi")) family = "phi";
            else if (fileName.Contains("gemma")) family = "gemma";
            else if (fileName.Contains("deepseek")) family = "deepseek";

            if (family == null) return null;

            // Try to extract size (e.g., "3b", "8b")
            var match = System.Text.RegularExpressions.Regex.Match(fileName, @"(\d+)b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return $"{family}-{match.Groups[1].Value}B";
            }

            return null;
        }
        catch
        {
            // Any failure parsing the path only loses the standby label and never breaks the
            // status update.
            return null;
        }
    }

    /// <summary>
    /// Updates the AI strength indicator based on detected hardware capabilities.
    /// </summary>
    private void UpdateAiStrength()
    {
        _logger?.LogDebug("[AI Strength] UpdateAiStrength called");

        try
        {
            if (_hardwareDetectionService == null)
            {
                _logger?.LogDebug("[AI Strength] _hardwareDetectionService is NULL - showing N/A");
                AiStrength = AiStrengthLevel.Unknown;
                AiStrengthText = "N/A";
                AiStrengthTooltip = "Hardware detection not available";
                OnPropertyChanged(nameof(AiStrengthColor));
                return;
            }

            _logger?.LogDebug("[AI Strength] Getting hardware capabilities...");
            var capabilities = _hardwareDetectionService.GetCapabilities();

            _logger?.LogDebug("[AI Strength] Capabilities: HasGpu={HasGpu}, GpuBackend={Backend}, VRAM={Vram}MB, CPU={Cpu}, Cores={Cores}",
                capabilities.HasGpuAcceleration, capabilities.GpuBackend, capabilities.TotalGpuMemoryMB,
                capabilities.ProcessorName, capabilities.ProcessorCount);

            _logger?.LogDebug("[AI Strength] AI Status: LocalLlmEnabled={LocalEnabled}, LocalLlmConnected={LocalConnected}, Claude={Claude}, Gemini={Gemini}, OpenAI={OpenAI}",
                IsLocalLlmEnabled, IsLocalLlmConnected, IsClaudeConnected, IsGeminiConnected, IsOpenAIConnected);

            var hardwareDescription = BuildHardwareDescription(capabilities);

            // The GPU branch decides the colour by what is usable, not by what hardware exists. A
            // GPU with the local LLM connected shows green "GPU", a GPU with only cloud shows
            // green "Cloud", and a GPU with no AI shows amber with the backend name.
            if (capabilities.HasGpuAcceleration)
            {
                // VRAM is in MB and is shown in GB with one decimal, for example 8192 MB gives
                // "8.0GB VRAM". Zero memory falls back to the bare backend name.
                var gpuDescription = capabilities.TotalGpuMemoryMB > 0
                    ? $"{capabilities.GpuBackend} ({capabilities.TotalGpuMemoryMB / 1024.0:F1}GB VRAM)"
                    : capabilities.GpuBackend;

                if (IsLocalLlmEnabled && IsLocalLlmConnected)
                {
                    // GPU AND Local LLM — green: fast local inference available
                    _logger?.LogDebug("[AI Strength] Result: GPU ({Backend}) — Local LLM active", capabilities.GpuBackend);
                    AiStrength = AiStrengthLevel.Gpu;
                    AiStrengthText = "GPU";
                    AiStrengthTooltip = $"AI Strength: GPU Acceleration\n{gpuDescription}\n" +
                                        $"Est. speed: {capabilities.EstimatedTokensPerSecond} tokens/sec\n" +
                                        $"Est. time per transaction: {capabilities.EstimatedTimePerTransaction}";
                }
                else if (IsClaudeConnected || IsGeminiConnected || IsOpenAIConnected)
                {
                    // GPU present, Local LLM disabled, but cloud configured — use GPU icon,
                    // label "Cloud" so it's visually distinct from the "GPU" state.
                    _logger?.LogDebug("[AI Strength] Result: Cloud + {Backend} available", capabilities.GpuBackend);
                    AiStrength = AiStrengthLevel.Gpu;
                    AiStrengthText = "Cloud";
                    AiStrengthTooltip = $"AI Strength: Cloud AI configured\n" +
                                        $"Hardware: {hardwareDescription}\n" +
                                        $"Local LLM disabled — using cloud providers for fast processing";
                }
                else
                {
                    _logger?.LogDebug("[AI Strength] Result: {Backend} available, no AI configured", capabilities.GpuBackend);
                    // With no AI configured, a GPU machine is shown at the CPU level (amber),
                    // because the hardware is not being used.
                    AiStrength = AiStrengthLevel.Cpu;
                    AiStrengthText = capabilities.GpuBackend;
                    AiStrengthTooltip = $"Hardware: {hardwareDescription}\n" +
                                        $"Est. speed: {capabilities.EstimatedTokensPerSecond} tokens/sec\n" +
                                        $"No AI configured — enable Local LLM or Cloud AI in Settings to use this hardware";
                }
            }
            else if (IsLocalLlmEnabled && IsLocalLlmConnected)
            {
                // CPU only with Local LLM — no GPU detected
                _logger?.LogDebug("[AI Strength] Result: CPU only (no GPU detected)");
                AiStrength = AiStrengthLevel.Cpu;
                AiStrengthText = "CPU";
                AiStrengthTooltip = $"AI Strength: CPU Only (Slow)\n" +
                                    $"No GPU detected — Local AI will be slow\n" +
                                    $"CPU: {capabilities.ProcessorName} ({capabilities.ProcessorCount} cores)\n" +
                                    $"Consider enabling a Cloud AI provider for faster processing";
            }
            else if (IsClaudeConnected || IsGeminiConnected || IsOpenAIConnected)
            {
                // No GPU but cloud AI is configured — use cloud AI for fast processing
                _logger?.LogDebug("[AI Strength] Result: Cloud (no GPU, cloud configured)");
                // Cloud processing is shown at the Gpu level so it gets the green colour, even
                // with no GPU present.
                AiStrength = AiStrengthLevel.Gpu; // Treat as fast/good
                AiStrengthText = "Cloud";
                AiStrengthTooltip = $"AI Strength: Cloud AI configured\n" +
                                    $"Hardware: {hardwareDescription}\n" +
                                    $"Using cloud providers for fast processing";
            }
            else
            {
                _logger?.LogDebug("[AI Strength] Result: None (no GPU, no AI configured)");
                AiStrength = AiStrengthLevel.None;
                AiStrengthText = "None";
                AiStrengthTooltip = $"AI Strength: No AI configured\n" +
                                    $"Hardware: {hardwareDescription}\n" +
                                    $"Enable Local LLM or configure a Cloud AI provider in Settings";
            }

            _logger?.LogDebug("[AI Strength] Final: Text={Text}, Color={Color}", AiStrengthText, AiStrengthColor);
            // AiStrengthColor is computed from AiStrength, so it needs an explicit notification
            // after every branch, including the early return and the catch.
            OnPropertyChanged(nameof(AiStrengthColor));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AI Strength] Exception during hardware detection");
            AiStrength = AiStrengthLevel.Unknown;
            AiStrengthText = "?";
            AiStrengthTooltip = $"Hardware detection failed: {ex.Message}";
            OnPropertyChanged(nameof(AiStrengthColor));
        }
    }

    private static string BuildHardwareDescription(HardwareCapabilitiesDto capabilities)
    {
        if (capabilities.HasGpuAcceleration)
        {
            // The first device name is preferred. Otherwise the backend name is used, and both
            // carry the same optional memory suffix.
            var gpuName = capabilities.GpuDeviceNames?.FirstOrDefault();
            var memoryInfo = capabilities.TotalGpuMemoryMB > 0
                ? $" ({capabilities.TotalGpuMemoryMB / 1024.0:F1}GB)"
                : "";

            if (!string.IsNullOrEmpty(gpuName))
            {
                return $"{gpuName}{memoryInfo}";
            }

            return $"{capabilities.GpuBackend}{memoryInfo}";
        }

        return $"CPU only — {capabilities.ProcessorName} ({capabilities.ProcessorCount} cores)";
    }

    [RelayCommand]
    private void OpenRecentFile(string? filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return;
        OpenRecentFileRequested?.Invoke(filePath);
    }
    #endregion

    #region File Management Methods

    /// <summary>
    /// Gets whether multi-provider merge features are enabled.
    /// </summary>
    public bool IsMultiProviderEnabled => _desktopSettingsService.FeatureMultiProviderEnabled;

    [RelayCommand]
    private async Task FileSecurityAsync()
    {
        var parentWindow = App.MainWindow;
        if (parentWindow == null || !_fileManagementService.IsFileOpen) return;

        // While unsaved changes exist, the security dialog is not shown at all.
        if (_fileManagementService.HasUnsavedChanges)
        {
            return;
        }

        var filePath = _fileManagementService.CurrentFilePath;
        var vm = App.GetRequiredService<Dialogs.FileSecurityDialogViewModel>();
        vm.IsCurrentlyEncrypted = _fileManagementService.CurrentDatabaseSettings?.IsPasswordProtected == true;

        var dialog = new Views.Dialogs.FileSecurityDialog { DataContext = vm };
        await dialog.ShowDialog(parentWindow);

        if (vm.DialogResult && filePath != null)
        {
            var newPassword = vm.ResultPassword;
            var newHint = vm.ResultHint;

            // The file is reopened with the new password from the dialog, so the open session
            // matches the new encryption state before the recent-file entry is updated.
            await _fileManagementService.OpenFileAsync(filePath, newPassword);

            var settings = _fileManagementService.CurrentDatabaseSettings;
            if (settings != null)
            {
                // An empty or null password records the file as not encrypted in the recent list.
                // The hint is stored as given.
                var isEncrypted = !string.IsNullOrEmpty(newPassword);
                await _appSettingsService.AddRecentFileAsync(filePath, settings.BaseCurrency, isEncrypted, newHint);
            }
        }
    }

    [RelayCommand]
    private async Task MigrateDatabaseAsync()
    {
        var parentWindow = App.MainWindow;
        if (parentWindow == null) return;

        var vm = App.GetRequiredService<Migration.MigrateDatabaseViewModel>();

        // Pre-fill the source file path from the currently open database
        var currentPath = _fileManagementService.CurrentFilePath;
        if (!string.IsNullOrEmpty(currentPath))
            vm.SetSourceFile(currentPath);

        // When the migrated database is opened, fire the MigratedDatabaseOpened event
        // so the app can immediately open the file.
        vm.OnDatabaseOpened = _ =>
        {
            MigratedDatabaseOpened?.Invoke();
        };

        var dialog = new Views.Migration.MigrateDatabaseDialog { DataContext = vm };
        await dialog.ShowDialog(parentWindow);
    }

    /// <summary>
    /// Closes the currently open file and returns to the file selection screen.
    /// </summary>
    [RelayCommand]
    private async Task CloseFileAsync()
    {
        // Unsaved changes are confirmed, so the service can refuse to close. Only on success does the shell
        // leave for the file selection screen.
        var result = await _fileManagementService.CloseFileAsync(confirmUnsavedChanges: true);
        if (result.Success)
        {
            CloseFileRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Rebuilds the recent files menu, marking the currently open file.
    /// </summary>
    private void LoadRecentFileMenuItems()
    {
        RecentFileMenuItems.Clear();
        var currentPath = _fileManagementService.CurrentFilePath;

        foreach (var recentFile in _appSettingsService.RecentFiles)
        {
            // Paths are compared ignoring case. The current file gets no open command, so it
            // cannot be reopened onto itself.
            var isCurrent = string.Equals(recentFile.FilePath, currentPath, StringComparison.OrdinalIgnoreCase);
            RecentFileMenuItems.Add(new RecentFileMenuItemViewModel
            {
                DisplayName = isCurrent ? recentFile.DisplayName + " (current)" : recentFile.DisplayName,
                FilePath = recentFile.FilePath,
                LastOpenedText = FormatRelativeDate(recentFile.LastOpened),
                OpenCommand = isCurrent ? null : OpenRecentFileCommand,
                IsCurrent = isCurrent
            });
        }

        OnPropertyChanged(nameof(HasRecentFiles));
    }

    /// <summary>
    /// Formats a UTC date relative to today (e.g., "Today 3:15 PM", "Yesterday", "Monday").
    /// </summary>
    private static string FormatRelativeDate(DateTime utcDate)
    {
        // The stored time is treated as UTC. A value whose Kind is Local is not converted by
        // ToLocalTime.
        var localDate = utcDate.ToLocalTime();
        var today = DateTime.Now.Date;
        var day = localDate.Date;

        if (day == today)
            return $"Today {localDate:h:mm tt}";

        if (day == today.AddDays(-1))
            return "Yesterday";

        // Dates from 2 to 6 days back show the weekday. For example, a file opened 6 days ago
        // shows its weekday, and one opened 7 days ago shows "MMM d, yyyy". Yesterday is handled
        // above.
        if ((today - day).TotalDays < 7)
            return localDate.ToString("dddd");

        return localDate.ToString("MMM d, yyyy");
    }

    #endregion

    #region Setup Wizard Methods

    /// <summary>
    /// Shows the setup wizard for a new file with a delay for UI to render.
    /// </summary>
    public async Task ShowSetupWizardAsync()
    {
        if (_setupWizardFactory == null)
        {
            _logger?.LogWarning("Setup wizard factory not available");
            return;
        }

        // Wait a bit for UI to render
        await Task.Delay(100);

        // Create and show the wizard
        SetupWizardViewModel = _setupWizardFactory();
        // Handlers are attached to each new wizard and removed in OnWizardCompleted. A wizard
        // replaced before it completes keeps its handlers.
        SetupWizardViewModel.WizardCompleted += OnWizardCompleted;
        SetupWizardViewModel.OpenSimpleFINSettingsRequested += OnOpenSimpleFINSettingsRequested;
        SetupWizardViewModel.OpenSnapTradeSettingsRequested += OnOpenSnapTradeSettingsRequested;
        IsSetupWizardVisible = true;

        _logger?.LogInformation("Setup wizard displayed for new database file");
    }

    /// <summary>
    /// Handles request to open SimpleFIN settings from the wizard.
    /// </summary>
    private void OnOpenSimpleFINSettingsRequested(object? sender, EventArgs e)
    {
        // Navigate to the settings page with SimpleFIN tab selected
        _navigationService.NavigateTo(typeof(Settings.SettingsShellViewModel), "Connections:SimpleFIN");
        StatusMessage = "Configure your SimpleFIN connection, then return to the wizard";
        _logger?.LogInformation("Navigating to SimpleFIN settings from setup wizard");
    }

    /// <summary>
    /// Handles request to open SnapTrade settings from the wizard.
    /// </summary>
    private void OnOpenSnapTradeSettingsRequested(object? sender, EventArgs e)
    {
        // Navigate to the settings page with SnapTrade tab selected
        _navigationService.NavigateTo(typeof(Settings.SettingsShellViewModel), "Connections:SnapTrade");
        StatusMessage = "Configure your SnapTrade connection, then return to the wizard";
        _logger?.LogInformation("Navigating to SnapTrade settings from setup wizard");
    }

    /// <summary>
    /// Handles wizard completion.
    /// </summary>
    private void OnWizardCompleted(object? sender, SetupWizardCompletedEventArgs e)
    {
        // Unsubscribe from events
        if (SetupWizardViewModel != null)
        {
            SetupWizardViewModel.WizardCompleted -= OnWizardCompleted;
            SetupWizardViewModel.OpenSimpleFINSettingsRequested -= OnOpenSimpleFINSettingsRequested;
            SetupWizardViewModel.OpenSnapTradeSettingsRequested -= OnOpenSnapTradeSettingsRequested;
        }

        // Hide the wizard
        IsSetupWizardVisible = false;
        // The reference is cleared only after the handlers are detached above, because they are
        // detached through this property.
        SetupWizardViewModel = null;

        // Handle next action if wizard wasn't skipped
        if (!e.WasSkipped)
        {
            // A skipped wizard never navigates. Unknown actions fall to the Dashboard case.
            switch (e.NextAction)
            {
                case WizardNextAction.SyncBank:
                    // Navigate to banking center
                    _navigationService.NavigateTo(typeof(Banking.BankingCenterViewModel));
                    StatusMessage = "Navigate to Settings > Bank Connections to sync your accounts";
                    break;

                case WizardNextAction.StartTour:
                    StatusMessage = "Guided tour coming soon!";
                    break;

                case WizardNextAction.Dashboard:
                default:
                    // Navigate to dashboard
                    _navigationService.NavigateTo(typeof(Dashboard.DashboardViewModel));
                    break;
            }
        }

        _logger?.LogInformation("Setup wizard completed. WasSkipped={WasSkipped}, NextAction={NextAction}",
            e.WasSkipped, e.NextAction);
    }

    /// <summary>
    /// Opens the setup wizard manually from the menu.
    /// </summary>
    [RelayCommand]
    private async Task RunSetupWizardAsync()
    {
        await ShowSetupWizardAsync();
    }

    #endregion

    #region PDF Service Methods

    /// <summary>
    /// Updates the PDF extraction service status indicator.
    /// </summary>
    public async Task UpdatePythonServiceStatusAsync()
    {
        // If PDF extraction service is disabled, don't check its status
        if (!(_aiSettingsProvider?.IsPdfExtractionServiceEnabled ?? true))
        {
            IsPythonServiceRunning = false;
            PythonServiceTooltip = "PDF Service: Disabled in settings (using Gemini PDF Vision)";
            return;
        }

        // If the managed service permanently failed, surface that specific reason
        if (_pdfServiceManager?.IsServiceUnavailable == true)
        {
            IsPythonServiceRunning = false;
            PythonServiceTooltip = "PDF Service: " + _pdfServiceManager.StatusMessage;
            return;
        }

        if (_pdfExtractionClient == null)
        {
            IsPythonServiceRunning = false;
            PythonServiceTooltip = "PDF Service: Not configured";
            return;
        }

        try
        {
            var isAvailable = await _pdfExtractionClient.IsServiceAvailableAsync();
            IsPythonServiceRunning = isAvailable;

            if (isAvailable)
            {
                // The extractor list is requested only after availability is confirmed. An empty
                // list shows "default".
                var extractors = await _pdfExtractionClient.GetAvailableExtractorsAsync();
                var extractorList = extractors.Count > 0 ? string.Join(", ", extractors) : "default";
                PythonServiceTooltip = $"PDF Service: Running (extractors: {extractorList})\nDouble-click to restart";
            }
            else
            {
                PythonServiceTooltip = "PDF Service: Not running\nClick to start | Double-click to restart";
            }
        }
        catch (Exception)
        {
            IsPythonServiceRunning = false;
            PythonServiceTooltip = "PDF Service: Not running\nClick to start | Double-click to restart";
        }
    }

    /// <summary>
    /// Continuously polls service availability and keeps tooltip indicators in sync.
    /// Interval is 10 s while services are coming up; backs off to 60 s once both are
    /// confirmed stable (IsPythonServiceRunning && IsXGBoostRunning for 3 consecutive checks).
    /// </summary>
    private async Task PollServiceStatusAsync(CancellationToken ct)
    {
        // Initial delay — give services a beat to start before hammering them
        await Task.Delay(TimeSpan.FromSeconds(10), ct);

        // Both counters live only for this loop. consecutiveStable drives the backoff, and
        // autoRestartAttempts caps the automatic PDF restarts so a service that crashes every time
        // cannot be restarted forever.
        int consecutiveStable = 0;
        int autoRestartAttempts = 0;
        const int maxAutoRestarts = 3;

        while (!ct.IsCancellationRequested)
        {
            try
            {
                // These values are captured before the status refresh so the code below can tell a
                // running-to-stopped change from a service that was never up. Auto-restart and the
                // transition logging both depend on this comparison.
                var wasPdfRunning = IsPythonServiceRunning;
                var wasXgbRunning = IsXGBoostRunning;

                await UpdatePythonServiceStatusAsync();
                await UpdateXGBoostStatusAsync();

                // Log transitions for observability
                if (IsPythonServiceRunning != wasPdfRunning)
                    _logger?.LogInformation(
                        "[ServiceStatus] PDF service status changed: {Status}",
                        IsPythonServiceRunning ? "Online" : "Offline");

                if (IsXGBoostRunning != wasXgbRunning)
                    _logger?.LogInformation(
                        "[ServiceStatus] XGBoost service status changed: {Status}",
                        IsXGBoostRunning ? "Online" : "Offline");

                // This is read once per pass. When the manager reports a permanent failure, both
                // the auto-restart and the normal backoff are skipped in favour of the five-minute
                // wait below.
                var isPdfUnavailable = _pdfServiceManager?.IsServiceUnavailable == true;

                // Auto-restart: if PDF service was running and died unexpectedly (e.g. OOM),
                // attempt to bring it back up automatically up to maxAutoRestarts times.
                if (!isPdfUnavailable &&
                    wasPdfRunning &&
                    !IsPythonServiceRunning &&
                    _pdfServiceManager != null &&
                    autoRestartAttempts < maxAutoRestarts)
                {
                    // The counter is raised before the attempt, so a restart that throws still
                    // uses up one of the three tries.
                    autoRestartAttempts++;
                    _logger?.LogWarning(
                        "[ServiceStatus] PDF service went offline unexpectedly — auto-restarting (attempt {Attempt}/{Max})",
                        autoRestartAttempts, maxAutoRestarts);

                    PythonServiceTooltip = "PDF Service: Restarting automatically...";
                    try
                    {
                        // This passes the poller's token so a restart in flight stops when the file
                        // is closed. The resulting OperationCanceledException is caught just
                        // below as a restart failure, and the next Task.Delay then ends the loop.
                        await _pdfServiceManager.EnsureRunningAsync(ct);
                        await UpdatePythonServiceStatusAsync();
                        if (IsPythonServiceRunning)
                        {
                            _logger?.LogInformation("[ServiceStatus] PDF service auto-restart succeeded");
                            // A successful restart clears the budget, so a later unrelated crash
                            // gets a full three attempts again.
                            autoRestartAttempts = 0; // reset counter on success
                        }
                    }
                    catch (Exception restartEx)
                    {
                        _logger?.LogWarning(restartEx, "[ServiceStatus] PDF service auto-restart failed");
                    }
                }

                // Reset restart counter once everything is up and stable
                if (IsPythonServiceRunning)
                    autoRestartAttempts = 0;

                // When the service is permanently unavailable, the five-minute wait replaces the
                // 10 s / 60 s cadence. The continue also leaves consecutiveStable unchanged.
                if (isPdfUnavailable)
                {
                    // Permanent failure — no point polling, wait 5 min and check again
                    await Task.Delay(TimeSpan.FromMinutes(5), ct);
                    continue;
                }

                // Adaptive backoff: once both up for 3 consecutive polls, slow to 60 s
                if (IsPythonServiceRunning && IsXGBoostRunning)
                    consecutiveStable++;
                else
                    consecutiveStable = 0;

                // The threshold is 3 consecutive stable passes. Below it the poll runs every 10 s.
                var delay = consecutiveStable >= 3
                    ? TimeSpan.FromSeconds(60)
                    : TimeSpan.FromSeconds(10);

                await Task.Delay(delay, ct);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the only way out of the loop. The token source is created in the
                // constructor and nothing shown here cancels it, so polling runs for the life of
                // the view model.
                break; // app shutting down
            }
            catch (Exception)
            {
                // Transient error — retry after a conservative wait
                await Task.Delay(TimeSpan.FromSeconds(30), ct);
            }
        }
    }

    /// <summary>
    /// Updates the XGBoost categorization service status indicator.
    /// </summary>
    public async Task UpdateXGBoostStatusAsync()
    {
        if (_xgboostProvider == null)
        {
            IsXGBoostRunning = false;
            XGBoostTooltip = "XGBoost: Not configured";
            return;
        }

        // Check if enabled in settings
        if (!_xgboostProvider.IsEnabled)
        {
            IsXGBoostRunning = false;
            XGBoostTooltip = "XGBoost: Disabled in settings";
            return;
        }

        try
        {
            var isAvailable = await _xgboostProvider.IsAvailableAsync();
            IsXGBoostRunning = isAvailable;
            if (isAvailable)
            {
                XGBoostTooltip = "XGBoost: Running - ML categorization available";
            }
            else
            {
                XGBoostTooltip = "XGBoost: Not running - Click to start";
            }
        }
        catch (Exception)
        {
            IsXGBoostRunning = false;
            XGBoostTooltip = "XGBoost: Not running - Click to start";
        }
    }

    /// <summary>
    /// Starts the PDF extraction service.
    /// </summary>
    [RelayCommand]
    private async Task StartPdfServiceAsync()
    {
        if (IsPythonServiceRunning)
        {
            StatusMessage = "PDF service is already running";
            return;
        }

        try
        {
            StatusMessage = "Starting PDF extraction service...";

            if (_pdfServiceManager == null)
            {
                _logger?.LogWarning("PdfServiceManager is not available");
                StatusMessage = "PDF service manager not configured";
                return;
            }

            await _pdfServiceManager.EnsureRunningAsync();
            await UpdatePythonServiceStatusAsync();
            StatusMessage = IsPythonServiceRunning ? "PDF service started" : "PDF service failed to start";
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start PDF service");
            StatusMessage = $"Failed to start PDF service: {ex.Message}";
        }
    }

    /// <summary>
    /// Restarts the PDF extraction service.
    /// </summary>
    [RelayCommand]
    private async Task RestartPdfServiceAsync()
    {
        try
        {
            IsPdfServiceRestarting = true;
            PythonServiceTooltip = "PDF Service: Restarting...";
            StatusMessage = "Restarting PDF extraction service...";

            if (_pdfServiceManager == null)
            {
                _logger?.LogWarning("PdfServiceManager is not available");
                StatusMessage = "PDF service manager not configured";
                IsPdfServiceRestarting = false;
                return;
            }

            // The running flag is cleared right after Stop, so the status does not show running
            // while the restart is in progress.
            _pdfServiceManager.Stop();
            IsPythonServiceRunning = false;
            await _pdfServiceManager.EnsureRunningAsync();
            await UpdatePythonServiceStatusAsync();
            IsPdfServiceRestarting = false;
            StatusMessage = IsPythonServiceRunning ? "PDF service restarted successfully" : "PDF service failed to restart";
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to restart PDF service");
            StatusMessage = $"Failed to restart PDF service: {ex.Message}";
            IsPdfServiceRestarting = false;
        }
    }

    /// <summary>
    /// Starts the XGBoost categorization service.
    /// </summary>
    [RelayCommand]
    private async Task StartXGBoostServiceAsync()
    {
        if (IsXGBoostRunning)
        {
            StatusMessage = "XGBoost service is already running";
            return;
        }

        try
        {
            StatusMessage = "Starting XGBoost categorization service...";

            // Get the path to the categorization service
            // Go up 5 levels from the build output directory, then into tools/categorization-service
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            // The service folder is looked for five levels above the base directory, and then
            // four, which fits running from a build output folder. If neither exists, nothing is
            // started.
            var categorizationPath = Path.GetFullPath(Path.Combine(basePath, "..", "..", "..", "..", "..", "tools", "categorization-service"));

            if (!Directory.Exists(categorizationPath))
            {
                // Try a shorter relative path from the executable
                categorizationPath = Path.GetFullPath(Path.Combine(basePath, "..", "..", "..", "..", "tools", "categorization-service"));
            }

            if (!Directory.Exists(categorizationPath))
            {
                _logger?.LogWarning("Categorization service directory not found at {Path}", categorizationPath);
                StatusMessage = "XGBoost service directory not found";
                return;
            }

            // A separate visible console runs uvicorn on port 8101. Its process is not tracked, so
            // this shell cannot stop it.
            var startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c start cmd /k uvicorn main:app --port 8101",
                WorkingDirectory = categorizationPath,
                UseShellExecute = true,
                CreateNoWindow = false
            };

            Process.Start(startInfo);

            // Give it a moment to start
            await Task.Delay(3000);
            await UpdateXGBoostStatusAsync();

            StatusMessage = IsXGBoostRunning ? "XGBoost service started" : "XGBoost service starting...";
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start XGBoost service");
            StatusMessage = $"Failed to start XGBoost service: {ex.Message}";
        }
    }

    #endregion

    #region Sidebar Account Methods

    /// <summary>
    /// Loads accounts for the sidebar based on the show balances setting.
    /// </summary>
    public async Task LoadSidebarAccountsAsync()
    {
        if (!_desktopSettingsService.ShowAccountBalancesInSidebar)
        {
            SidebarAccounts.Clear();
            OnPropertyChanged(nameof(ShowAccountBalances));
            return;
        }

        try
        {
            if (_mediator != null)
            {
                var query = new RenlaRa.Application.Accounts.Queries.GetAllAccounts.GetAllAccountsQuery(false, false);
                var accounts = await _mediator.Send(query);

                SidebarAccounts.Clear();
                // At most the first five accounts with status "Active" are shown, in the order the
                // query returns them.
                foreach (var account in accounts.Where(a => a.Status == "Active").Take(5))
                {
                    SidebarAccounts.Add(new SidebarAccountItem(account.Id, account.Name, account.CurrentBalance));
                }
            }
        }
        catch
        {
            // Silently fail - sidebar accounts are a nice-to-have feature
        }

        OnPropertyChanged(nameof(ShowAccountBalances));
    }

    /// <summary>
    /// Refreshes the Marketplace badge count to reflect unmapped fee transactions.
    /// </summary>
    public async Task RefreshMarketplaceBadgeAsync()
    {
        try
        {
            if (_mediator != null)
            {
                var count = await _mediator.Send(
                    new RenlaRa.Application.Marketplace.Queries.GetUnmappedFeeCount.GetUnmappedFeeCountQuery());

                // The item is found by its label text. Renaming "Marketplace" in
                // InitializeNavigationItems would break both badge paths.
                var navItem = NavigationItems.FirstOrDefault(n => n.Label == "Marketplace");
                if (navItem != null)
                    navItem.BadgeCount = count;
            }
        }
        catch { /* silently fail */ }
    }

    /// <summary>
    /// Receives Marketplace badge updates from other ViewModels.
    /// </summary>
    public void Receive(Marketplace.MarketplaceBadgeChangedMessage message)
    {
        // Update badge directly without re-fetching
        var navItem = NavigationItems.FirstOrDefault(n => n.Label == "Marketplace");
        if (navItem != null)
            navItem.BadgeCount = message.Value;
    }

    /// <summary>
    /// Gets whether sidebar account balances should be shown.
    /// </summary>
    public bool ShowAccountBalances => _desktopSettingsService.ShowAccountBalancesInSidebar && IsSidebarExpanded;

    /// <summary>
    /// Called when sidebar expanded state changes to notify computed properties.
    /// </summary>
    partial void OnIsSidebarExpandedChanged(bool value)
    {
        // ShowAccountBalances also depends on the sidebar state. Collapsing the sidebar hides
        // balances without touching the setting.
        OnPropertyChanged(nameof(ShowAccountBalances));
    }

    /// <summary>
    /// Called when the reconciled lock toggle changes to persist the preference.
    /// UnlockReconciledTransactions is the inverse of IsReconciledLocked.
    /// </summary>
    partial void OnIsReconciledLockedChanged(bool value)
    {
        if (_userPreferencesService != null)
        {
            // This writes back the inverse of the lock state, matching how the constructor read
            // it. The write happens on every change, including the first one made through the
            // generated setter.
            _userPreferencesService.UnlockReconciledTransactions = !value;
        }
        // The tooltip is computed from IsReconciledLocked, so it must be re-announced on every
        // change.
        OnPropertyChanged(nameof(ReconciledLockTooltip));
    }

    #endregion

    #region Style Properties

    /// <summary>
    /// Whether Plaid bank sync is available in the current license tier.
    /// </summary>
    public bool IsPlaidSyncAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.PlaidSync) ?? true;

    /// <summary>
    /// Whether cloud AI features are available in the current license tier.
    /// </summary>
    public bool IsCloudAIAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.CloudAI) ?? true;

    /// <summary>
    /// Whether PDF statement parsing is available in the current license tier.
    /// </summary>
    public bool IsPdfParsingAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.PdfParsing) ?? true;

    /// <summary>
    /// Whether advanced report generation is available in the current license tier.
    /// </summary>
    public bool IsAdvancedReportsAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.AdvancedReports) ?? true;

    /// <summary>
    /// Whether invoicing features are available in the current license tier.
    /// </summary>
    public bool IsInvoicingAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.Invoicing) ?? true;

    /// <summary>
    /// Whether investment tracking is available in the current license tier.
    /// </summary>
    public bool IsInvestmentTrackingAvailable => _featureGateService?.IsFeatureEnabled(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag.InvestmentTracking) ?? true;

    /// <summary>
    /// Whether data export is available in the current license tier.
    /// </summary>
    public bool IsDataExportAvailable => true; // Always available in all tiers

    /// <summary>
    /// Whether backup operations are available in the current license tier.
    /// </summary>
    public bool IsBackupAvailable => true; // Always available in all tiers

    /// <summary>
    /// Gets the current license tier display name for UI purposes.
    /// </summary>
    public string CurrentLicenseTier => _featureGateService?.GetCurrentTier().ToString() ?? "Free";

    /// <summary>
    /// Gets the required tier for a feature, or null if the feature is available.
    /// </summary>
    public RenlaRa.Infrastructure.Licensing.Models.LicenseTier? GetRequiredTierForFeature(
        RenlaRa.Infrastructure.Licensing.Models.FeatureFlag flag)
        => _featureGateService?.GetRequiredTier(flag);

    /// <summary>
    /// Gets or sets the current UI scale zoom level.
    /// </summary>
    public double ZoomLevel
    {
        get => _desktopSettingsService.InterfaceScale;
        set
        {
            // Values are clamped to 50–200 and then truncated to an int. For example, 250 becomes
            // 200 and 75.6 becomes 75. Setting an unchanged scale raises nothing.
            var scale = (int)Math.Clamp(value, 50, 200);
            if (_desktopSettingsService.InterfaceScale != scale)
            {
                _desktopSettingsService.InterfaceScale = scale;
                OnPropertyChanged(nameof(ZoomLevel));
                OnPropertyChanged(nameof(ZoomScale));
                OnPropertyChanged(nameof(ZoomLevelDisplay));
            }
        }
    }

    /// <summary>
    /// Gets the zoom level as a scale factor (1.0 = 100%).
    /// </summary>
    public double ZoomScale => ZoomLevel / 100.0;

    /// <summary>
    /// Gets the zoom level as a display string (e.g., "100%").
    /// </summary>
    public string ZoomLevelDisplay => $"{ZoomLevel:F0}%";

    #endregion

    #region Zoom Commands

    /// <summary>
    /// Increases the zoom level by 10%.
    /// </summary>
    [RelayCommand]
    private void ZoomIn()
    {
        // Steps are 10 points, capped at 200, so 195 becomes 200. The change notification comes
        // back through OnSettingChanged.
        var newScale = Math.Min(200, _desktopSettingsService.InterfaceScale + 10);
        _desktopSettingsService.InterfaceScale = newScale;
    }

    /// <summary>
    /// Decreases the zoom level by 10%.
    /// </summary>
    [RelayCommand]
    private void ZoomOut()
    {
        // Steps are 10 points with a floor of 50, so 55 becomes 50.
        var newScale = Math.Max(50, _desktopSettingsService.InterfaceScale - 10);
        _desktopSettingsService.InterfaceScale = newScale;
    }

    /// <summary>
    /// Resets the zoom level to 100%.
    /// </summary>
    [RelayCommand]
    private void ResetZoom()
    {
        _desktopSettingsService.InterfaceScale = 100;
    }

    #endregion

    #region Setting Changed Handler

    private void OnSetupWizardRequested(object? sender, EventArgs e)
    {
        // Show wizard when requested from settings
        _ = ShowSetupWizardAsync();
    }

    private void OnSettingChanged(object? sender, SettingChangedEventArgs e)
    {
        if (e.SettingName == "ShowAccountBalancesInSidebar")
        {
            _ = LoadSidebarAccountsAsync();
        }
        else if (e.SettingName == "InterfaceScale")
        {
            // Notify UI of zoom level change for immediate display update
            OnPropertyChanged(nameof(ZoomLevel));
            OnPropertyChanged(nameof(ZoomScale));
            OnPropertyChanged(nameof(ZoomLevelDisplay));
        }
        else if (e.SettingName.StartsWith("Feature") && e.SettingName.EndsWith("Enabled"))
        {
            // Rebuild navigation items when any feature toggle changes
            RefreshNavigationItems();
        }
        else if (e.SettingName == "AIStatus" || (e.SettingName.Contains("Enabled") || e.SettingName.EndsWith("ApiKey")) &&
                (e.SettingName.Contains("Llama") || e.SettingName.Contains("Claude") ||
                 e.SettingName.Contains("Gemini") || e.SettingName.Contains("OpenAI")))
        {
            // Update AI status when AI service settings change
            UpdateAIStatus();
        }
        else if (e.SettingName == "SimpleFinLastSync")
        {
            // Update Last Sync time display when sync completes
            UpdateLastSyncTimeDisplay();
        }
    }

    /// <summary>
    /// Updates the LastSyncTime property from settings for display in status bar.
    /// </summary>
    private void UpdateLastSyncTimeDisplay()
    {
        var lastSync = _desktopSettingsService.SimpleFinLastSync;
        if (lastSync.HasValue)
        {
            // Convert to local time for display
            var localTime = lastSync.Value.Kind == DateTimeKind.Utc
                ? lastSync.Value.ToLocalTime()
                : lastSync.Value;
            LastSyncTime = localTime.ToString("g");
        }
        else
        {
            LastSyncTime = "Never";
        }
    }

    #endregion

    #region AI Model Download

    /// <summary>
    /// Ensures the local AI model is downloaded if LocalLlama mode is enabled.
    /// </summary>
    private async Task EnsureLocalModelDownloadedAsync()
    {
        if (_modelDownloadService == null)
            return;

        // Check if LocalLlama is enabled
        if (_desktopSettingsService?.LocalLlamaEnabled != true)
        {
            return;
        }

        // Check if a model download is already in progress
        if (_modelDownloadService.IsDownloading)
        {
            return;
        }

        // Get model name from settings
        var modelName = _desktopSettingsService?.LocalLlamaSelectedModel;
        if (string.IsNullOrEmpty(modelName))
        {
            // With no selected model, this default name is used for the availability check and the
            // download.
            modelName = "llama-3.2-3b"; // Default model
        }

        // Check if model already exists
        if (_modelDownloadService.IsModelAvailable(modelName))
        {
            return;
        }

        // Start download (progress and completion are reported through the service events)
        await _modelDownloadService.EnsureModelDownloadedAsync(modelName);
    }

    /// <summary>
    /// Called when model download progress changes.
    /// </summary>
    private void OnModelDownloadProgressChanged(object? sender, ModelDownloadProgressEventArgs e)
    {
        // Ensure we're on the UI thread
        Dispatcher.UIThread.Post(() =>
        {
            IsModelDownloading = true;
            ModelDownloadProgress = e.ProgressPercent;
            ModelDownloadStatus = e.StatusMessage;
        });
    }

    /// <summary>
    /// Called when model download completes.
    /// </summary>
    private void OnModelDownloadCompleted(object? sender, ModelDownloadCompletedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            IsModelDownloading = false;
            // Progress is reset so the next download starts its bar from zero.
            ModelDownloadProgress = 0;
            ModelDownloadStatus = e.Success ? "Model ready" : $"Download failed: {e.ErrorMessage}";

            if (e.Success)
            {
                _logger?.LogInformation("Model download completed — refreshing AI status indicators");
                // A new model file changes ModelExists, so the indicators are refreshed only on
                // success.
                UpdateAIStatus();
            }

            // Clear status after a delay
            _ = Task.Delay(3000).ContinueWith(_ =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    if (!IsModelDownloading)
                    {
                        ModelDownloadStatus = string.Empty;
                    }
                });
            });
        });
    }

    #endregion
}
