/*
 * Holds the desktop app's user settings as one flat object of public get/set properties, each with
 * an initial value, for serialization to disk. A newly constructed instance carries these initial
 * values. Properties with no initializer take their type's default: bools start false, nullable
 * values start null, and enums start at their zero member. The class has no methods and checks
 * nothing, so any range, format or pairing rule between values must be enforced by whatever code
 * reads or writes it.
 */
using System;
using RenlaRa.Desktop.ViewModels.Common;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Settings data for serialization to disk.
/// </summary>
internal class DesktopSettingsData
{
    // General
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyAddressLine1 { get; set; } = string.Empty;
    public string CompanyAddressLine2 { get; set; } = string.Empty;
    public string CompanyPhone { get; set; } = string.Empty;
    public string CompanyEmail { get; set; } = string.Empty;
    public string CompanyWebsite { get; set; } = string.Empty;
    public string CompanyTaxId { get; set; } = string.Empty;
    /// <summary>
    /// Stored as a free-form string; nothing here checks that it is a valid currency code.
    /// </summary>
    public string Currency { get; set; } = "USD";
    /// <summary>
    /// Holds a .NET custom date format pattern: this one gives a two-digit month, a two-digit day
    /// and a four-digit year, separated by slashes.
    /// </summary>
    public string DateFormat { get; set; } = "MM/dd/yyyy";
    /// <summary>
    /// There is no range check, so a value outside 1 to 12 is stored exactly as given.
    /// </summary>
    public int FiscalYearStartMonth { get; set; } = 1;
    public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Sunday; // 0=Sunday, 1=Monday, etc.
    public DateRangePreset DefaultDateRangePreset { get; set; } = DateRangePreset.Last60Days;
    /// <summary>
    /// Null means no default account has been chosen; Guid.Empty would be a separate, non-null
    /// value.
    /// </summary>
    public Guid? DefaultAccountId { get; set; }
    public bool CheckForUpdates { get; set; } = true;
    public string UpdateChannel { get; set; } = "stable"; // stable, prerelease, beta
    public bool AutoCheckUpdates { get; set; } = true;
    public bool AutoDownloadUpdates { get; set; } = true;
    public bool LaunchAtStartup { get; set; } = false;
    public bool StartMinimized { get; set; }
    public bool ShowSetupWizardOnFileCreation { get; set; } = true;
    /// <summary>
    /// Stays null until an update check time is stored, which lets callers tell "never checked"
    /// apart from any real time.
    /// </summary>
    public DateTime? LastUpdateCheck { get; set; }
    public string? SkippedVersion { get; set; }
    public string? LastSeenVersion { get; set; }

    // Appearance
    public AppTheme Theme { get; set; }
    /// <summary>
    /// An integer with no bounds enforced here; ZoomLevel further down is a separate double, also
    /// starting at 100.
    /// </summary>
    public int InterfaceScale { get; set; } = 100;
    public UIDensity Density { get; set; } = UIDensity.Comfortable;
    public bool StartWithSidebarCollapsed { get; set; }
    public bool ShowAccountBalancesInSidebar { get; set; } = false;

    // AI
    public bool AICategorizationEnabled { get; set; } = true;
    /// <summary>
    /// Both thresholds are plain integers with no range limits, and nothing here keeps the
    /// auto-apply value (93) above the minimum vote value (30).
    /// </summary>
    public int AutoApplyConfidenceThreshold { get; set; } = 93;
    public int MinimumVoteConfidenceThreshold { get; set; } = 30;
    public bool ClaudeEnabled { get; set; } = false;
    public bool GeminiEnabled { get; set; } = false;
    public bool OpenAIEnabled { get; set; } = false;
    public string OllamaUrl { get; set; } = "http://localhost:11434";
    public string OllamaModel { get; set; } = "llama3.2";
    /// <summary>
    /// Provider keys are plain string properties on the object that gets serialized; an empty
    /// string is the unset state.
    /// </summary>
    public string ClaudeApiKey { get; set; } = string.Empty;
    public string GeminiApiKey { get; set; } = string.Empty;
    public string OpenAIApiKey { get; set; } = string.Empty;
    public bool AllowAIToCreateCategories { get; set; } = false;
    public bool AllowAnonymizedData { get; set; } = false;
    public bool IncludeAmounts { get; set; } = false;
    public bool IncludeMerchantNames { get; set; } = true;
    public string UserCity { get; set; } = string.Empty;
    public string UserState { get; set; } = string.Empty;
    public string UserCountry { get; set; } = "US";
    public bool EnableWebSearchEnrichment { get; set; } = true;
    public bool EnableGoogleSearch { get; set; } = true;
    public bool PreferGoogleOverDuckDuckGo { get; set; } = true;
    public bool PreferCloudOverLocalLLM { get; set; } = true;
    public bool HasCompletedAISetup { get; set; } = false;
    public bool HasCompletedLicenseSetup { get; set; } = false;

    // Local LLM
    public bool LocalLlamaEnabled { get; set; } = true;
    public string LocalLlamaModelPath { get; set; } = "Assets/Models/Llama-3.2-3B-Instruct-Q4_K_M.gguf";
    public int LocalLlamaContextSize { get; set; } = 4096;
    /// <summary>
    /// The initializer gives -1 on every platform; the 0 value named in the trailing comment is
    /// never set in this class.
    /// </summary>
    public int LocalLlamaGpuLayerCount { get; set; } = -1; // 0 = CPU only (Mac default), -1 = all layers on GPU (Windows default)
    public double LocalLlamaTemperature { get; set; } = 0.3;
    public int LocalLlamaMaxTokens { get; set; } = 512;
    public int LocalLlamaThreadCount { get; set; } = -1; // -1 = auto
    public bool LocalLlamaLazyInit { get; set; } = true;
    public int LocalLlamaTimeoutSeconds { get; set; } = 60;
    public string LocalLlamaSelectedModel { get; set; } = ""; // Empty = auto-detect first model

    // Database & Backup
    public bool AutoBackupEnabled { get; set; } = true;
    /// <summary>
    /// Has no initializer, so it starts at the zero member of BackupFrequency, unlike the other
    /// values in this group.
    /// </summary>
    public BackupFrequency BackupFrequency { get; set; }
    /// <summary>
    /// Stored as a count, not a time span; nothing here prevents zero or negative values.
    /// </summary>
    public int BackupRetentionCount { get; set; } = 30;
    public string BackupFolder { get; set; } = string.Empty;

    // SimpleFin
    public string SimpleFinAccessUrl { get; set; } = string.Empty;
    public bool SimpleFinEnabled { get; set; } = true;
    /// <summary>
    /// Null until a sync time has been recorded, the same convention as SnapTradeLastSync below.
    /// </summary>
    public DateTime? SimpleFinLastSync { get; set; }

    // SnapTrade (Investment Accounts)
    public bool SnapTradeEnabled { get; set; } = false;
    public string SnapTradeClientId { get; set; } = string.Empty;
    public string SnapTradeConsumerKey { get; set; } = string.Empty;
    public string SnapTradeUserId { get; set; } = string.Empty;
    /// <summary>
    /// Like the keys above, this credential is a plain string property with an empty-string
    /// default.
    /// </summary>
    public string SnapTradeUserSecret { get; set; } = string.Empty;
    public DateTime? SnapTradeLastSync { get; set; }

    // Plaid (Banking - alternative to SimpleFin)
    public bool PlaidEnabled { get; set; } = false;
    public string PlaidClientId { get; set; } = string.Empty;
    public string PlaidSecret { get; set; } = string.Empty;
    public string PlaidEnvironment { get; set; } = "sandbox"; // sandbox, development, production

    // Amazon Matching
    public bool AmazonAutoCreateSplits { get; set; } = false;
    public int AmazonAutoMatchThreshold { get; set; } = 85;
    public int AmazonDateToleranceDays { get; set; } = 7;
    public bool AmazonExcludeAWS { get; set; } = true;
    public bool AmazonExcludePrime { get; set; } = true;

    // Internet Lookup / Web Search
    public string GoogleMapsApiKey { get; set; } = string.Empty;
    public string AlphaVantageApiKey { get; set; } = string.Empty;
    public string CryptoCompareApiKey { get; set; } = string.Empty;
    public string MoralisApiKey { get; set; } = string.Empty;
    public string BlockchairApiKey { get; set; } = string.Empty;

    // Invoice Email
    public string SmtpPassword { get; set; } = string.Empty;
    public string SmtpHost { get; set; } = string.Empty;
    /// <summary>
    /// Port 587 starts paired with SmtpEnableSsl set to true, but each value can be changed on its
    /// own.
    /// </summary>
    public int SmtpPort { get; set; } = 587;
    public string SmtpUsername { get; set; } = string.Empty;
    public bool SmtpEnableSsl { get; set; } = true;
    public string InvoiceFromEmail { get; set; } = string.Empty;
    public string InvoiceDefaultCc { get; set; } = string.Empty;
    public string InvoiceDefaultBcc { get; set; } = string.Empty;
    public bool AutomaticInvoiceSendingEnabled { get; set; } = true;

    // Feature Flags
    public bool FeatureMileageEnabled { get; set; } = true;
    public bool FeatureInvoicesEnabled { get; set; } = true;
    public bool FeatureInvestmentsEnabled { get; set; } = true;
    public bool FeatureBankingEnabled { get; set; } = true;
    public bool FeatureAmazonEnabled { get; set; } = true;
    public bool FeatureMarketplacesEnabled { get; set; } = true;
    public bool FeatureRecategorizationEnabled { get; set; } = false;
    public bool FeatureBudgetsEnabled { get; set; } = true;
    public bool FeatureScheduledEnabled { get; set; } = true;
    public bool FeatureBillsEnabled { get; set; } = true;
    public bool FeatureSubscriptionsEnabled { get; set; } = true;
    public bool FeatureStatementExtractorEnabled { get; set; } = true;
    public bool ShowQboMigrationOption { get; set; } = true;

    // Multi-Provider
    public bool FeatureMultiProviderEnabled { get; set; } = false;

    // Sentry Crash Reporting
    public bool CrashReportingEnabled { get; set; } = true;
    public string CrashReportingDsn { get; set; } = "YOUR_SENTRY_DSN";

    // Countly Telemetry
    public TelemetryLevel TelemetryLevel { get; set; }
    public string TelemetryServerUrl { get; set; } = "https://countly.example";
    public string TelemetryAppKey { get; set; } = "YOUR_APP_KEY";

    // Logging
    public LogLevel MinimumLogLevel { get; set; } = LogLevel.Information;

    // Transaction Entry
    public TransactionSaveMode TransactionSaveMode { get; set; }

    // View Mode
    public ViewMode ViewMode { get; set; }

    // Zoom
    public double ZoomLevel { get; set; } = 100;

    // Window Position (Normal state)
    public double? WindowX { get; set; }
    /// <summary>
    /// The four size and position values are each nullable, so a missing saved position stays null
    /// and is not read as coordinate 0.
    /// </summary>
    public double? WindowY { get; set; }
    public double? WindowWidth { get; set; }
    public double? WindowHeight { get; set; }
    /// <summary>
    /// Non-nullable, so it starts false whether or not any position has been saved.
    /// </summary>
    public bool WindowIsMaximized { get; set; }

    // Window Position per Screen Resolution (for external displays)
    public double? WindowScreenX { get; set; }
    public double? WindowScreenY { get; set; }
    public double? WindowScreenWidth { get; set; }
    public double? WindowScreenHeight { get; set; }
}
