using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application;
using RenlaRa.Application.AI;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.Services.Logging;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Views;
using RenlaRa.Desktop.Views.License;
using RenlaRa.Desktop.Views.Setup;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Bills;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Attachments;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Budgets;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Desktop.ViewModels.Chat;
using RenlaRa.Desktop.ViewModels.Customers;
using RenlaRa.Desktop.ViewModels.Dashboard;
using RenlaRa.Desktop.ViewModels.Dashboard.Widgets;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.ViewModels.Guide;
using RenlaRa.Desktop.ViewModels.Import;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;
using RenlaRa.Desktop.ViewModels.Migration;
using RenlaRa.Desktop.ViewModels.Invoices;
using RenlaRa.Desktop.ViewModels.License;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Desktop.ViewModels.Amazon;
using RenlaRa.Desktop.ViewModels.Marketplace;
using RenlaRa.Desktop.ViewModels.Investments;
using RenlaRa.Desktop.ViewModels.Mileage;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Desktop.ViewModels.Placeholders;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.ViewModels.Tools;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Desktop.ViewModels.Services;
using RenlaRa.Desktop.ViewModels.StatementExtractor;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.ViewModels.Setup;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.ViewModels.Vendors;
using RenlaRa.Desktop.ViewModels.Welcome;
using RenlaRa.Desktop.DependencyInjection;  // Multi-database provider registration
using RenlaRa.Infrastructure.AI;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.Banking;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Services;
using RenlaRa.Infrastructure.Licensing;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;
using RenlaRa.Infrastructure.MarketData;
using RenlaRa.Domain.AI;
using Serilog;
// The options class, not the Domain.AI entity of the same name.
using AISettings = RenlaRa.Application.Common.Settings.AISettings;

namespace RenlaRa.Desktop;

public partial class App : Avalonia.Application
{
    /// <summary>
    /// Evening theme variant.
    /// </summary>
    public static readonly ThemeVariant EveningTheme = new("Evening", ThemeVariant.Dark);

    /// <summary>
    /// Black theme variant name.
    /// </summary>
    public static readonly ThemeVariant BlackTheme = new("Black", ThemeVariant.Dark);

    public static readonly ThemeVariant SunsetTheme = new("Sunset", ThemeVariant.Light);

    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// Gets the service provider for dependency injection.
    /// </summary>
    public IServiceProvider? Services => _serviceProvider;

    /// <summary>
    /// Gets the current App instance.
    /// </summary>
    public static App? Current => Avalonia.Application.Current as App;

    /// <summary>
    /// Gets the main window if running as a desktop application.
    /// </summary>
    public static Avalonia.Controls.Window? MainWindow =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>
    /// Gets a service from the DI container.
    /// </summary>
    public static T? GetService<T>() where T : class
    {
        // This returns null before the provider is built or when the current application is not
        // this App.
        return Current?.Services?.GetService<T>();
    }

    /// <summary>
    /// Gets a required service from the DI container.
    /// </summary>
    public static T GetRequiredService<T>() where T : class
    {
        // The ?? covers a missing App or provider. GetRequiredService itself throws for an
        // unregistered type.
        return Current?.Services?.GetRequiredService<T>()
            ?? throw new InvalidOperationException($"Service {typeof(T).Name} not found");
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Configure QuestPDF license (Community license for open source/small business)
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

        // Configure Serilog BEFORE any other services are created
        // This MUST be first so all services can use the configured logger
        var services = new ServiceCollection();
        try
        {
            ConfigureServices(services);
            // _serviceProvider is assigned only here, and a failure rethrows below, so every later
            // line of this method can use the provider without a null check.
            _serviceProvider = services.BuildServiceProvider();
        }
        catch (Exception ex)
        {
            // CRITICAL: Write crash log immediately so we can diagnose startup failures
            CrashReportingService.WriteCrashLog(ex);
            throw; // Re-throw so user sees the error
        }

        // Pre-instantiate screenshot service for DI verification
        _ = _serviceProvider.GetService<IScreenshotService>();

        // A rule saved or deleted in the Rules Manager invalidates the categories; the rule engine
        // then reloads its database rules, so the next categorization uses them.
        _serviceProvider.GetRequiredService<ICacheInvalidationService>().CacheInvalidated += (_, e) =>
        {
            if (e.CacheType == CacheType.Categories &&
                _serviceProvider.GetService<RenlaRa.Application.AI.Rules.ICategorizationRuleEngine>() is RenlaRa.Application.AI.Rules.CategorizationRuleEngine ruleEngine)
                _ = ruleEngine.ReloadDatabaseRulesAsync();
        };

        // Pre-load settings SYNCHRONOUSLY before any UI is created
        // This ensures all consumers (AI settings, category cache settings, theme, etc.)
        // see the correct persisted values from the very first access — no timing races.
        // We use GetAwaiter().GetResult() deliberately here (startup only).
        try
        {
            var settingsService = _serviceProvider.GetRequiredService<IDesktopSettingsService>();
            // Task.Run moves LoadAsync onto a pool thread before the UI thread blocks on it. Its
            // awaits then resume on pool threads instead of posting back to the blocked UI thread,
            // which would deadlock.
            Task.Run(() => settingsService.LoadAsync()).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Non-fatal - will use defaults; log but continue startup
            Log.Warning(ex, "Failed to pre-load settings - using defaults");
        }

        // Initialize crash reporting early to catch startup crashes
        // Non-fatal - continue startup even if crash reporting fails to initialize
        try
        {
            var crashReportingService = _serviceProvider.GetRequiredService<ICrashReportingService>();
            crashReportingService.Initialize();
        }
        catch (Exception ex)
        {
            // Non-fatal - continue startup even if crash reporting fails
            Log.Warning(ex, "Failed to initialize crash reporting - continuing without it");
        }

        // Initialize Countly telemetry and start session
        // Non-fatal - continue startup even if telemetry fails
        // Run synchronously to ensure SDK is ready before any tracking calls
        try
        {
            var telemetryService = _serviceProvider.GetRequiredService<ITelemetryService>();
            // Same pattern as the settings load: the work runs on a pool thread so that blocking
            // the UI thread here cannot deadlock on a continuation that needs the UI thread.
            Task.Run(() => telemetryService.InitializeAsync()).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to initialize telemetry - continuing without it");
        }

        // Set up unhandled exception handlers
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            if (args.ExceptionObject is Exception ex)
            {
                // The provider may be null or already disposed when this fires. The
                // null-conditional calls keep the handler from throwing, and the static
                // WriteCrashLog works without the container.
                _serviceProvider?.GetService<ICrashReportingService>()?.CaptureException(ex);
                CrashReportingService.WriteCrashLog(ex);
            }
        };

        TaskScheduler.UnobservedTaskException += (sender, args) =>
        {
            _serviceProvider?.GetService<ICrashReportingService>()?.CaptureException(args.Exception);
            CrashReportingService.WriteCrashLog(args.Exception);
            // Marking the exception observed stops the runtime from handling it any further after
            // it has been logged.
            args.SetObserved();
        };

        // Mark startup timing
        var perfMetrics = _serviceProvider.GetRequiredService<RenlaRa.Desktop.Services.Performance.IPerformanceMetrics>();
        perfMetrics.MarkStartupBegin();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var rootViewModel = _serviceProvider.GetRequiredService<RootViewModel>();

            // Parse command line arguments
            var args = desktop.Args ?? Array.Empty<string>();
            Console.WriteLine($"[App] Command line args: [{string.Join(", ", args)}]");

            if (args.Length > 0)
            {
                // Look for --database=<path> argument for opening a specific .db file
                var databaseArg = args.FirstOrDefault(a => a.StartsWith("--database=") || a.StartsWith("--file="));
                if (databaseArg != null)
                {
                    // Use Split with 2 limit and trim quotes to handle paths with '=' signs
                    var fullPath = databaseArg.Split('=', 2)[1].Trim('"');
                    Console.WriteLine($"[App] Parsed database path from args: {fullPath}");
                    Console.WriteLine($"[App] File exists: {File.Exists(fullPath)}");
                    rootViewModel.StartupFilePath = fullPath;
                }
                else if (!args[0].StartsWith("-") && File.Exists(args[0]))
                {
                    // First argument is a path to an existing file
                    Console.WriteLine($"[App] Parsed positional file path: {args[0]}");
                    rootViewModel.StartupFilePath = args[0];
                }
                else if (args.Contains("--e2e-test"))
                {
                    // E2E test mode - skip welcome screen and use default database
                    Console.WriteLine($"[App] E2E test mode enabled");
                    rootViewModel.IsE2ETestMode = true;
                }
            }

            // The startup path and test mode are set on the root view model before the window
            // receives it as its DataContext.
            desktop.MainWindow = new MainWindow
            {
                DataContext = rootViewModel,
            };

            // Show EULA dialog on first run (GDPR compliance)
            desktop.MainWindow.Opened += async (_, _) =>
            {
                perfMetrics.MarkStartupComplete();
                // Start telemetry session tracking
                try
                {
                    _serviceProvider?.GetService<ITelemetryService>()?.TrackSessionStart();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Failed to start telemetry session");
                }

                // ContinueAfterEula is reached only after the dialog has closed. When EULA
                // acceptance is already stored, it is reached straight away.
                await CheckEulaOnFirstRunAsync(desktop.MainWindow);

                // Now that EULA is handled (accepted or app will shut down), continue background services
                (desktop.MainWindow?.DataContext as RootViewModel)?.ContinueAfterEula();

                // Start IPC cache notification listener for cross-instance sync
                try
                {
                    var ipcNotifier = _serviceProvider?.GetService<IInterProcessCacheNotifier>();
                    // StartAsync is not awaited, so only exceptions it throws before its first
                    // await reach this catch.
                    ipcNotifier?.StartAsync();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Failed to start IPC notifier - cross-instance sync disabled");
                }

                // Start PDF extraction service in background (non-blocking)
                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (_serviceProvider != null)
                        {
                            var pdfServiceManager = _serviceProvider.GetService<IPdfServiceManager>();
                            var connectionService = _serviceProvider.GetService<IDatabaseConnectionService>();
                            if (pdfServiceManager != null && connectionService != null)
                            {
                                // The service's switch is in the company file's AI settings, so
                                // wait for a file to be open before reading it.
                                for (int attempt = 0; attempt < 60 && !connectionService.IsConnected; attempt++)
                                    await Task.Delay(TimeSpan.FromSeconds(1));
                                if (!connectionService.IsConnected) return;
                                await pdfServiceManager.EnsureRunningAsync();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to start PDF extraction service");
                    }
                });

                // Initialize NSI merchant data in background on first run
                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (_serviceProvider != null)
                        {
                            var nsiInitialized = await Infrastructure.AI.DependencyInjection.InitializeNSIDataAsync(_serviceProvider);
                            if (nsiInitialized)
                            {
                                Log.Information("NSI merchant data initialized successfully");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to initialize NSI merchant data");
                    }
                });

                // Auto-purge excluded transactions older than 30 days on startup
                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (_serviceProvider != null)
                        {
                            var connectionService = _serviceProvider.GetService<IDatabaseConnectionService>();
                            if (connectionService != null)
                            {
                                // Wait for lazy DB connection before querying
                                for (int attempt = 0; attempt < 60 && !connectionService.IsConnected; attempt++)
                                    await Task.Delay(TimeSpan.FromSeconds(1));
                                if (!connectionService.IsConnected) return;

                                var mediator = _serviceProvider.GetService<IMediator>();
                                if (mediator != null)
                                {
                                    // The argument 30 is the age in days past which excluded
                                    // transactions are purged.
                                    var count = await mediator.Send(
                                        new RenlaRa.Application.Transactions.Commands.PurgeExpiredExcludedTransactions.PurgeExpiredExcludedTransactionsCommand(30));
                                    if (count > 0)
                                        Log.Information("Auto-purged {Count} excluded transactions older than 30 days", count);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to auto-purge expired excluded transactions");
                    }
                });

                // Check for overdue reconciliations on startup
                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (_serviceProvider != null)
                        {
                            var connectionService2 = _serviceProvider.GetService<IDatabaseConnectionService>();
                            if (connectionService2 != null)
                            {
                                // Wait for lazy DB connection before querying
                                for (int attempt = 0; attempt < 60 && !connectionService2.IsConnected; attempt++)
                                    await Task.Delay(TimeSpan.FromSeconds(1));
                                if (!connectionService2.IsConnected) return;
                                // Once connected, it waits a further 3 seconds before querying.
                                await Task.Delay(TimeSpan.FromSeconds(3));

                                var mediator = _serviceProvider.GetService<IMediator>();
                                var notificationService = _serviceProvider.GetService<INotificationService>();
                                if (mediator != null && notificationService != null)
                                {
                                    var schedules = await mediator.Send(new RenlaRa.Application.Reconciliation.Queries.GetReconciliationSchedule.GetReconciliationScheduleQuery());
                                    // Only IsDue items count toward the message. IsOverdue is
                                    // counted within that set. Example: three due accounts, one of
                                    // them overdue, gives "3 accounts are due for reconciliation
                                    // (1 overdue)".
                                    var overdue = schedules.Where(s => s.IsDue).ToList();
                                    if (overdue.Count > 0)
                                    {
                                        var overdueCount = overdue.Count(s => s.IsOverdue);
                                        var message = overdue.Count == 1
                                            ? $"{overdue[0].AccountName} is due for reconciliation"
                                            : $"{overdue.Count} accounts are due for reconciliation";
                                        if (overdueCount > 0) message += $" ({overdueCount} overdue)";
                                        // This task runs on a pool thread, so the notification is
                                        // posted to the UI thread.
                                        Dispatcher.UIThread.Post(() =>
                                        {
                                            notificationService.ShowWarning(message, "Reconciliation Reminder", TimeSpan.FromSeconds(10));
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to check reconciliation reminders on startup");
                    }
                });

                // First run: the licence step (activation or the free tier) comes before the AI setup
                await CheckLicenseOnFirstRunAsync(desktop.MainWindow);

                // Check if AI setup is needed on first run
                await CheckAISetupOnFirstRunAsync(desktop.MainWindow);

                // Start background update check loop if auto-check is enabled
                _ = StartUpdateCheckLoopAsync();
            };

            // Cleanup on shutdown
            desktop.ShutdownRequested += (_, _) =>
            {
                try
                {
                    // The model download is cancelled first so it does not keep writing while the
                    // other services are torn down.
                    _serviceProvider?.GetService<IModelDownloadService>()?.CancelDownload();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error cancelling model download during shutdown");
                }

                // Stop IPC notifier
                try
                {
                    var ipcNotifier = _serviceProvider?.GetService<IInterProcessCacheNotifier>();
                    if (ipcNotifier != null)
                    {
                        // The shutdown handler blocks until the notifier has stopped, and only
                        // then is the notifier disposed.
                        ipcNotifier.StopAsync().GetAwaiter().GetResult();
                        ipcNotifier.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error stopping IPC notifier during shutdown");
                }

                // Only shut down PDF service and other shared resources
                // when THIS instance is the last RenlaRa running.
                // Other instances share the same PDF Unix socket and token file.
                try
                {
                    // Processes are matched by name only. Any other process with the same name
                    // counts as another instance and keeps the shared PDF service alive.
                    var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    var otherInstances = System.Diagnostics.Process
                        .GetProcessesByName(currentProcess.ProcessName)
                        .Count(p => p.Id != currentProcess.Id);

                    if (otherInstances > 0)
                    {
                        Log.Information(
                            "Skipping PDF service shutdown — {Count} other RenlaRa instance(s) still running",
                            otherInstances);
                    }
                    else
                    {
                        (_serviceProvider?.GetService<IPdfServiceManager>() as IDisposable)?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error disposing PDF service during shutdown");
                }

                try
                {
                    (_serviceProvider?.GetService<ICrashReportingService>() as IDisposable)?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error disposing crash reporting during shutdown");
                }

                // Stop telemetry session and flush pending data
                try
                {
                    var telemetryService = _serviceProvider?.GetService<ITelemetryService>();
                    // The session end is tracked before disposal so the data flushed on dispose
                    // includes it.
                    telemetryService?.TrackSessionEnd();
                    (telemetryService as IDisposable)?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error disposing telemetry during shutdown");
                }
            };
        }

        // The base call comes last, after the main window has been assigned.
        base.OnFrameworkInitializationCompleted();
    }

    private void ConfigureServices(IServiceCollection services)
    {
        // Build configuration from appsettings.json
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddUserSecrets<App>(optional: true) // Load API keys from user secrets in dev
            .Build();
        // The JSON file and user secrets are both optional, so a missing appsettings.json leaves
        // every section empty and defaults apply.
        services.AddSingleton<IConfiguration>(configuration);

        // Add async logging infrastructure (FIRST - so all services can use ILogger<T>)
        RenlaRa.Desktop.Services.Logging.LoggingConfiguration.AddRenlaRaLogging(services);

        // Log application startup
        Log.Information("========================================");
        Log.Information("RenlaRa Desktop starting up");
        Log.Information("Log directory: {LogDirectory}", RenlaRa.Desktop.Services.Logging.LoggingConfiguration.LogDirectory);
        Log.Information("========================================");

        // Performance metrics
        services.AddSingleton<RenlaRa.Desktop.Services.Performance.IPerformanceMetrics,
            RenlaRa.Desktop.Services.Performance.PerformanceMetrics>();

        // Edition-specific services
        services.AddSingleton<IAppSettingsService, AppSettingsService>();

        // Desktop services
        services.AddSingleton<IFileManagementService, FileManagementService>();
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<IBackgroundOperationManager, BackgroundOperationManager>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<IDesktopSettingsService, DesktopSettingsService>();
        // Both interfaces resolve to the same singleton instance, so appearance changes and other
        // settings share one state and one save path.
        services.AddSingleton<IAppearanceSettings>(sp => sp.GetRequiredService<IDesktopSettingsService>());
        services.AddSingleton<IEmailConfigurationProvider, DesktopEmailConfigurationProvider>();
        services.AddSingleton<Application.Common.Interfaces.ICompanyInfoProvider, CompanyInfoProvider>();
        services.AddSingleton<IViewModeService, ViewModeService>();
        services.AddSingleton<IBackupService, BackupService>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<IStartupService, StartupService>();
        services.AddSingleton<IModelDownloadService, ModelDownloadService>();
        services.AddSingleton<Application.AI.Interfaces.ICudaAccelerationService, CudaAccelerationService>();
        services.AddSingleton<IPlaywrightDriverService, PlaywrightDriverService>();
        services.AddSingleton<IAIStatusManager, AIStatusManager>();
        services.AddSingleton<IUserGuideService, UserGuideService>();
        services.AddSingleton<Services.IDocSearchService, DocSearchService>();
        services.AddSingleton<Services.IAttachmentPreviewService, AttachmentPreviewService>();
        services.AddSingleton<ICrashReportingService, CrashReportingService>();
        services.AddSingleton<ITelemetryService, TelemetryService>();
        services.AddSingleton<IPdfServiceManager, PdfServiceManager>();
        services.AddSingleton<IPdfRendererService, PdfRendererService>();
        services.AddSingleton<IPrintService, PrintService>();
        services.AddSingleton<IScreenshotService, ScreenshotService>();
        services.AddSingleton<IReportDocumentService, ReportDocumentService>();
        services.AddSingleton<ITransactionExportService, TransactionExportService>();
        services.AddSingleton<IInvoiceExportService, InvoiceExportService>();
        services.AddSingleton<IScopedMediator, ScopedMediator>();
        services.AddSingleton<ISimpleFinSyncService, SimpleFinSyncService>();
        services.AddSingleton<ISnapTradeSyncService, SnapTradeSyncService>();
        services.AddSingleton<ISampleDatabaseService, SampleDatabaseService>();
        services.AddSingleton<Application.Common.Interfaces.IBudgetAlertService, Application.Budgets.Services.BudgetAlertService>();
        services.AddSingleton<Application.Common.Interfaces.IScheduleGenerationService, Application.Scheduling.Services.ScheduleGenerationService>();

        // API Resilience Framework - Recurring Invoice Generation & Category Prioritization
        services.AddSingleton<Application.Common.Interfaces.IRecurringInvoiceGenerationService, Application.RecurringInvoices.Services.RecurringInvoiceGenerationService>();
        services.AddSingleton<Application.Budgets.Services.ICategoryPriorityService, Application.Budgets.Services.CategoryPriorityService>();
        services.AddTransient<Application.Budgets.Services.ISmartBudgetAllocator, Application.Budgets.Services.SmartBudgetAllocator>();

        // Batch operations
        services.AddSingleton<Services.BatchUndoService>();

        // Database Migration Wizard
        services.AddTransient<Application.Migration.IDatabaseMigrationService, Services.DatabaseMigrationService>();

        // Property valuation background service (checks for stale properties on startup)
        services.AddSingleton<Services.PropertyValuationStartupService>();

        // ViewModels - RootViewModel is singleton to maintain ServiceProvider mode across navigation
        services.AddSingleton<RootViewModel>();
        services.AddTransient<AppShellViewModel>();

        // MainWindowViewModel is singleton to preserve state during navigation
        services.AddSingleton<MainWindowViewModel>();

        // Factory for AppShellViewModel to avoid capturing ServiceProvider in closure
        services.AddSingleton<Func<AppShellViewModel>>(sp => () => sp.GetRequiredService<AppShellViewModel>());

        // Factory for WelcomeViewModel to avoid capturing ServiceProvider in closure during navigation
        services.AddSingleton<Func<WelcomeViewModel>>(sp => () => sp.GetRequiredService<WelcomeViewModel>());

        services.AddTransient<WelcomeViewModel>();
        services.AddTransient<NewFileWizardViewModel>();

        // AI Setup Dialog (first-run wizard for local Llama model)
        services.AddTransient<AISetupDialogViewModel>();

        // EULA Dialog (first-run GDPR acceptance)
        services.AddTransient<EulaDialogViewModel>();

        // Database Migration Wizard
        services.AddTransient<MigrateDatabaseViewModel>();

        // Dashboard
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<NetWorthWidgetViewModel>();
        services.AddTransient<AccountsSummaryWidgetViewModel>();
        services.AddTransient<SpendingWidgetViewModel>();
        services.AddTransient<RecentTransactionsWidgetViewModel>();
        services.AddTransient<ActionItemsWidgetViewModel>();
        services.AddTransient<UncategorizedTransactionsWidgetViewModel>();
        services.AddTransient<CashFlowChartWidgetViewModel>();
        services.AddTransient<SpendingPieChartWidgetViewModel>();
        services.AddTransient<SubscriptionsWidgetViewModel>();
        services.AddTransient<UpcomingInvoicesWidgetViewModel>();
        services.AddTransient<ViewModels.Subscriptions.SubscriptionListViewModel>();

        // Accounts
        services.AddTransient<AccountListViewModel>();
        services.AddTransient<AccountEditorViewModel>();

        // Transactions
        services.AddTransient<TransactionListViewModel>();
        services.AddTransient<QuickAddViewModel>();
        services.AddTransient<TransactionEditorViewModel>();
        services.AddTransient<SplitEditorViewModel>();

        // Categories
        services.AddTransient<CategoryManagerViewModel>();
        services.AddTransient<CategoryEditorViewModel>();

        // Import (with multi-account support)
        services.AddTransient<ImportWizardViewModel>();
        services.AddTransient<FileSelectionStepViewModel>();
        services.AddTransient<AccountSelectionStepViewModel>();
        services.AddTransient<QuickAccountDialogViewModel>();
        services.AddTransient<QboMigrationWizardViewModel>();
        services.AddTransient<ViewModels.Import.Templates.TemplateEditorViewModel>();

        // Reconciliation
        services.AddTransient<ReconciliationCenterViewModel>();
        services.AddTransient<ReconciliationViewModel>();
        services.AddTransient<StartReconciliationViewModel>();
        services.AddTransient<ReconciliationHistoryViewModel>();
        services.AddTransient<QuickAddReconciliationTransactionViewModel>();

        // Reports
        services.AddTransient<ReportGalleryViewModel>();
        services.AddTransient<SpendingByCategoryReportViewModel>();
        services.AddTransient<SpendingByPayeeReportViewModel>();
        services.AddTransient<IncomeVsExpenseReportViewModel>();
        services.AddTransient<CashFlowReportViewModel>();
        services.AddTransient<NetWorthReportViewModel>();
        services.AddTransient<ScheduleCReportViewModel>();
        services.AddTransient<ProfitLossReportViewModel>();
        services.AddTransient<BalanceSheetReportViewModel>();

        // Tax Reports
        services.AddTransient<Report1099SummaryViewModel>();

        // Advanced Financial Reports
        services.AddTransient<ARAgingReportViewModel>();
        services.AddTransient<InvoicePaymentsReportViewModel>();

        // Comprehensive Reports
        services.AddTransient<BudgetVsActualReportViewModel>();
        services.AddTransient<LoanSummaryReportViewModel>();
        services.AddTransient<LoanDetailReportViewModel>();
        services.AddTransient<LoanPayoffProjectionReportViewModel>();
        services.AddTransient<CreditCardSummaryReportViewModel>();
        services.AddTransient<AssetSummaryReportViewModel>();
        services.AddTransient<InvestmentPortfolioReportViewModel>();
        services.AddTransient<AssetAllocationReportViewModel>();
        services.AddTransient<SpendingTrendsReportViewModel>();
        services.AddTransient<TaxSummaryReportViewModel>();
        services.AddTransient<ProfitLossComparisonViewModel>();

        // Loans
        services.AddTransient<LoanCenterViewModel>();

        // Settings
        services.AddTransient<SettingsShellViewModel>();
        services.AddTransient<GeneralSettingsViewModel>();
        services.AddTransient<AppearanceSettingsViewModel>();
        services.AddTransient<AISettingsViewModel>();
        services.AddTransient<MarketDataSettingsViewModel>();
        services.AddTransient<BackupSettingsViewModel>();
        services.AddTransient<ShortcutsViewModel>();
        services.AddTransient<AboutViewModel>();

        // Bank Sync (SimpleFIN)
        services.AddTransient<BankConnectionsViewModel>();
        services.AddTransient<BankSetupWizardViewModel>();

        // Scheduled Transactions
        services.AddTransient<ScheduledTransactionsViewModel>();
        services.AddTransient<ScheduledTransactionDialogViewModel>();
        services.AddTransient<UpcomingScheduledWidgetViewModel>();

        // Bill Reminders
        services.AddTransient<BillRemindersViewModel>();
        services.AddTransient<BillReminderDialogViewModel>();
        services.AddTransient<MarkBillPaidDialogViewModel>();
        services.AddTransient<UpcomingBillsWidgetViewModel>();

        // Budget Management
        services.AddTransient<AnnualBudgetViewModel>();
        services.AddTransient<BudgetCategoryDialogViewModel>();
        services.AddTransient<BudgetStatusWidgetViewModel>();

        // Mileage Tracking
        services.AddTransient<MileageLogViewModel>();
        services.AddTransient<MileageTripDialogViewModel>();
        services.AddTransient<VehicleManagementViewModel>();
        services.AddTransient<VehicleDialogViewModel>();
        services.AddTransient<MileageSummaryWidgetViewModel>();

        // Customer Management
        services.AddTransient<CustomersViewModel>();
        services.AddTransient<CustomerEditorDialogViewModel>();

        // Service Management
        services.AddTransient<ServicesViewModel>();
        services.AddTransient<ServiceEditorDialogViewModel>();
        services.AddTransient<ServicePickerViewModel>();

        // Invoice Management
        services.AddTransient<InvoicesViewModel>();
        services.AddTransient<InvoiceEditorViewModel>();
        services.AddTransient<InvoiceDetailViewModel>();
        services.AddTransient<LineItemDialogViewModel>();
        services.AddTransient<InvoiceItemViewModel>();
        services.AddTransient<InvoiceNumberSettingsDialogViewModel>();
        services.AddTransient<RecordPaymentDialogViewModel>();
        services.AddTransient<TransactionPickerDialogViewModel>();

        // Recurring Invoices
        services.AddTransient<RecurringInvoicesViewModel>();
        services.AddTransient<RecurringInvoiceEditorViewModel>();
        services.AddTransient<RecurringInvoiceInstallmentActions>();
        services.AddTransient<GeneratedInvoicesViewModel>();
        services.AddTransient<RecurringInvoiceItemViewModel>();
        services.AddTransient<RecurringLineItemDialogViewModel>();

        // Attachment Management
        services.AddTransient<AttachmentManagerViewModel>();
        services.AddTransient<AttachmentPanelViewModel>();
        services.AddTransient<AttachmentViewerViewModel>();
        services.AddTransient<PhoneCaptureDialogViewModel>();

        // Vendor Management
        services.AddTransient<VendorsViewModel>();
        services.AddTransient<VendorEditorDialogViewModel>();

        // Payee Management
        services.AddTransient<PayeesViewModel>();

        // File Security Dialog
        services.AddTransient<FileSecurityDialogViewModel>();

        // Database Password Dialog
        services.AddTransient<DatabasePasswordDialogViewModel>();

        // API Key Passphrase Dialogs
        services.AddTransient<PassphraseUnlockDialogViewModel>();
        services.AddTransient<ChangePassphraseDialogViewModel>();

        // Investments
        services.AddTransient<InvestmentShellViewModel>();
        services.AddTransient<HoldingsViewModel>();
        services.AddTransient<InvestmentTransactionsViewModel>();
        services.AddTransient<SecurityLookupDialogViewModel>();
        services.AddTransient<InvestmentTransactionDialogViewModel>();
        services.AddTransient<UpdatePricesDialogViewModel>();
        services.AddTransient<ViewModels.Investments.PortfolioSummaryWidgetViewModel>();

        // Banking Center
        services.AddTransient<BankingCenterViewModel>();

        // Marketplace Sales Tax Integration
        services.AddTransient<MarketplaceDashboardViewModel>();
        services.AddTransient<MarketplaceWizardViewModel>();
        services.AddTransient<SettlementImportViewModel>();
        services.AddTransient<ReviewQueueViewModel>();
        services.AddTransient<SettlementDetailViewModel>();

        // Rules Manager
        services.AddTransient<RulesManagerViewModel>();
        services.AddTransient<RuleEditorViewModel>();
        services.AddTransient<ViewModels.Marketplace.ConnectionManagementViewModel>();
        services.AddTransient<MarketplaceProfitabilityViewModel>();
        services.AddTransient<ViewModels.Reports.MarketplaceFeeTrendsReportViewModel>();
        services.AddTransient<ViewModels.Reports.MarketplaceMonthlyComparisonReportViewModel>();
        services.AddTransient<ViewModels.Reports.MarketplaceProductProfitReportViewModel>();
        services.AddTransient<MarketplaceShellViewModel>();
        services.AddTransient<MarketplaceFeeTrendsViewModel>();
        services.AddTransient<MarketplaceTaxCenterViewModel>();
        services.AddTransient<MarketplaceHealthCheckViewModel>();
        services.AddTransient<ProductCostDialogViewModel>();

        // Amazon Shopping Integration
        services.AddTransient<IAmazonAutoSyncService, AmazonAutoSyncService>();
        services.AddTransient<Application.Statements.Services.IStatementFetchService, StatementFetchService>();
        services.AddTransient<Application.Statements.Services.IGeminiPageAnalyzer, GeminiPageAnalyzer>();
        services.AddTransient<Application.Statements.Services.IStatementFileWatcherService, StatementFileWatcherService>();
        services.AddTransient<AmazonSyncViewModel>();
        services.AddTransient<AmazonMatchingAssistantViewModel>();

        // AI Assistant Chat
        services.AddTransient<AIAssistantViewModel>();

        // Transaction Recategorization Tool
        services.AddTransient<RecategorizationToolViewModel>();

        // Multi-Instance Architecture Services (Singleton for consistency)
        services.AddSingleton<IInterProcessCacheNotifier, NamedPipeCacheNotifier>();
        services.AddSingleton<ICacheInvalidationService, CacheInvalidationService>();

        // Statement Extractor Wizard
        services.AddTransient<StatementExtractorWizardViewModel>();

        // User Guide
        services.AddTransient<UserGuideViewModel>();

        // Setup Wizard (shared state)
        services.AddTransient<SetupWizardViewModel>();

        // Setup Wizard Steps
        services.AddTransient<BusinessTypeStepViewModel>();
        services.AddTransient<FeatureSelectionStepViewModel>();
        services.AddTransient<AmazonSetupStepViewModel>();
        services.AddTransient<CategorizationAssistantIntroStepViewModel>();
        services.AddTransient<BankSyncStepViewModel>();
        services.AddTransient<InvestmentSyncStepViewModel>();
        services.AddTransient<AICategoryStepViewModel>();
        services.AddTransient<ImportDataStepViewModel>();
        services.AddTransient<BackupSetupStepViewModel>();
        services.AddTransient<PrivacySetupStepViewModel>();
        services.AddTransient<MarketplaceSetupStepViewModel>();

        // Setup Wizard Steps (Factories for dependency injection)
        services.AddSingleton<Func<SetupWizardViewModel>>(sp => () => sp.GetRequiredService<SetupWizardViewModel>());
        // These step factories build steps directly with the shared WizardState, not through the
        // container, so constructor changes must be mirrored here.
        services.AddSingleton<Func<WizardState, BusinessTypeStepViewModel>>(sp =>
            state => new BusinessTypeStepViewModel(state));
        services.AddSingleton<Func<WizardState, FeatureSelectionStepViewModel>>(sp =>
            state => new FeatureSelectionStepViewModel(state));
        services.AddSingleton<Func<WizardState, AmazonSetupStepViewModel>>(sp =>
            state => new AmazonSetupStepViewModel(state));
        services.AddSingleton<Func<WizardState, CategorizationAssistantIntroStepViewModel>>(sp =>
            state => new CategorizationAssistantIntroStepViewModel(state));
        services.AddSingleton<Func<WizardState, BankSyncStepViewModel>>(sp =>
            state => new BankSyncStepViewModel(state));
        services.AddSingleton<Func<WizardState, InvestmentSyncStepViewModel>>(sp =>
            state => new InvestmentSyncStepViewModel(state));
        // GetService returns null when a service is not registered, so this step must accept null
        // for both the download and the hardware services.
        services.AddSingleton<Func<WizardState, AICategoryStepViewModel>>(sp =>
            state => new AICategoryStepViewModel(state, sp.GetService<IModelDownloadService>(), sp.GetService<Application.AI.Interfaces.IHardwareDetectionService>()));
        services.AddSingleton<Func<WizardState, ImportDataStepViewModel>>(sp =>
            state => new ImportDataStepViewModel(state));
        services.AddSingleton<Func<WizardState, BackupSetupStepViewModel>>(sp =>
            state => new BackupSetupStepViewModel(state));
        services.AddSingleton<Func<WizardState, PrivacySetupStepViewModel>>(sp =>
            state => new PrivacySetupStepViewModel(state));
        services.AddSingleton<Func<WizardState, MarketplaceSetupStepViewModel>>(sp =>
            state => new MarketplaceSetupStepViewModel(state));

        // License Activation Dialog (first-run wizard)
        services.AddTransient<LicenseActivationViewModel>();

        // Placeholder ViewModels for features not yet implemented
        services.AddTransient<AccountsPlaceholderViewModel>();
        services.AddTransient<TransactionsPlaceholderViewModel>();
        services.AddTransient<BudgetPlaceholderViewModel>();
        services.AddTransient<InvestmentsPlaceholderViewModel>();
        services.AddTransient<ReportsPlaceholderViewModel>();
        services.AddTransient<SettingsPlaceholderViewModel>();

        // MediatR - register handlers from Application assembly
        Application.DependencyInjection.AddApplication(services);

        // CRITICAL: Register base Mediator class as transient
        // TransientServiceHandlerInterceptor uses CreateInstanceFactory(typeof(Mediator))
        // This registration ensures the factory can instantiate it
        services.AddTransient<MediatR.Mediator>();

        // Override IMediator with scoped version for desktop (prevents DbContext concurrency issues)
        services.AddSingleton<MediatR.IMediator, Services.DesktopScopedMediator>();

        // AI Configuration - bind configuration BEFORE AddAICategorizationServices
        // so that IOptions<AISettings> resolves to the configured instance
        services.Configure<AISettings>(configuration.GetSection("AI"));

        // Post-configure: override appsettings defaults with user preferences from DesktopSettingsService
        // This ensures web search toggles (which users change via the UI) take precedence
        services.AddSingleton<Microsoft.Extensions.Options.IPostConfigureOptions<AISettings>>(sp =>
        {
            // The desktop settings are read when the options instance is built. For IOptions<T>
            // that happens once, which is why settings are loaded synchronously at startup before
            // anything can resolve these options.
            var desktopSettings = sp.GetRequiredService<IDesktopSettingsService>();
            return new Microsoft.Extensions.Options.PostConfigureOptions<AISettings>(null, options =>
            {
                options.EnableWebSearchEnrichment = desktopSettings.EnableWebSearchEnrichment;
                options.EnableGoogleSearchFallback = desktopSettings.EnableGoogleSearch;
                options.PreferGoogleOverDuckDuckGo = desktopSettings.PreferGoogleOverDuckDuckGo;
                options.PreferCloudOverLocalLLM = desktopSettings.PreferCloudOverLocalLLM;
            });
        });

        // AI Categorization Engine
        services.AddAICategorizationServices();

        // Amazon Integration Configuration
        services.Configure<AmazonSettings>(configuration.GetSection("Amazon"));

        // Multi-database support: Register all compiled-in providers
        services.AddAllDatabaseProviders();

        // Infrastructure - uses dynamic database path
        Infrastructure.Data.DependencyInjection.AddInfrastructureDataWithDynamicPath(services);

        // Banking (SimpleFIN integration)
        Infrastructure.Banking.DependencyInjection.AddBankingInfrastructure(services, configuration);

        // Licensing (edition management)
        Infrastructure.Licensing.DependencyInjection.AddLicensing(services, configuration);

        // AI Infrastructure (Claude API, etc.)
        Infrastructure.AI.DependencyInjection.AddInfrastructureAI(services, configuration);

        // LocalLlama settings: read from SQLite settings (DesktopSettingsService) instead of appsettings.json
        // This ensures user choices in the AI Setup wizard persist across restarts
        services.AddSingleton<Microsoft.Extensions.Options.IPostConfigureOptions<LocalLlamaSettings>>(sp =>
        {
            var desktopSettings = sp.GetRequiredService<IDesktopSettingsService>();
            // This runs after the infrastructure registrations, so the persisted wizard choices
            // override LocalLlama values from configuration. A null name covers all named
            // instances.
            return new Microsoft.Extensions.Options.PostConfigureOptions<LocalLlamaSettings>(null, options =>
            {
                options.Enabled = desktopSettings.LocalLlamaEnabled;
                options.ModelPath = desktopSettings.LocalLlamaModelPath;
                // The (uint) cast runs unchecked by default, so a negative stored context size
                // wraps around; for example -1 becomes 4294967295.
                options.ContextSize = (uint)desktopSettings.LocalLlamaContextSize;
                options.GpuLayerCount = desktopSettings.LocalLlamaGpuLayerCount;
                options.Temperature = (float)desktopSettings.LocalLlamaTemperature;
                options.MaxTokens = desktopSettings.LocalLlamaMaxTokens;
                options.ThreadCount = desktopSettings.LocalLlamaThreadCount;
                options.LazyInitialization = desktopSettings.LocalLlamaLazyInit;
                options.TimeoutSeconds = desktopSettings.LocalLlamaTimeoutSeconds;
            });
        });

        // API Key Encryption Service (singleton - shared passphrase state across all consumers)
        services.AddSingleton<IApiKeyEncryptionService, ApiKeyEncryptionService>();

        // Per-Instance Settings Services
        services.AddSingleton<IInstanceKeyCache, InstanceKeyCache>();
        services.AddSingleton<IInstanceSettingsService, InstanceSettingsService>();
        services.AddSingleton<IInstanceSettingsMigrator, InstanceSettingsMigrator>();
        services.AddSingleton<IServerCredentialPromptService, ServerCredentialPromptService>();

        // Market Data Infrastructure (stock/crypto prices)
        Infrastructure.MarketData.DependencyInjection.AddMarketDataServices(services);

        // Market Data Settings Provider
        services.AddSingleton<IMarketDataSettingsProvider, MarketDataSettingsProvider>();

        // AI API Settings (centralized/global AI key — shared across all instances)
        services.AddSingleton<IGlobalAIKeyProvider, GlobalAIKeyProvider>();
        services.AddSingleton<IChatAISettingsProvider>(sp =>
        {
            var repo = sp.GetRequiredService<IAISettingsRepository>();
            var globalKeyProvider = sp.GetRequiredService<IGlobalAIKeyProvider>();
            var localLlamaService = sp.GetService<ILocalLlamaService>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<Infrastructure.Data.Services.DatabaseAISettingsProvider>>();
            // The settings are kept from the first read; closing the file drops them, so the next
            // read takes those of the file open then.
            sp.GetRequiredService<IDatabaseConnectionService>().Disconnected += (_, _) => sp.GetRequiredService<IChatAISettingsProvider>().InvalidateCache();

            // The container decides which provider is built. When ILocalLlamaService is
            // registered, the lambda reads ModelExists on every call, so a model downloaded later
            // is seen without restarting.
            if (localLlamaService != null)
            {
                return new Infrastructure.Data.Services.DatabaseAISettingsProvider(
                    repo, globalKeyProvider,
                    () => localLlamaService.ModelExists,
                    logger);
            }
            // Without a local model service, the provider is built with only the repository and
            // the global key provider.
            return new Infrastructure.Data.Services.DatabaseAISettingsProvider(repo, globalKeyProvider);
        });

    }

    private async Task CheckEulaOnFirstRunAsync(Avalonia.Controls.Window mainWindow)
    {
        if (_serviceProvider == null)
            return;

        try
        {
            var settingsService = _serviceProvider.GetRequiredService<IDesktopSettingsService>();

            if (settingsService.HasAcceptedEula)
            {
                return;
            }

            var eulaViewModel = _serviceProvider.GetRequiredService<EulaDialogViewModel>();
            var eulaDialog = new Views.Setup.EulaDialog
            {
                DataContext = eulaViewModel
            };

            await eulaDialog.ShowDialog(mainWindow);

            // Closing the dialog without accepting counts as declining and shuts the app down.
            if (!eulaViewModel.Accepted)
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    desktop.Shutdown();
                }
            }
        }
        catch (Exception ex)
        {
            // A failure here is logged and the app keeps running.
            Log.Warning(ex, "Error during EULA check");
        }
    }

    /// <summary>
    /// Auto-downloads a default AI model silently on first run when cloud AI is not configured.
    /// Runs in background — non-fatal if it fails.
    /// </summary>
    private async Task AutoStartModelDownloadAsync()
    {
        if (_serviceProvider == null) return;

        try
        {
            var settings = _serviceProvider.GetRequiredService<IDesktopSettingsService>();
            var modelService = _serviceProvider.GetRequiredService<IModelDownloadService>();

            // Already has a model or LocalLlama already configured?
            if (settings.HasCompletedAISetup && modelService.IsAnyModelAvailable())
                return;

            // Respect user's earlier choice to disable Local Llama
            if (settings.HasCompletedAISetup && !settings.LocalLlamaEnabled)
                return;

            // Model file already on disk? Just update settings and move on
            if (modelService.IsAnyModelAvailable())
            {
                settings.HasCompletedAISetup = true;
                await settings.SaveAsync();
                return;
            }

            // Auto-select recommended model for this hardware
            var hwService = _serviceProvider.GetService<RenlaRa.Application.AI.Interfaces.IHardwareDetectionService>();
            int gpuMemory = 0;
            int systemMemory = 0;

            if (hwService != null)
            {
                var hw = hwService.GetCapabilities();
                gpuMemory = hw.TotalGpuMemoryMB;
                systemMemory = hw.TotalSystemMemoryMB;
            }

            var recommended = modelService.GetRecommendedModel(gpuMemory, systemMemory);

            if (recommended == null)
            {
                Log.Information("Hardware insufficient for local AI, skipping auto-download");
                settings.LocalLlamaEnabled = false;
                settings.HasCompletedAISetup = true;
                await settings.SaveAsync();
                return;
            }

            Log.Information("Auto-downloading AI model: {Model}", recommended.Name);

            var success = await modelService.EnsureModelDownloadedAsync(recommended.Name);
            if (success)
            {
                settings.LocalLlamaEnabled = true;
                settings.LocalLlamaModelPath = $"Assets/Models/{recommended.FileName}";
                settings.LocalLlamaSelectedModel = recommended.Name;
                settings.HasCompletedAISetup = true;
                await settings.SaveAsync();

                Log.Information("Auto-download complete: {Model}", recommended.Name);
                settings.NotifyAIStatusChanged();
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Auto model download failed — user can configure AI in Settings");
        }
    }

    private async Task CheckAISetupOnFirstRunAsync(Avalonia.Controls.Window mainWindow)
    {
        if (_serviceProvider == null)
            return;

        try
        {
            var settingsService = _serviceProvider.GetRequiredService<IDesktopSettingsService>();
            var modelService = _serviceProvider.GetRequiredService<IModelDownloadService>();

            // Check if setup was already completed
            if (settingsService.HasCompletedAISetup)
            {
                // Verify model actually exists — file may have been deleted or never saved properly
                if (modelService.IsAnyModelAvailable())
                {
                    Log.Debug("AI setup already completed and model available, skipping dialog");
                    return;
                }

                // If Local Llama is disabled, cloud AI providers being configured
                // should be sufficient to consider the user AI-configured
                if (!settingsService.LocalLlamaEnabled)
                {
                    var hasCloudProvider = !string.IsNullOrEmpty(settingsService.ClaudeApiKey)
                        || !string.IsNullOrEmpty(settingsService.GeminiApiKey)
                        || !string.IsNullOrEmpty(settingsService.OpenAIApiKey);

                    if (hasCloudProvider)
                    {
                        Log.Debug("AI setup completed, Local Llama disabled with cloud providers configured");
                        return;
                    }
                }

                Log.Information("AI setup was marked complete but no model exists and no cloud providers configured. Re-prompting.");
                // The flag is cleared and saved so that, if the dialog is cancelled below, the
                // next launch prompts again.
                settingsService.HasCompletedAISetup = false;
                await settingsService.SaveAsync();
                // Fall through to show setup dialog
            }

            // Also check if any model already exists (might have been set up manually or degraded)
            if (modelService.IsAnyModelAvailable())
            {
                Log.Information("AI model already available, marking setup as complete");
                settingsService.HasCompletedAISetup = true;
                await settingsService.SaveAsync();
                return;
            }

            // Show the AI setup dialog for first-time setup or degraded state recovery
            await Task.Delay(500); // Small delay to let main window fully render

            Log.Information("Showing AI setup dialog for first-time setup");

            var viewModel = _serviceProvider.GetRequiredService<AISetupDialogViewModel>();
            var dialog = new Views.Setup.AISetupDialog
            {
                DataContext = viewModel
            };

            await dialog.ShowDialog(mainWindow);

            // Mark setup as complete ONLY if the wizard actually completed the download flow
            // User may have cancelled (skipping will re-prompt next launch) or failed with skip
            // Don't overwrite HasCompletedAISetup on Skip/Cancel from a prior-set value
            if (!settingsService.HasCompletedAISetup && viewModel.DialogCompleted && viewModel.CurrentState == AISetupState.Complete)
            {
                settingsService.HasCompletedAISetup = true;
                await settingsService.SaveAsync();
            }

            // Always notify status change - user might have configured Claude instead of Local Llama
            settingsService.NotifyAIStatusChanged();

            Log.Information("AI setup dialog completed");
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error during AI setup check - continuing without local AI setup");
        }
    }

    private async Task CheckLicenseOnFirstRunAsync(Avalonia.Controls.Window mainWindow)
    {
        if (_serviceProvider == null)
            return;

        try
        {
            // License service may not be available in all editions
            var licenseService = _serviceProvider.GetService<ILicenseService>();
            if (licenseService == null)
            {
                Log.Debug("License service not available, skipping activation dialog");
                return;
            }

            var settingsService = _serviceProvider.GetRequiredService<IDesktopSettingsService>();

            // Check if license setup was already completed
            if (settingsService.HasCompletedLicenseSetup)
            {
                Log.Debug("License setup already completed, skipping activation dialog");
                return;
            }

            // Initialize license service to check current status
            await licenseService.InitializeAsync();

            // Check if user already has an active license
            var currentStatus = licenseService.GetStatus();
            if (currentStatus != LicenseStatus.NoLicense)
            {
                Log.Information("License already active (status: {Status}), marking setup complete", currentStatus);
                settingsService.HasCompletedLicenseSetup = true;
                await settingsService.SaveAsync();
                return;
            }

            // Small delay to let main window fully render
            await Task.Delay(500);

            Log.Information("Showing license activation dialog for first-time setup");

            var viewModel = new LicenseActivationViewModel(licenseService);
            var dialog = new Views.License.LicenseActivationDialog
            {
                DataContext = viewModel
            };

            await dialog.ShowDialog(mainWindow);

            // Mark setup as complete only when a license was activated
            if (viewModel.IsActivated)
            {
                settingsService.HasCompletedLicenseSetup = true;
                await settingsService.SaveAsync();
                Log.Information("License setup completed with tier: {Tier}", viewModel.ActivatedTier);
            }
            // Note: We don't set HasCompletedLicenseSetup = true if user cancels
            // This allows the wizard to appear again on next launch until they activate or continue with Free
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error during license activation check - continuing with Free tier");
        }
    }

    /// <summary>
    /// Background loop that periodically checks for updates and auto-downloads if enabled.
    /// Checks on startup and then every 24 hours.
    /// </summary>
    private async Task StartUpdateCheckLoopAsync()
    {
        if (_serviceProvider == null)
            return;

        try
        {
            var updateService = _serviceProvider.GetRequiredService<IUpdateService>();
            var settingsService = _serviceProvider.GetRequiredService<IDesktopSettingsService>();

            // The loop runs only when auto-check is on and the app reports itself as installed;
            // otherwise no check is ever made.
            if (!settingsService.AutoCheckUpdates || !updateService.IsInstalled)
            {
                Log.Debug("Update checking skipped (AutoCheckUpdates={AutoCheck}, IsInstalled={IsInstalled})",
                    settingsService.AutoCheckUpdates, updateService.IsInstalled);
                return;
            }

            // Small delay to let the main window fully render first
            await Task.Delay(TimeSpan.FromSeconds(30));

            // Initial check on startup
            await PerformUpdateCheckAsync(updateService);

            // Periodic check every 24 hours
            using var timer = new PeriodicTimer(TimeSpan.FromHours(24));
            while (await timer.WaitForNextTickAsync())
            {
                await PerformUpdateCheckAsync(updateService);
            }
        }
        catch (OperationCanceledException)
        {
            // App is shutting down
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Update check loop encountered an error");
        }
    }

    /// <summary>
    /// Performs a single update check and updates the ViewModel with results.
    /// If auto-download is enabled and an update is found, downloads it immediately.
    /// </summary>
    private async Task PerformUpdateCheckAsync(IUpdateService updateService)
    {
        try
        {
            var result = await updateService.CheckForUpdatesAsync();
            // A null result means no update is available, and the UI is left untouched.
            if (result == null)
                return;

            Log.Information("Update {Version} available, downloading in background...", result.Version);

            // Show informational notification bar (clickable - navigates to About tab)
            Dispatcher.UIThread.Post(() =>
            {
                var viewModel = _serviceProvider?.GetService<RootViewModel>();
                if (viewModel != null)
                {
                    viewModel.UpdateVersion = result.Version;
                    viewModel.UpdateDownloadProgress = 0;
                    viewModel.IsUpdateReadyToInstall = false;
                    viewModel.IsUpdateNotificationVisible = true;
                }
            });

            // Auto-download the update if the setting is enabled
            var settingsService = _serviceProvider?.GetRequiredService<IDesktopSettingsService>();
            if (settingsService != null && !settingsService.AutoDownloadUpdates)
            {
                Log.Information("Auto-download disabled. Update {Version} detected but not downloading.", result.Version);
                return;
            }

            // The progress callback may run off the UI thread, so each value is posted.
            await updateService.DownloadUpdateAsync(progress =>
            {
                Log.Debug("Update download progress: {Progress}%", progress);
                Dispatcher.UIThread.Post(() =>
                {
                    var viewModel = _serviceProvider?.GetService<RootViewModel>();
                    if (viewModel != null)
                    {
                        viewModel.UpdateDownloadProgress = progress;
                    }
                });
            });

            // Update notification to show "ready to install" state
            Dispatcher.UIThread.Post(() =>
            {
                var viewModel = _serviceProvider?.GetService<RootViewModel>();
                if (viewModel != null)
                {
                    // -1 is the progress value this file uses once no download is running, both
                    // after completion and after failure. It differs from the 0 set when the
                    // update is first announced.
                    viewModel.UpdateDownloadProgress = -1;
                    viewModel.IsUpdateReadyToInstall = true;
                }
            });

            Log.Information("Update {Version} downloaded and ready to install", result.Version);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Background update check/download failed");

            // Hide notification on error
            Dispatcher.UIThread.Post(() =>
            {
                var viewModel = _serviceProvider?.GetService<RootViewModel>();
                if (viewModel != null)
                {
                    viewModel.UpdateDownloadProgress = -1;
                    viewModel.IsUpdateNotificationVisible = false;
                }
            });
        }
    }

    /// <summary>
    /// Sets the application theme.
    /// </summary>
    public void SetTheme(ThemeVariant theme)
    {
        RequestedThemeVariant = theme;
    }

    /// <summary>
    /// Toggles between light and dark theme.
    /// </summary>
    public void ToggleTheme()
    {
        var currentTheme = ActualThemeVariant;
        // Any current variant other than Light switches to Light, including Evening, Black and
        // Sunset. Only Light itself switches to Dark.
        SetTheme(currentTheme == ThemeVariant.Light ? ThemeVariant.Dark : ThemeVariant.Light);
    }

    /// <summary>
    /// Gets the current theme.
    /// </summary>
    public ThemeVariant CurrentTheme => ActualThemeVariant;

    /// <summary>
    /// Sets the UI density by updating DataGrid row heights and control padding.
    /// </summary>
    public void SetDensity(UIDensity density)
    {
        // Comfortable and the default arm share the same values, so an unknown enum value renders
        // as Comfortable.
        var (rowHeight, spacingSmall, spacingMedium, buttonHeight, inputHeight) = density switch
        {
            UIDensity.Compact => (32d, 4d, 8d, 28d, 32d),
            UIDensity.Comfortable => (44d, 8d, 16d, 36d, 36d),
            UIDensity.Spacious => (52d, 12d, 20d, 44d, 44d),
            _ => (44d, 8d, 16d, 36d, 36d)
        };

        // Keys are replaced in place. Consumers bound with DynamicResource pick up the new values,
        // while StaticResource lookups keep the values they first read.
        if (Resources is { } resources)
        {
            resources["RowHeightDefault"] = rowHeight;
            resources["Space2"] = spacingSmall;
            // Space2 holds the raw double and SpacingSmall wraps the same value in a Thickness;
            // update both together.
            resources["SpacingSmall"] = new Avalonia.Thickness(spacingSmall);
            resources["SpacingMedium"] = new Avalonia.Thickness(spacingMedium);
            resources["ButtonHeightDefault"] = buttonHeight;
            resources["InputHeightDefault"] = inputHeight;
            // The sidebar item height is the row height minus 8: Compact 24, Comfortable 36,
            // Spacious 44.
            resources["SidebarItemHeight"] = rowHeight - 8;
        }
    }

}
