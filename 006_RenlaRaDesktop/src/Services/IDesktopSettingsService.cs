using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Services;

public interface IDesktopSettingsService : IAppearanceSettings
{
    #region General Settings

    /// <summary>
    /// Raised when any setting changes (for cross-window synchronization).
    /// </summary>
    event EventHandler<SettingChangedEventArgs>? SettingChanged;

    /// <summary>
    /// Raised when the user requests the setup wizard.
    /// The main window should listen for this and invoke the wizard.
    /// </summary>
    event EventHandler? SetupWizardRequested;

    /// <summary>
    /// Requests that the setup wizard be shown.
    /// </summary>
    void RequestSetupWizard();

    /// <summary>
    /// Notifies external code that AI-related settings were just saved.
    /// </summary>
    void NotifyAIStatusChanged();

    /// <summary>Name of the company for invoices, packing slips, and emails.</summary>
    string CompanyName { get; set; }
    /// <summary>First line of the company's mailing address.</summary>
    string CompanyAddressLine1 { get; set; }
    /// <summary>Second line of the company's mailing address.</summary>
    string CompanyAddressLine2 { get; set; }
    /// <summary>Company telephone number.</summary>
    string CompanyPhone { get; set; }
    /// <summary>Company email address.</summary>
    string CompanyEmail { get; set; }
    /// <summary>Company website URL.</summary>
    string CompanyWebsite { get; set; }
    /// <summary>Company tax identification number.</summary>
    string CompanyTaxId { get; set; }
    /// <summary>Base currency code</summary>
    string Currency { get; set; }

    /// <summary>Date display format string.</summary>
    string DateFormat { get; set; }

    /// <summary>
    /// Whether to automatically show the setup wizard when creating a new file.
    /// </summary>
    bool ShowSetupWizardOnFileCreation { get; set; }

    /// <summary>
    /// First day of the week for calendar-based views and week-by-week analysis.
    /// </summary>
    DayOfWeek FirstDayOfWeek { get; set; }

    /// <summary>
    /// The month (1–12) that the fiscal year begins.
    /// Used by date range pickers to show fiscal-year-aligned ranges.
    /// </summary>
    int FiscalYearStartMonth { get; set; }

    /// <summary>
    /// Default account to auto-select on app launch and when creating new transactions.
    /// </summary>
    Guid? DefaultAccountId { get; set; }

    /// <summary>
    /// Default date range preset for date-bounded views.
    /// </summary>
    DateRangePreset DefaultDateRangePreset { get; set; }

    #endregion

    #region Startup & Updates

    /// <summary>
    /// Whether to automatically start RenlaRa when the user logs in.
    /// </summary>
    bool LaunchAtStartup { get; set; }

    /// <summary>
    /// Whether to start the application minimized to system tray.
    /// </summary>
    bool StartMinimized { get; set; }

    /// <summary>
    /// Update channel: "stable", "beta", or "alpha".
    /// </summary>
    string UpdateChannel { get; set; }

    /// <summary>
    /// Whether to automatically check for updates on startup.
    /// </summary>
    bool AutoCheckUpdates { get; set; }

    /// <summary>
    /// Automatically download updates when available.
    /// </summary>
    bool AutoDownloadUpdates { get; set; }

    /// <summary>
    /// Last time we checked for updates.
    /// </summary>
    DateTime? LastUpdateCheck { get; set; }

    /// <summary>
    /// Version that user chose to skip.
    /// </summary>
    string? SkippedVersion { get; set; }

    /// <summary>
    /// Last app version seen — used to detect upgrades.
    /// Distinct from <see cref="SkippedVersion"/> (user-declined installs).
    /// </summary>
    string? LastSeenVersion { get; set; }

    #endregion

    #region AI Categorization

    /// <summary>
    /// Whether AI categorization is enabled.
    /// </summary>
    bool AICategorizationEnabled { get; set; }

    /// <summary>
    /// Confidence % (0-100) the AI must reach to auto-apply a result.
    /// </summary>
    int AutoApplyConfidenceThreshold { get; set; }

    /// <summary>
    /// Minimum confidence % to include a vote in the weighted consensus.
    /// Low-confidence / abstaining votes below this are filtered out.
    /// </summary>
    int MinimumVoteConfidenceThreshold { get; set; }

    #endregion

    #region Ollama Settings

    /// <summary>
    /// Address of the Ollama server, which serves models over HTTP. It is a plain string, so
    /// nothing in this contract checks its form before a request uses it.
    /// </summary>
    string OllamaUrl { get; set; }
    /// <summary>
    /// Name of the model requested from that Ollama server.
    /// </summary>
    string OllamaModel { get; set; }

    #endregion

    #region External API Settings

    /// <summary>Claude (Anthropic) API key.</summary>
    string ClaudeApiKey { get; set; }
    /// <summary>Whether Claude API is enabled.</summary>
    bool ClaudeEnabled { get; set; }
    /// <summary>Claude model ID.</summary>
    string ClaudeModel { get; set; }

    /// <summary>Gemini (Google) API key.</summary>
    string GeminiApiKey { get; set; }
    /// <summary>Whether Gemini API is enabled.</summary>
    bool GeminiEnabled { get; set; }
    /// <summary>Gemini model ID.</summary>
    string GeminiModel { get; set; }

    /// <summary>OpenAI (GPT) API key.</summary>
    string OpenAIApiKey { get; set; }
    /// <summary>Whether OpenAI API is enabled.</summary>
    bool OpenAIEnabled { get; set; }
    /// <summary>OpenAI model ID.</summary>
    string OpenAIModel { get; set; }

    /// <summary>Google Maps / Places API key for geocoding and nearby-vendor lookup.</summary>
    string GoogleMapsApiKey { get; set; }

    /// <summary>Alpha Vantage API key for stock/ETF prices.</summary>
    string AlphaVantageApiKey { get; set; }

    /// <summary>
    /// CryptoCompare API key (optional) for historical crypto prices.
    /// </summary>
    string CryptoCompareApiKey { get; set; }

    #endregion

    #region Blockchain Wallet APIs

    /// <summary>Moralis API key for EVM-chain balance lookups.</summary>
    string MoralisApiKey { get; set; }

    /// <summary>Blockchair API key for UTXO chains; optional but raises rate limits.</summary>
    string BlockchairApiKey { get; set; }

    #endregion

    #region Email Settings

    /// <summary>Password of the email/SMTP account.</summary>
    string SmtpPassword { get; set; }
    /// <summary>Sender address for invoice emails.</summary>
    string InvoiceFromEmail { get; set; }
    /// <summary>Default Cc recipient for invoice emails.</summary>
    string InvoiceDefaultCc { get; set; }
    /// <summary>Default Bcc recipient for invoice emails.</summary>
    string InvoiceDefaultBcc { get; set; }
    /// <summary>Whether invoices are sent by email automatically.</summary>
    bool AutomaticInvoiceSendingEnabled { get; set; }
    /// <summary>Hostname of the outgoing mail server.</summary>
    string SmtpHost { get; set; }
    /// <summary>TCP port of the SMTP endpoint.</summary>
    int SmtpPort { get; set; }
    /// <summary>Username of the SMTP account.</summary>
    string SmtpUsername { get; set; }
    /// <summary>Whether to use SSL/TLS for SMTP connections.</summary>
    bool SmtpEnableSsl { get; set; }

    #endregion

    #region AI Privacy Settings

    /// <summary>
    /// Master switch for anonymized data sharing for AI. When false, only local on-device AI is used.
    /// </summary>
    bool AllowAnonymizedData { get; set; }

    /// <summary>
    /// Include merchant/payee names in cloud AI requests.
    /// </summary>
    bool IncludeMerchantNames { get; set; }

    /// <summary>
    /// Include transaction amounts in cloud AI requests.
    /// </summary>
    bool IncludeAmounts { get; set; }

    /// <summary>
    /// User's city for location-based enrichment (e.g., business hours lookup).
    /// Stored locally only.
    /// </summary>
    string UserCity { get; set; }

    /// <summary>
    /// User's state/province for location-based enrichment.
    /// Stored locally only.
    /// </summary>
    string UserState { get; set; }

    /// <summary>
    /// User's country for location-based enrichment.
    /// Stored locally only.
    /// </summary>
    string UserCountry { get; set; }

    #endregion

    #region Web Search & Enrichment Settings

    /// <summary>
    /// Enable web search enrichment for AI categorization.
    /// When enabled, extracted merchant names are searched on the web to enrich context.
    /// </summary>
    bool EnableWebSearchEnrichment { get; set; }

    /// <summary>
    /// Enable Google as a web-search tier.
    /// </summary>
    bool EnableGoogleSearch { get; set; }

    /// <summary>
    /// Run Google search before DuckDuckGo.
    /// </summary>
    bool PreferGoogleOverDuckDuckGo { get; set; }

    /// <summary>
    /// When true, cloud LLMs run before the local tier during LLM escalation.
    /// </summary>
    bool PreferCloudOverLocalLLM { get; set; }

    /// <summary>
    /// Enable AI validation step for subscription candidates.
    /// When enabled, AI classifier validates subscription candidates after signal-based detection.
    /// </summary>
    bool UseAIForSubscriptionDetection { get; set; }

    /// <summary>
    /// Comma-separated category GUIDs to exclude from subscription detection.
    /// Transactions in these categories are skipped during subscription analysis.
    /// </summary>
    string SubscriptionExcludedCategories { get; set; }

    /// <summary>
    /// Subscription view: true = card view, false = data-grid view.
    /// </summary>
    bool SubscriptionDefaultCardView { get; set; }

    #endregion

    #region Local LLM Settings

    /// <summary>
    /// Whether the local LLM tier is enabled for AI categorization.
    /// </summary>
    bool LocalLlamaEnabled { get; set; }

    /// <summary>
    /// Path to the GGUF model file.
    /// </summary>
    string LocalLlamaModelPath { get; set; }

    /// <summary>
    /// Context window size in tokens.
    /// </summary>
    int LocalLlamaContextSize { get; set; }

    /// <summary>
    /// Number of layers to offload to GPU.
    /// Set to 0 for CPU-only, or -1 to use all layers on GPU.
    /// </summary>
    int LocalLlamaGpuLayerCount { get; set; }

    /// <summary>
    /// Sampling temperature (0-1).
    /// Lower = more deterministic, higher = more creative.
    /// </summary>
    double LocalLlamaTemperature { get; set; }

    /// <summary>
    /// Maximum tokens to generate per request.
    /// </summary>
    int LocalLlamaMaxTokens { get; set; }

    /// <summary>
    /// CPU thread count (0 = auto-detect).
    /// </summary>
    int LocalLlamaThreadCount { get; set; }

    /// <summary>
    /// Lazy model loading on first request.
    /// </summary>
    bool LocalLlamaLazyInit { get; set; }

    /// <summary>
    /// Timeout per local LLM generation attempt in seconds.
    /// </summary>
    int LocalLlamaTimeoutSeconds { get; set; }

    /// <summary>
    /// True after the user has completed the AI setup.
    /// </summary>
    bool HasCompletedAISetup { get; set; }

    /// <summary>
    /// True after the user has validated their license for the first time.
    /// </summary>
    bool HasCompletedLicenseSetup { get; set; }

    /// <summary>
    /// Whether the user has accepted the End User License Agreement.
    /// </summary>
    bool HasAcceptedEula { get; set; }

    /// <summary>
    /// Model key for the currently downloaded/preferred local .gguf model.
    /// </summary>
    string LocalLlamaSelectedModel { get; set; }

    #endregion

    #region Auto-Backup Settings

    /// <summary>
    /// Whether automatic backups are enabled.
    /// </summary>
    bool AutoBackupEnabled { get; set; }

    /// <summary>
    /// How often to perform automatic backups.
    /// </summary>
    BackupFrequency BackupFrequency { get; set; }

    /// <summary>
    /// Maximum number of backups to keep. Older backups are deleted.
    /// </summary>
    int BackupRetentionCount { get; set; }

    /// <summary>
    /// Folder path for storing backup files. If empty, uses default location.
    /// </summary>
    string BackupFolder { get; set; }

    #endregion

    #region SimpleFIN Bank Sync Settings

    /// <summary>
    /// SimpleFIN access URL, obtained by claiming a setup token. Under the SimpleFIN protocol it
    /// embeds the basic-auth credentials for the bridge, so it is a secret like the API keys and
    /// must not be logged.
    /// </summary>
    string SimpleFinAccessUrl { get; set; }

    /// <summary>
    /// Switch for SimpleFIN sync, separate from FeatureBankingEnabled and from whether an access
    /// URL is stored.
    /// </summary>
    bool SimpleFinEnabled { get; set; }

    /// <summary>Last sync timestamp (UTC)</summary>
    DateTime? SimpleFinLastSync { get; set; }

    #endregion

    #region SnapTrade Brokerage Sync Settings

    /// <summary>SnapTrade client ID.</summary>
    string SnapTradeClientId { get; set; }

    /// <summary>SnapTrade consumer key.</summary>
    string SnapTradeConsumerKey { get; set; }

    /// <summary>User ID registered with SnapTrade.</summary>
    string SnapTradeUserId { get; set; }

    /// <summary>User-level secret returned by SnapTrade on registration.</summary>
    string SnapTradeUserSecret { get; set; }

    /// <summary>
    /// Switch for SnapTrade sync, separate from FeatureInvestmentsEnabled and from whether a user
    /// ID and secret are stored.
    /// </summary>
    bool SnapTradeEnabled { get; set; }

    /// <summary>Last holdings sync timestamp (UTC).</summary>
    DateTime? SnapTradeLastSync { get; set; }

    #endregion

    #region Plaid Settings

    /// <summary>
    /// Plaid client identifier; Plaid API calls send it together with PlaidSecret.
    /// </summary>
    string PlaidClientId { get; set; }

    /// <summary>
    /// Plaid API secret. Plaid issues one per environment, so it must match PlaidEnvironment, and
    /// it stays out of logs like the other keys.
    /// </summary>
    string PlaidSecret { get; set; }

    /// <summary>
    /// Plaid environment name, such as sandbox or production. It picks the Plaid host, and a secret
    /// from another environment is rejected there.
    /// </summary>
    string PlaidEnvironment { get; set; }

    /// <summary>
    /// Switch for Plaid, separate from FeatureBankingEnabled.
    /// </summary>
    bool PlaidEnabled { get; set; }

    #endregion

    #region Amazon Matching Settings

    /// <summary>
    /// Composite score threshold (0–100) for auto-accepting Amazon order-to-transaction matches.
    /// Matches below this score are held as suggestions for manual review.
    /// </summary>
    int AmazonAutoMatchThreshold { get; set; }

    /// <summary>
    /// Maximum number of days between an Amazon order date and a transaction date
    /// for the candidates to be considered a match.
    /// </summary>
    int AmazonDateToleranceDays { get; set; }

    /// <summary>Exclude AWS transactions from Amazon matching.</summary>
    bool AmazonExcludeAWS { get; set; }

    /// <summary>Exclude Prime transactions from Amazon matching.</summary>
    bool AmazonExcludePrime { get; set; }

    /// <summary>
    /// Automatically split matched transactions by category.
    /// </summary>
    bool AmazonAutoCreateSplits { get; set; }

    #endregion

    #region Advanced Settings

    /// <summary>
    /// Feature flag: Mileage. Each Feature* flag here is an independent bool, so turning one on
    /// implies nothing about another.
    /// </summary>
    bool FeatureMileageEnabled { get; set; }

    /// <summary>Feature flag: Invoices & Receivables.</summary>
    bool FeatureInvoicesEnabled { get; set; }

    /// <summary>Feature flag: Investments & Securities.</summary>
    bool FeatureInvestmentsEnabled { get; set; }

    /// <summary>Feature flag: Bank Sync and Connected Accounts.</summary>
    bool FeatureBankingEnabled { get; set; }

    /// <summary>Feature flag: Amazon Matching and connection.</summary>
    bool FeatureAmazonEnabled { get; set; }

    /// <summary>Feature flag: Marketplaces.</summary>
    bool FeatureMarketplacesEnabled { get; set; }

    /// <summary>Feature flag: Budgets & Goals.</summary>
    bool FeatureBudgetsEnabled { get; set; }

    /// <summary>Feature flag: Scheduled Transactions.</summary>
    bool FeatureScheduledEnabled { get; set; }

    /// <summary>Feature flag: Bills.</summary>
    bool FeatureBillsEnabled { get; set; }

    /// <summary>Feature flag: Subscriptions.</summary>
    bool FeatureSubscriptionsEnabled { get; set; }

    /// <summary>Feature flag: Recategorization tool.</summary>
    bool FeatureRecategorizationEnabled { get; set; }

    /// <summary>Feature flag: Statement extractor.</summary>
    bool FeatureStatementExtractorEnabled { get; set; }

    // ── Advanced Operations ─────────────────────────────────────────────────────

    /// <summary>Show the QBO migration option.</summary>
    bool ShowQboMigrationOption { get; set; }

    /// <summary>Feature flag: multi-provider support.</summary>
    bool FeatureMultiProviderEnabled { get; set; }

    #endregion

    #region Window Position & Size

    /// <summary>Main window X position</summary>
    double? WindowX { get; set; }

    /// <summary>Main window Y position</summary>
    double? WindowY { get; set; }

    /// <summary>Main window width</summary>
    double? WindowWidth { get; set; }

    /// <summary>Main window height</summary>
    double? WindowHeight { get; set; }

    /// <summary>Whether main window was maximized (overrides WindowWidth/Height)</summary>
    bool WindowIsMaximized { get; set; }

    /// <summary>
    /// DIP coordinate system of the primary monitor when window position was last saved.
    /// Used to detect DPI/resolution changes between launches and prevent off-screen placement.
    /// </summary>
    double? WindowScreenX { get; set; }
    /// <summary>
    /// WindowScreenY, WindowScreenWidth and WindowScreenHeight complete the primary-monitor
    /// rectangle begun by WindowScreenX. A 1920 × 1080 monitor reads as 1280 × 720 DIPs at 150%
    /// scaling, so a mismatch with the current screen marks the saved position as unreliable.
    /// </summary>
    double? WindowScreenY { get; set; }
    /// <summary>
    /// Primary-monitor width in DIPs at save time; null leaves nothing to compare against.
    /// </summary>
    double? WindowScreenWidth { get; set; }
    /// <summary>
    /// Primary-monitor height in DIPs at save time, compared along with the width.
    /// </summary>
    double? WindowScreenHeight { get; set; }

    #endregion

    #region Error Monitoring Settings

    /// <summary>Gate for crash-report submission (app-wide).</summary>
    bool CrashReportingEnabled { get; set; }

    /// <summary>Optional custom Sentry DSN.</summary>
    string? CrashReportingDsn { get; set; }

    /// <summary>Telemetry privacy level (controls what usage data is sent).</summary>
    TelemetryLevel TelemetryLevel { get; set; }

    /// <summary>Telemetry server endpoint.</summary>
    string TelemetryServerUrl { get; set; }

    /// <summary>App key for the telemetry server.</summary>
    string TelemetryAppKey { get; set; }

    /// <summary>Minimum log level recorded by the log file sink.</summary>
    LogLevel MinimumLogLevel { get; set; }

    #endregion

    #region Display Settings

    /// <summary>Current view mode (All, Personal, or Business).</summary>
    ViewMode ViewMode { get; set; }

    /// <summary>How new transaction rows are saved when the focus leaves a new row.</summary>
    TransactionSaveMode TransactionSaveMode { get; set; }

    /// <summary>
    /// How transaction amounts are displayed in the register grid.
    /// </summary>
    AmountDisplayMode AmountDisplayMode { get; set; }

    /// <summary>
    /// How account cards display balance and invested amount.
    /// </summary>
    AccountCardDisplayMode AccountCardDisplayMode { get; set; }

    /// <summary>
    /// How category groups are displayed.
    /// </summary>
    CategoryDisplayMode CategoryDisplayMode { get; set; }

    /// <summary>
    /// How report result sections are displayed.
    /// </summary>
    ReportDisplayMode ReportDisplayMode { get; set; }

    #endregion

    /// <summary>Gets the saved zoom level.</summary>
    double GetZoomLevel();

    /// <summary>Saves the zoom level.</summary>
    /// <param name="level">Zoom level to store.</param>
    void SaveZoomLevel(double level);

    /// <summary>Save current settings to storage.</summary>
    Task SaveAsync();

    /// <summary>Load settings from storage.</summary>
    Task LoadAsync();

    /// <summary>
    /// Load only instance-specific settings.
    /// </summary>
    Task LoadInstanceSettingsAsync();

    /// <summary>Reset all settings to defaults.</summary>
    void ResetToDefaults();
}
