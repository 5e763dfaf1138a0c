/*
 * Holds every desktop preference in memory as backing fields behind properties, and persists each
 * change as soon as it is made. Each setter calls SetProperty, which raises SettingChanged and
 * then SaveSettingToDb. That write is skipped until LoadAsync has initialized the SQLite settings
 * database. When a non-SQLite provider and an instance store are both present, instance-scoped
 * keys are sent to that shared store instead of the local repository. LoadAsync and
 * LoadInstanceSettingsAsync fill the fields through ApplyLoadedValue, which raises no events and
 * writes nothing back. SaveAsync separately writes a JSON snapshot of the properties, with secrets
 * encrypted.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Data;
using RenlaRa.Desktop.Services.Logging;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.ViewModels.Transactions;
using Serilog;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Desktop-specific settings service backed by a SQLite database.
/// </summary>
public class DesktopSettingsService : IDesktopSettingsService, IAppearanceSettings, IDisposable
{
    /// <summary>
    /// Created by the constructor and owned by this instance; Dispose releases it. Its Repository
    /// is used only after LoadAsync has awaited InitializeAsync, which is why every write is gated
    /// on _isInitialized.
    /// </summary>
    private readonly SettingsDatabaseService _dbService;
    /// <summary>
    /// Required dependency. It encrypts secrets before local writes and in the JSON snapshot,
    /// decrypts rows flagged IsEncrypted on load, and tells ciphertext from plaintext both during
    /// the load-time migration and before instance-store saves.
    /// </summary>
    private readonly IApiKeyEncryptionService _encryptionService;
    /// <summary>
    /// Optional shared store for instance-scoped keys. Writes are routed to it only when this and
    /// _providerFactory are both non-null and the active provider is not Sqlite; otherwise every
    /// write stays in the local repository.
    /// </summary>
    private readonly IInstanceSettingsService? _instanceSettings;
    /// <summary>
    /// Consulted only for ActiveProvider. A Sqlite provider turns instance routing and instance
    /// loading off, even when an instance store was supplied.
    /// </summary>
    private readonly IDatabaseProviderFactory? _providerFactory;
    /// <summary>
    /// Serializes the per-setting writes in SaveSettingToDb, so two setters called at the same time
    /// write their rows one after the other. SaveSyncLegacy takes the same lock.
    /// </summary>
    private readonly object _saveLock = new();
    /// <summary>
    /// Set by LoadAsync once the database has been created or migrated. Until then SaveSettingToDb
    /// returns immediately, so property changes made before loading live only in memory. After it
    /// is set, LoadAsync returns early on every later call.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Makes Dispose idempotent, so a second call does not dispose _dbService again.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Fires when a setting changes.
    /// </summary>
    public event EventHandler<SettingChangedEventArgs>? SettingChanged;

    /// <summary>
    /// Fires when the user requests to open the AI setup wizard (e.g., from Settings > Manage link).
    /// </summary>
    public event EventHandler? SetupWizardRequested;

    /// <summary>
    /// Requests the application to show the AI setup wizard.
    /// </summary>
    public void RequestSetupWizard()
    {
        // Raised synchronously on the caller's thread. With no subscribers, the null-conditional
        // operator makes the call a no-op.
        SetupWizardRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Notifies that AI status may have changed (e.g., LLM loaded in wizard).
    /// </summary>
    public void NotifyAIStatusChanged()
    {
        // Fire setting changed event to trigger status refresh
        SettingChanged?.Invoke(this, new SettingChangedEventArgs("AIStatus", null, null));
    }

    /// <summary>
    /// Creates a new settings service backed by the desktop SQLite database.
    /// Uses ApiKeyEncryptionService for encrypted API key storage.
    /// </summary>
    public DesktopSettingsService()
        : this(new ApiKeyEncryptionService())
    {
    }

    /// <param name="instanceSettings">
    /// Instance-scoped settings store. May be null for contexts without an active instance provider;
    /// then every setting behaves as purely local (file mode / legacy).
    /// </param>
    /// <param name="providerFactory">The active database provider factory (same source as instanceSettings).</param>
    public DesktopSettingsService(IApiKeyEncryptionService encryptionService, IInstanceSettingsService? instanceSettings = null, IDatabaseProviderFactory? providerFactory = null)
    {
        // Each service instance gets its own settings database wrapper. Table creation and
        // migrations happen later, in LoadAsync, not in the constructor.
        _dbService = new SettingsDatabaseService();
        // A null encryption service is rejected up front, because saving, loading, migrating and
        // instance routing all call it without checking it again.
        _encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
        // Both optional dependencies are stored as given. Every guard tests them together, so
        // passing only one of them has the same effect as passing neither.
        _instanceSettings = instanceSettings;
        _providerFactory = providerFactory;
    }

    #region Company Information

    /// <summary>
    /// The Company setters coerce null to an empty string before comparing. So assigning null while
    /// the field is already empty is a no-op: SetProperty sees equal values, raises no
    /// SettingChanged and writes nothing. ApplyLoadedValue reads this value from the key
    /// Company.Name.
    /// </summary>
    private string _companyName = string.Empty;
    /// <inheritdoc />
    public string CompanyName
    {
        get => _companyName;
        // SetProperty receives the name CompanyName through CallerMemberName. That name is what
        // SettingsHelper.GetSettingInfo maps to a category and key, so renaming the property
        // changes the name that the mapping must recognize.
        set => SetProperty(ref _companyName, value ?? string.Empty);
    }

    private string _companyAddressLine1 = string.Empty;
    /// <inheritdoc />
    public string CompanyAddressLine1
    {
        get => _companyAddressLine1;
        set => SetProperty(ref _companyAddressLine1, value ?? string.Empty);
    }

    private string _companyAddressLine2 = string.Empty;
    /// <inheritdoc />
    public string CompanyAddressLine2
    {
        get => _companyAddressLine2;
        set => SetProperty(ref _companyAddressLine2, value ?? string.Empty);
    }

    /// <summary>
    /// The remaining Company properties follow the same pattern and load from the Company category;
    /// for example, CompanyPhone loads from Company.Phone and CompanyTaxId from Company.TaxId.
    /// </summary>
    private string _companyPhone = string.Empty;
    /// <inheritdoc />
    public string CompanyPhone
    {
        get => _companyPhone;
        set => SetProperty(ref _companyPhone, value ?? string.Empty);
    }

    private string _companyEmail = string.Empty;
    /// <inheritdoc />
    public string CompanyEmail
    {
        get => _companyEmail;
        set => SetProperty(ref _companyEmail, value ?? string.Empty);
    }

    private string _companyWebsite = string.Empty;
    /// <inheritdoc />
    public string CompanyWebsite
    {
        get => _companyWebsite;
        set => SetProperty(ref _companyWebsite, value ?? string.Empty);
    }

    private string _companyTaxId = string.Empty;
    /// <inheritdoc />
    public string CompanyTaxId
    {
        get => _companyTaxId;
        set => SetProperty(ref _companyTaxId, value ?? string.Empty);
    }

    #endregion

    #region General

    /// <summary>
    /// Unlike the Company setters, the General setters pass null straight through to SetProperty.
    /// On load, a null Currency falls back to USD in ApplyLoadedValue, matching this initializer.
    /// ResetToDefaults repeats the same literal, so changing this default means changing it in all
    /// three places.
    /// </summary>
    private string _currency = "USD";
    /// <inheritdoc />
    public string Currency
    {
        get => _currency;
        set => SetProperty(ref _currency, value);
    }

    /// <summary>
    /// The date format default appears in the same three places: this initializer, the null
    /// fallback in ApplyLoadedValue and ResetToDefaults.
    /// </summary>
    private string _dateFormat = "MM/dd/yyyy";
    /// <inheritdoc />
    public string DateFormat
    {
        get => _dateFormat;
        set => SetProperty(ref _dateFormat, value);
    }

    /// <summary>
    /// Stored under General.FirstDayOfWeek through the SettingsHelper conversions. Unlike the
    /// string settings, ApplyLoadedValue has no fallback of its own here, so the loaded value is
    /// whatever FromStorageValue&lt;DayOfWeek&gt; yields.
    /// </summary>
    private DayOfWeek _firstDayOfWeek = DayOfWeek.Sunday;
    /// <inheritdoc />
    public DayOfWeek FirstDayOfWeek
    {
        get => _firstDayOfWeek;
        set => SetProperty(ref _firstDayOfWeek, value);
    }

    /// <summary>
    /// The setter accepts any int and stores it without checking. On load it is read back from
    /// General.FiscalYearStartMonth with FromStorageValue&lt;int&gt;.
    /// </summary>
    private int _fiscalYearStartMonth = 1;
    /// <inheritdoc />
    public int FiscalYearStartMonth
    {
        get => _fiscalYearStartMonth;
        set => SetProperty(ref _fiscalYearStartMonth, value);
    }

    /// <summary>
    /// Nullable Guid. It is converted through FromStorageValue&lt;Guid?&gt; on load, and
    /// ResetToDefaults sets it back to null.
    /// </summary>
    private Guid? _defaultAccountId;
    /// <inheritdoc />
    public Guid? DefaultAccountId
    {
        get => _defaultAccountId;
        set => SetProperty(ref _defaultAccountId, value);
    }

    /// <summary>
    /// Starts as Last60Days. ResetToDefaults restores the same preset.
    /// </summary>
    private DateRangePreset _defaultDateRangePreset = DateRangePreset.Last60Days;
    /// <inheritdoc />
    public DateRangePreset DefaultDateRangePreset
    {
        get => _defaultDateRangePreset;
        set => SetProperty(ref _defaultDateRangePreset, value);
    }

    private bool _launchAtStartup;
    /// <inheritdoc />
    public bool LaunchAtStartup
    {
        get => _launchAtStartup;
        set => SetProperty(ref _launchAtStartup, value);
    }

    private bool _startMinimized;
    /// <inheritdoc />
    public bool StartMinimized
    {
        get => _startMinimized;
        set => SetProperty(ref _startMinimized, value);
    }

    #endregion

    #region Update

    /// <summary>
    /// Update settings load from keys in the Update category, such as Update.Channel and
    /// Update.AutoCheckUpdates. A null channel loads as stable, the same value as this initializer.
    /// </summary>
    private string _updateChannel = "stable";
    /// <inheritdoc />
    public string UpdateChannel
    {
        get => _updateChannel;
        set => SetProperty(ref _updateChannel, value);
    }

    private bool _autoCheckUpdates = true;
    /// <inheritdoc />
    public bool AutoCheckUpdates
    {
        get => _autoCheckUpdates;
        set => SetProperty(ref _autoCheckUpdates, value);
    }

    private bool _autoDownloadUpdates = true;
    /// <inheritdoc />
    public bool AutoDownloadUpdates
    {
        get => _autoDownloadUpdates;
        set => SetProperty(ref _autoDownloadUpdates, value);
    }

    private DateTime? _lastUpdateCheck;
    /// <inheritdoc />
    public DateTime? LastUpdateCheck
    {
        get => _lastUpdateCheck;
        set => SetProperty(ref _lastUpdateCheck, value);
    }

    /// <summary>
    /// SkippedVersion and LastSeenVersion are copied straight from the stored value on load. A null
    /// row value therefore stays null rather than becoming an empty string.
    /// </summary>
    private string? _skippedVersion;
    /// <inheritdoc />
    public string? SkippedVersion
    {
        get => _skippedVersion;
        set => SetProperty(ref _skippedVersion, value);
    }

    private string? _lastSeenVersion;
    /// <inheritdoc />
    public string? LastSeenVersion
    {
        get => _lastSeenVersion;
        set => SetProperty(ref _lastSeenVersion, value);
    }

    #endregion

    #region Setup

    /// <summary>
    /// Loaded from General.ShowSetupWizardOnFileCreation even though it sits in its own region
    /// here. The stored category comes from the storage mapping, not from the region layout.
    /// </summary>
    private bool _showSetupWizardOnFileCreation = true;
    /// <inheritdoc />
    public bool ShowSetupWizardOnFileCreation
    {
        get => _showSetupWizardOnFileCreation;
        set => SetProperty(ref _showSetupWizardOnFileCreation, value);
    }

    #endregion

    #region Appearance

    /// <summary>
    /// Appearance values load from keys in the Appearance category. Because the setter runs
    /// SetProperty, a theme change raises SettingChanged carrying both the old and the new AppTheme
    /// value.
    /// </summary>
    private AppTheme _theme = AppTheme.Light;
    /// <inheritdoc />
    public AppTheme Theme
    {
        get => _theme;
        set => SetProperty(ref _theme, value);
    }

    /// <summary>
    /// Any int is accepted. Unlike the zoom level below, the interface scale is not clamped.
    /// </summary>
    private int _interfaceScale = 100;
    /// <inheritdoc />
    public int InterfaceScale
    {
        get => _interfaceScale;
        set => SetProperty(ref _interfaceScale, value);
    }

    private UIDensity _density = UIDensity.Comfortable;
    /// <inheritdoc />
    public UIDensity Density
    {
        get => _density;
        set => SetProperty(ref _density, value);
    }

    private bool _startWithSidebarCollapsed;
    /// <inheritdoc />
    public bool StartWithSidebarCollapsed
    {
        get => _startWithSidebarCollapsed;
        set => SetProperty(ref _startWithSidebarCollapsed, value);
    }

    private bool _showAccountBalancesInSidebar;
    /// <inheritdoc />
    public bool ShowAccountBalancesInSidebar
    {
        get => _showAccountBalancesInSidebar;
        set => SetProperty(ref _showAccountBalancesInSidebar, value);
    }

    private bool _hasChosenTheme;
    /// <inheritdoc />
    public bool HasChosenTheme
    {
        get => _hasChosenTheme;
        set => SetProperty(ref _hasChosenTheme, value);
    }

    /// <summary>
    /// Kept as a plain field behind GetZoomLevel and SaveZoomLevel rather than a property. Changes
    /// to it therefore never pass through SetProperty and raise no SettingChanged. Values loaded by
    /// ApplyLoadedValue from Appearance.ZoomLevel are assigned without clamping.
    /// </summary>
    private double _zoomLevel = 100;

    /// <summary>
    /// Gets the zoom level for content scaling (50-200%).
    /// </summary>
    public double GetZoomLevel() => _zoomLevel;

    /// <summary>
    /// Saves the zoom level setting.
    /// </summary>
    public void SaveZoomLevel(double level)
    {
        // Clamps the value to the 50 to 200 range before storing it. For example, 250 becomes 200,
        // 30 becomes 50, and 120 is kept as is.
        _zoomLevel = Math.Clamp(level, 50, 200);
        // The returned task is discarded, so this method returns before the JSON file is written.
        // SaveAsync builds its snapshot synchronously before its only await, so the file reflects
        // the state at the moment of this call.
        _ = SaveAsync();
    }

    #endregion

    #region AI

    /// <summary>
    /// AI-region settings load from several categories: AI for the cloud keys and switches; Claude,
    /// Gemini and OpenAI for the model ids; MarketData, Maps and Email for the other service
    /// credentials; LocalLLM for the local model; and Subscriptions for detection options.
    /// </summary>
    private bool _aiCategorizationEnabled = true;
    /// <inheritdoc />
    public bool AICategorizationEnabled
    {
        get => _aiCategorizationEnabled;
        set => SetProperty(ref _aiCategorizationEnabled, value);
    }

    /// <summary>
    /// The default of 93 is repeated in ResetToDefaults. On load, the value goes through
    /// FromStorageValue&lt;int&gt; with no fallback of its own.
    /// </summary>
    private int _autoApplyConfidenceThreshold = 93;
    /// <inheritdoc />
    public int AutoApplyConfidenceThreshold
    {
        get => _autoApplyConfidenceThreshold;
        set => SetProperty(ref _autoApplyConfidenceThreshold, value);
    }

    private int _minimumVoteConfidenceThreshold = 30;
    /// <inheritdoc />
    public int MinimumVoteConfidenceThreshold
    {
        get => _minimumVoteConfidenceThreshold;
        set => SetProperty(ref _minimumVoteConfidenceThreshold, value);
    }

    /// <summary>
    /// A null stored value loads as this same localhost address. The initializer, the fallback in
    /// ApplyLoadedValue and ResetToDefaults must stay identical.
    /// </summary>
    private string _ollamaUrl = "http://localhost:11434";
    /// <inheritdoc />
    public string OllamaUrl
    {
        get => _ollamaUrl;
        set => SetProperty(ref _ollamaUrl, value);
    }

    private string _ollamaModel = "llama3.2";
    /// <inheritdoc />
    public string OllamaModel
    {
        get => _ollamaModel;
        set => SetProperty(ref _ollamaModel, value);
    }

    /// <summary>
    /// Held decrypted in memory. SaveAsync passes it through ProtectForFile before writing JSON. A
    /// per-setting write encrypts it only when GetSettingInfo flags the key as encrypted.
    /// LoadSettingFromDb decrypts rows flagged IsEncrypted before they reach this field.
    /// </summary>
    private string _claudeApiKey = string.Empty;
    /// <inheritdoc />
    public string ClaudeApiKey
    {
        get => _claudeApiKey;
        set => SetProperty(ref _claudeApiKey, value);
    }

    private bool _claudeEnabled;
    /// <inheritdoc />
    public bool ClaudeEnabled
    {
        get => _claudeEnabled;
        set => SetProperty(ref _claudeEnabled, value);
    }

    /// <summary>
    /// Initialized from KnownAIModels rather than a literal. On load, the stored id under
    /// Claude.Model goes through ResolveClaudeModelId before it is assigned.
    /// </summary>
    private string _claudeModel = KnownAIModels.GetDefaultClaudeModelId();
    /// <inheritdoc />
    public string ClaudeModel
    {
        get => _claudeModel;
        set => SetProperty(ref _claudeModel, value);
    }

    private string _geminiApiKey = string.Empty;
    /// <inheritdoc />
    public string GeminiApiKey
    {
        get => _geminiApiKey;
        set => SetProperty(ref _geminiApiKey, value);
    }

    private bool _geminiEnabled;
    /// <inheritdoc />
    public bool GeminiEnabled
    {
        get => _geminiEnabled;
        set => SetProperty(ref _geminiEnabled, value);
    }

    /// <summary>
    /// Same pattern as the Claude model: loaded from Gemini.Model through ResolveGeminiModelId.
    /// </summary>
    private string _geminiModel = KnownAIModels.GetDefaultGeminiModelId();
    /// <inheritdoc />
    public string GeminiModel
    {
        get => _geminiModel;
        set => SetProperty(ref _geminiModel, value);
    }

    private string _openAIApiKey = string.Empty;
    /// <inheritdoc />
    public string OpenAIApiKey
    {
        get => _openAIApiKey;
        set => SetProperty(ref _openAIApiKey, value);
    }

    private bool _openAIEnabled;
    /// <inheritdoc />
    public bool OpenAIEnabled
    {
        get => _openAIEnabled;
        set => SetProperty(ref _openAIEnabled, value);
    }

    /// <summary>
    /// Loaded from OpenAI.Model through ResolveOpenAIModelId. ResetToDefaults calls the same
    /// KnownAIModels default getter as this initializer.
    /// </summary>
    private string _openAIModel = KnownAIModels.GetDefaultOpenAIModelId();
    /// <inheritdoc />
    public string OpenAIModel
    {
        get => _openAIModel;
        set => SetProperty(ref _openAIModel, value);
    }

    /// <summary>
    /// Loaded from Maps.GoogleMapsApiKey, not from the AI category, even though it sits in this
    /// region. It is encrypted in the JSON snapshot like the AI keys.
    /// </summary>
    private string _googleMapsApiKey = string.Empty;
    /// <inheritdoc />
    public string GoogleMapsApiKey
    {
        get => _googleMapsApiKey;
        set => SetProperty(ref _googleMapsApiKey, value);
    }

    /// <summary>
    /// The four market-data keys load from the MarketData category. Like the AI keys, each is
    /// passed through ProtectForFile in the JSON snapshot.
    /// </summary>
    private string _alphaVantageApiKey = string.Empty;
    /// <inheritdoc />
    public string AlphaVantageApiKey
    {
        get => _alphaVantageApiKey;
        set => SetProperty(ref _alphaVantageApiKey, value);
    }

    private string _cryptoCompareApiKey = string.Empty;
    /// <inheritdoc />
    public string CryptoCompareApiKey
    {
        get => _cryptoCompareApiKey;
        set => SetProperty(ref _cryptoCompareApiKey, value);
    }

    private string _moralisApiKey = string.Empty;
    /// <inheritdoc />
    public string MoralisApiKey
    {
        get => _moralisApiKey;
        set => SetProperty(ref _moralisApiKey, value);
    }

    private string _blockchairApiKey = string.Empty;
    /// <inheritdoc />
    public string BlockchairApiKey
    {
        get => _blockchairApiKey;
        set => SetProperty(ref _blockchairApiKey, value);
    }

    /// <summary>
    /// Encrypted with ProtectForFile in the JSON snapshot. The other SMTP and invoice fields are
    /// written there as plain values.
    /// </summary>
    private string _smtpPassword = string.Empty;
    /// <inheritdoc />
    public string SmtpPassword
    {
        get => _smtpPassword;
        set => SetProperty(ref _smtpPassword, value);
    }

    private string _invoiceFromEmail = string.Empty;
    /// <inheritdoc />
    public string InvoiceFromEmail
    {
        get => _invoiceFromEmail;
        set => SetProperty(ref _invoiceFromEmail, value);
    }

    private string _invoiceDefaultCc = string.Empty;
    /// <inheritdoc />
    public string InvoiceDefaultCc
    {
        get => _invoiceDefaultCc;
        set => SetProperty(ref _invoiceDefaultCc, value);
    }

    private bool _automaticInvoiceSendingEnabled = true;
    /// <inheritdoc />
    public bool AutomaticInvoiceSendingEnabled
    {
        get => _automaticInvoiceSendingEnabled;
        set => SetProperty(ref _automaticInvoiceSendingEnabled, value);
    }

    private string _invoiceDefaultBcc = string.Empty;
    /// <inheritdoc />
    public string InvoiceDefaultBcc
    {
        get => _invoiceDefaultBcc;
        set => SetProperty(ref _invoiceDefaultBcc, value);
    }

    private string _smtpHost = string.Empty;
    /// <inheritdoc />
    public string SmtpHost
    {
        get => _smtpHost;
        set => SetProperty(ref _smtpHost, value);
    }

    /// <summary>
    /// 587 is both the initial value and the load fallback. ApplyLoadedValue replaces a loaded 0
    /// with 587, so a row that converts to 0 never leaves the port at 0 after loading.
    /// </summary>
    private int _smtpPort = 587;
    /// <inheritdoc />
    public int SmtpPort
    {
        get => _smtpPort;
        set => SetProperty(ref _smtpPort, value);
    }

    private string _smtpUsername = string.Empty;
    /// <inheritdoc />
    public string SmtpUsername
    {
        get => _smtpUsername;
        set => SetProperty(ref _smtpUsername, value);
    }

    /// <summary>
    /// True by default. On load, an absent or empty stored value also gives true, while a non-empty
    /// value is converted normally.
    /// </summary>
    private bool _smtpEnableSsl = true;
    /// <inheritdoc />
    public bool SmtpEnableSsl
    {
        get => _smtpEnableSsl;
        set => SetProperty(ref _smtpEnableSsl, value);
    }

    private bool _allowAnonymizedData = false;
    /// <inheritdoc />
    public bool AllowAnonymizedData
    {
        get => _allowAnonymizedData;
        set => SetProperty(ref _allowAnonymizedData, value);
    }

    private bool _includeMerchantNames = true;
    /// <inheritdoc />
    public bool IncludeMerchantNames
    {
        get => _includeMerchantNames;
        set => SetProperty(ref _includeMerchantNames, value);
    }

    private bool _includeAmounts;
    /// <inheritdoc />
    public bool IncludeAmounts
    {
        get => _includeAmounts;
        set => SetProperty(ref _includeAmounts, value);
    }

    private string _userCity = string.Empty;
    /// <inheritdoc />
    public string UserCity
    {
        get => _userCity;
        set => SetProperty(ref _userCity, value ?? string.Empty);
    }

    private string _userState = string.Empty;
    /// <inheritdoc />
    public string UserState
    {
        get => _userState;
        set => SetProperty(ref _userState, value ?? string.Empty);
    }

    /// <summary>
    /// UserCountry falls back to US on null, both in the setter and on load. UserCity and UserState
    /// fall back to an empty string instead.
    /// </summary>
    private string _userCountry = "US";
    /// <inheritdoc />
    public string UserCountry
    {
        get => _userCountry;
        set => SetProperty(ref _userCountry, value ?? "US");
    }

    private bool _enableWebSearchEnrichment = true;
    /// <inheritdoc />
    public bool EnableWebSearchEnrichment
    {
        get => _enableWebSearchEnrichment;
        set => SetProperty(ref _enableWebSearchEnrichment, value);
    }

    private bool _enableGoogleSearch = true;
    /// <inheritdoc />
    public bool EnableGoogleSearch
    {
        get => _enableGoogleSearch;
        set => SetProperty(ref _enableGoogleSearch, value);
    }

    private bool _preferGoogleOverDuckDuckGo = true;
    /// <inheritdoc />
    public bool PreferGoogleOverDuckDuckGo
    {
        get => _preferGoogleOverDuckDuckGo;
        set => SetProperty(ref _preferGoogleOverDuckDuckGo, value);
    }

    private bool _preferCloudOverLocalLLM = true;
    /// <inheritdoc />
    public bool PreferCloudOverLocalLLM
    {
        get => _preferCloudOverLocalLLM;
        set => SetProperty(ref _preferCloudOverLocalLLM, value);
    }

    private bool _useAIForSubscriptionDetection = true;
    /// <inheritdoc />
    public bool UseAIForSubscriptionDetection
    {
        get => _useAIForSubscriptionDetection;
        set => SetProperty(ref _useAIForSubscriptionDetection, value);
    }

    /// <summary>
    /// A comma-separated list held in a single string; nothing here splits or validates it. On load
    /// it is converted with FromStorageValue&lt;string&gt; rather than given a null fallback,
    /// unlike most string settings.
    /// </summary>
    private string _subscriptionExcludedCategories = "Groceries,Gas & Fuel,Restaurants,Coffee Shops,ATM,Transfers";
    /// <inheritdoc />
    public string SubscriptionExcludedCategories
    {
        get => _subscriptionExcludedCategories;
        set => SetProperty(ref _subscriptionExcludedCategories, value);
    }

    private bool _subscriptionDefaultCardView = true;
    /// <inheritdoc />
    public bool SubscriptionDefaultCardView
    {
        get => _subscriptionDefaultCardView;
        set => SetProperty(ref _subscriptionDefaultCardView, value);
    }

    private bool _localLlamaEnabled = true;
    /// <inheritdoc />
    public bool LocalLlamaEnabled
    {
        get => _localLlamaEnabled;
        set => SetProperty(ref _localLlamaEnabled, value);
    }

    /// <summary>
    /// A relative path whose default is repeated in the load fallback and in ResetToDefaults.
    /// </summary>
    private string _localLlamaModelPath = "Assets/Models/Llama-3.2-3B-Instruct-Q4_K_M.gguf";
    /// <inheritdoc />
    public string LocalLlamaModelPath
    {
        get => _localLlamaModelPath;
        set => SetProperty(ref _localLlamaModelPath, value);
    }

    private int _localLlamaContextSize = 4096;
    /// <inheritdoc />
    public int LocalLlamaContextSize
    {
        get => _localLlamaContextSize;
        set => SetProperty(ref _localLlamaContextSize, value);
    }

    private int _localLlamaGpuLayerCount = -1;
    /// <inheritdoc />
    public int LocalLlamaGpuLayerCount
    {
        get => _localLlamaGpuLayerCount;
        set => SetProperty(ref _localLlamaGpuLayerCount, value);
    }

    private double _localLlamaTemperature = 0.3;
    /// <inheritdoc />
    public double LocalLlamaTemperature
    {
        get => _localLlamaTemperature;
        set => SetProperty(ref _localLlamaTemperature, value);
    }

    private int _localLlamaMaxTokens = 512;
    /// <inheritdoc />
    public int LocalLlamaMaxTokens
    {
        get => _localLlamaMaxTokens;
        set => SetProperty(ref _localLlamaMaxTokens, value);
    }

    private int _localLlamaThreadCount = -1; // -1 = auto
    /// <inheritdoc />
    public int LocalLlamaThreadCount
    {
        get => _localLlamaThreadCount;
        set => SetProperty(ref _localLlamaThreadCount, value);
    }

    private bool _localLlamaLazyInit = true;
    /// <inheritdoc />
    public bool LocalLlamaLazyInit
    {
        get => _localLlamaLazyInit;
        set => SetProperty(ref _localLlamaLazyInit, value);
    }

    private int _localLlamaTimeoutSeconds = 60;
    /// <inheritdoc />
    public int LocalLlamaTimeoutSeconds
    {
        get => _localLlamaTimeoutSeconds;
        set => SetProperty(ref _localLlamaTimeoutSeconds, value);
    }

    /// <summary>
    /// HasCompletedAISetup is stored under LocalLLM.HasCompletedSetup, while
    /// HasCompletedLicenseSetup uses License.HasCompletedSetup. The key name is the same in two
    /// different categories, so the category is what tells them apart.
    /// </summary>
    private bool _hasCompletedAISetup;
    /// <inheritdoc />
    public bool HasCompletedAISetup
    {
        get => _hasCompletedAISetup;
        set => SetProperty(ref _hasCompletedAISetup, value);
    }

    private bool _hasCompletedLicenseSetup;
    /// <inheritdoc />
    public bool HasCompletedLicenseSetup
    {
        get => _hasCompletedLicenseSetup;
        set => SetProperty(ref _hasCompletedLicenseSetup, value);
    }

    private bool _hasAcceptedEula;
    /// <inheritdoc />
    public bool HasAcceptedEula
    {
        get => _hasAcceptedEula;
        set => SetProperty(ref _hasAcceptedEula, value);
    }

    private string _localLlamaSelectedModel = "";
    /// <inheritdoc />
    public string LocalLlamaSelectedModel
    {
        get => _localLlamaSelectedModel;
        set => SetProperty(ref _localLlamaSelectedModel, value);
    }

    #endregion

    #region Backup

    /// <summary>
    /// Backup settings load from the Backup category. The integration settings later in this region
    /// load from their own categories: SimpleFin, SnapTrade, Plaid, Amazon and Features.
    /// </summary>
    private bool _autoBackupEnabled = true;
    /// <inheritdoc />
    public bool AutoBackupEnabled
    {
        get => _autoBackupEnabled;
        set => SetProperty(ref _autoBackupEnabled, value);
    }

    private BackupFrequency _backupFrequency = BackupFrequency.Daily;
    /// <inheritdoc />
    public BackupFrequency BackupFrequency
    {
        get => _backupFrequency;
        set => SetProperty(ref _backupFrequency, value);
    }

    private int _backupRetentionCount = 30;
    /// <inheritdoc />
    public int BackupRetentionCount
    {
        get => _backupRetentionCount;
        set => SetProperty(ref _backupRetentionCount, value);
    }

    /// <summary>
    /// Computed from the user's Documents folder when each instance is constructed. A null stored
    /// value also falls back to GetDefaultBackupFolder on load, and ResetToDefaults calls it again.
    /// </summary>
    private string _backupFolder = GetDefaultBackupFolder();
    /// <inheritdoc />
    public string BackupFolder
    {
        get => _backupFolder;
        set => SetProperty(ref _backupFolder, value);
    }

    /// <summary>
    /// Treated as a secret in the JSON snapshot and passed through ProtectForFile, unlike
    /// SimpleFinEnabled and SimpleFinLastSync.
    /// </summary>
    private string _simpleFinAccessUrl = string.Empty;
    /// <inheritdoc />
    public string SimpleFinAccessUrl
    {
        get => _simpleFinAccessUrl;
        set => SetProperty(ref _simpleFinAccessUrl, value);
    }

    private bool _simpleFinEnabled = true;
    /// <inheritdoc />
    public bool SimpleFinEnabled
    {
        get => _simpleFinEnabled;
        set => SetProperty(ref _simpleFinEnabled, value);
    }

    private DateTime? _simpleFinLastSync;
    /// <inheritdoc />
    public DateTime? SimpleFinLastSync
    {
        get => _simpleFinLastSync;
        set => SetProperty(ref _simpleFinLastSync, value);
    }

    /// <summary>
    /// SnapTrade ClientId and UserId are written to JSON as plain values, while ConsumerKey and
    /// UserSecret go through ProtectForFile.
    /// </summary>
    private string _snapTradeClientId = string.Empty;
    /// <inheritdoc />
    public string SnapTradeClientId
    {
        get => _snapTradeClientId;
        set => SetProperty(ref _snapTradeClientId, value);
    }

    private string _snapTradeConsumerKey = string.Empty;
    /// <inheritdoc />
    public string SnapTradeConsumerKey
    {
        get => _snapTradeConsumerKey;
        set => SetProperty(ref _snapTradeConsumerKey, value);
    }

    private string _snapTradeUserId = string.Empty;
    /// <inheritdoc />
    public string SnapTradeUserId
    {
        get => _snapTradeUserId;
        set => SetProperty(ref _snapTradeUserId, value);
    }

    private string _snapTradeUserSecret = string.Empty;
    /// <inheritdoc />
    public string SnapTradeUserSecret
    {
        get => _snapTradeUserSecret;
        set => SetProperty(ref _snapTradeUserSecret, value);
    }

    private bool _snapTradeEnabled;
    /// <inheritdoc />
    public bool SnapTradeEnabled
    {
        get => _snapTradeEnabled;
        set => SetProperty(ref _snapTradeEnabled, value);
    }

    private DateTime? _snapTradeLastSync;
    /// <inheritdoc />
    public DateTime? SnapTradeLastSync
    {
        get => _snapTradeLastSync;
        set => SetProperty(ref _snapTradeLastSync, value);
    }

    /// <summary>
    /// PlaidSecret is the only Plaid field encrypted in the JSON snapshot. The environment defaults
    /// to sandbox, both here and when a null value is loaded.
    /// </summary>
    private string _plaidClientId = string.Empty;
    /// <inheritdoc />
    public string PlaidClientId
    {
        get => _plaidClientId;
        set => SetProperty(ref _plaidClientId, value);
    }

    private string _plaidSecret = string.Empty;
    /// <inheritdoc />
    public string PlaidSecret
    {
        get => _plaidSecret;
        set => SetProperty(ref _plaidSecret, value);
    }

    private string _plaidEnvironment = "sandbox";
    /// <inheritdoc />
    public string PlaidEnvironment
    {
        get => _plaidEnvironment;
        set => SetProperty(ref _plaidEnvironment, value);
    }

    private bool _plaidEnabled;
    /// <inheritdoc />
    public bool PlaidEnabled
    {
        get => _plaidEnabled;
        set => SetProperty(ref _plaidEnabled, value);
    }

    /// <summary>
    /// The Amazon matching values are plain ints and bools with no range checks. ResetToDefaults
    /// restores 85 and 7.
    /// </summary>
    private int _amazonAutoMatchThreshold = 85;
    /// <inheritdoc />
    public int AmazonAutoMatchThreshold
    {
        get => _amazonAutoMatchThreshold;
        set => SetProperty(ref _amazonAutoMatchThreshold, value);
    }

    private int _amazonDateToleranceDays = 7;
    /// <inheritdoc />
    public int AmazonDateToleranceDays
    {
        get => _amazonDateToleranceDays;
        set => SetProperty(ref _amazonDateToleranceDays, value);
    }

    private bool _amazonExcludeAWS = true;
    /// <inheritdoc />
    public bool AmazonExcludeAWS
    {
        get => _amazonExcludeAWS;
        set => SetProperty(ref _amazonExcludeAWS, value);
    }

    private bool _amazonExcludePrime = true;
    /// <inheritdoc />
    public bool AmazonExcludePrime
    {
        get => _amazonExcludePrime;
        set => SetProperty(ref _amazonExcludePrime, value);
    }

    private bool _amazonAutoCreateSplits;
    /// <inheritdoc />
    public bool AmazonAutoCreateSplits
    {
        get => _amazonAutoCreateSplits;
        set => SetProperty(ref _amazonAutoCreateSplits, value);
    }

    /// <summary>
    /// Feature switches load from the Features category. Most default to on, but Recategorization
    /// and MultiProvider default to off, both here and in ResetToDefaults.
    /// </summary>
    private bool _featureMileageEnabled = true;
    /// <inheritdoc />
    public bool FeatureMileageEnabled
    {
        get => _featureMileageEnabled;
        set => SetProperty(ref _featureMileageEnabled, value);
    }

    private bool _featureInvoicesEnabled = true;
    /// <inheritdoc />
    public bool FeatureInvoicesEnabled
    {
        get => _featureInvoicesEnabled;
        set => SetProperty(ref _featureInvoicesEnabled, value);
    }

    private bool _featureInvestmentsEnabled = true;
    /// <inheritdoc />
    public bool FeatureInvestmentsEnabled
    {
        get => _featureInvestmentsEnabled;
        set => SetProperty(ref _featureInvestmentsEnabled, value);
    }

    private bool _featureBankingEnabled = true;
    /// <inheritdoc />
    public bool FeatureBankingEnabled
    {
        get => _featureBankingEnabled;
        set => SetProperty(ref _featureBankingEnabled, value);
    }

    private bool _featureAmazonEnabled = true;
    /// <inheritdoc />
    public bool FeatureAmazonEnabled
    {
        get => _featureAmazonEnabled;
        set => SetProperty(ref _featureAmazonEnabled, value);
    }

    private bool _featureMarketplacesEnabled = true;
    /// <inheritdoc />
    public bool FeatureMarketplacesEnabled
    {
        get => _featureMarketplacesEnabled;
        set => SetProperty(ref _featureMarketplacesEnabled, value);
    }

    private bool _featureBudgetsEnabled = true;
    /// <inheritdoc />
    public bool FeatureBudgetsEnabled
    {
        get => _featureBudgetsEnabled;
        set => SetProperty(ref _featureBudgetsEnabled, value);
    }

    private bool _featureScheduledEnabled = true;
    /// <inheritdoc />
    public bool FeatureScheduledEnabled
    {
        get => _featureScheduledEnabled;
        set => SetProperty(ref _featureScheduledEnabled, value);
    }

    private bool _featureBillsEnabled = true;
    /// <inheritdoc />
    public bool FeatureBillsEnabled
    {
        get => _featureBillsEnabled;
        set => SetProperty(ref _featureBillsEnabled, value);
    }

    private bool _featureSubscriptionsEnabled = true;
    /// <inheritdoc />
    public bool FeatureSubscriptionsEnabled
    {
        get => _featureSubscriptionsEnabled;
        set => SetProperty(ref _featureSubscriptionsEnabled, value);
    }

    private bool _featureRecategorizationEnabled = false;
    /// <inheritdoc />
    public bool FeatureRecategorizationEnabled
    {
        get => _featureRecategorizationEnabled;
        set => SetProperty(ref _featureRecategorizationEnabled, value);
    }

    private bool _featureStatementExtractorEnabled = true;
    /// <inheritdoc />
    public bool FeatureStatementExtractorEnabled
    {
        get => _featureStatementExtractorEnabled;
        set => SetProperty(ref _featureStatementExtractorEnabled, value);
    }

    /// <summary>
    /// Loaded from Features.ShowQboMigrationOption, even though its name lacks the Feature prefix.
    /// </summary>
    private bool _showQboMigrationOption = true;
    /// <inheritdoc />
    public bool ShowQboMigrationOption
    {
        get => _showQboMigrationOption;
        set => SetProperty(ref _showQboMigrationOption, value);
    }

    private bool _featureMultiProviderEnabled = false;
    /// <inheritdoc />
    public bool FeatureMultiProviderEnabled
    {
        get => _featureMultiProviderEnabled;
        set => SetProperty(ref _featureMultiProviderEnabled, value);
    }

    #endregion

    #region View

    /// <summary>
    /// View modes load from the View category, each converted with FromStorageValue for its own
    /// enum type.
    /// </summary>
    private ViewMode _viewMode = ViewMode.All;
    /// <inheritdoc />
    public ViewMode ViewMode
    {
        get => _viewMode;
        set => SetProperty(ref _viewMode, value);
    }

    private TransactionSaveMode _transactionSaveMode = TransactionSaveMode.AutoSaveOnRowChange;
    /// <inheritdoc />
    public TransactionSaveMode TransactionSaveMode
    {
        get => _transactionSaveMode;
        set => SetProperty(ref _transactionSaveMode, value);
    }

    private AmountDisplayMode _amountDisplayMode = AmountDisplayMode.DebitCredit;
    /// <inheritdoc />
    public AmountDisplayMode AmountDisplayMode
    {
        get => _amountDisplayMode;
        set => SetProperty(ref _amountDisplayMode, value);
    }

    private AccountCardDisplayMode _accountCardDisplayMode = AccountCardDisplayMode.CompactCards;
    /// <inheritdoc />
    public AccountCardDisplayMode AccountCardDisplayMode
    {
        get => _accountCardDisplayMode;
        set => SetProperty(ref _accountCardDisplayMode, value);
    }

    private Models.CategoryDisplayMode _categoryDisplayMode = Models.CategoryDisplayMode.FullPath;
    /// <inheritdoc />
    public Models.CategoryDisplayMode CategoryDisplayMode
    {
        get => _categoryDisplayMode;
        set => SetProperty(ref _categoryDisplayMode, value);
    }

    private ReportDisplayMode _reportDisplayMode = ReportDisplayMode.TextOnly;
    /// <inheritdoc />
    public ReportDisplayMode ReportDisplayMode
    {
        get => _reportDisplayMode;
        set => SetProperty(ref _reportDisplayMode, value);
    }

    #endregion

    #region Crash Reporting

    /// <summary>
    /// Crash reporting is off by default. The DSN literal below is also the null fallback on load
    /// and the value ResetToDefaults restores.
    /// </summary>
    private bool _crashReportingEnabled;
    /// <inheritdoc />
    public bool CrashReportingEnabled
    {
        get => _crashReportingEnabled;
        set => SetProperty(ref _crashReportingEnabled, value);
    }

    private string _crashReportingDsn = "YOUR_SENTRY_DSN";
    /// <inheritdoc />
    public string CrashReportingDsn
    {
        get => _crashReportingDsn;
        set => SetProperty(ref _crashReportingDsn, value);
    }

    #endregion

    #region Telemetry

    /// <summary>
    /// The telemetry server URL and app key each use one literal in three places: the initializer,
    /// the load fallback and the reset value.
    /// </summary>
    private TelemetryLevel _telemetryLevel = TelemetryLevel.Essential;
    /// <inheritdoc />
    public TelemetryLevel TelemetryLevel
    {
        get => _telemetryLevel;
        set => SetProperty(ref _telemetryLevel, value);
    }

    private string _telemetryServerUrl = "https://telemetry.example";
    /// <inheritdoc />
    public string TelemetryServerUrl
    {
        get => _telemetryServerUrl;
        set => SetProperty(ref _telemetryServerUrl, value);
    }

    private string _telemetryAppKey = "YOUR_APP_KEY";
    /// <inheritdoc />
    public string TelemetryAppKey
    {
        get => _telemetryAppKey;
        set => SetProperty(ref _telemetryAppKey, value);
    }

    #endregion

    #region Logging

    /// <summary>
    /// Unlike the other settings, a change to this one takes effect immediately in the logging
    /// configuration as well as in storage.
    /// </summary>
    private LogLevel _minimumLogLevel = LogLevel.Information;
    /// <inheritdoc />
    public LogLevel MinimumLogLevel
    {
        get => _minimumLogLevel;
        set
        {
            // SetProperty returns nothing, so the old value is captured here to learn whether the
            // assignment actually changed the field. Assigning the current level skips the logging
            // update.
            var oldValue = _minimumLogLevel;
            SetProperty(ref _minimumLogLevel, value);
            // By this point SetProperty has already raised SettingChanged and written the row, so
            // listeners see the new level before LoggingConfiguration does.
            if (oldValue != _minimumLogLevel)
            {
                // Immediately apply the new level to all loggers and services
                LoggingConfiguration.SetMinimumLevel(_minimumLogLevel);
            }
        }
    }

    #endregion

    #region Window State

    /// <summary>
    /// Window position and size are nullable doubles, so an unset value can stay distinct from
    /// zero. They load from the Window category.
    /// </summary>
    private double? _windowX;
    /// <inheritdoc />
    public double? WindowX
    {
        get => _windowX;
        set => SetProperty(ref _windowX, value);
    }

    private double? _windowY;
    /// <inheritdoc />
    public double? WindowY
    {
        get => _windowY;
        set => SetProperty(ref _windowY, value);
    }

    private double? _windowWidth;
    /// <inheritdoc />
    public double? WindowWidth
    {
        get => _windowWidth;
        set => SetProperty(ref _windowWidth, value);
    }

    private double? _windowHeight;
    /// <inheritdoc />
    public double? WindowHeight
    {
        get => _windowHeight;
        set => SetProperty(ref _windowHeight, value);
    }

    private bool _windowIsMaximized;
    /// <inheritdoc />
    public bool WindowIsMaximized
    {
        get => _windowIsMaximized;
        set => SetProperty(ref _windowIsMaximized, value);
    }

    private double? _windowScreenX;
    /// <inheritdoc />
    public double? WindowScreenX
    {
        get => _windowScreenX;
        set => SetProperty(ref _windowScreenX, value);
    }

    private double? _windowScreenY;
    /// <inheritdoc />
    public double? WindowScreenY
    {
        get => _windowScreenY;
        set => SetProperty(ref _windowScreenY, value);
    }

    private double? _windowScreenWidth;
    /// <inheritdoc />
    public double? WindowScreenWidth
    {
        get => _windowScreenWidth;
        set => SetProperty(ref _windowScreenWidth, value);
    }

    private double? _windowScreenHeight;
    /// <inheritdoc />
    public double? WindowScreenHeight
    {
        get => _windowScreenHeight;
        set => SetProperty(ref _windowScreenHeight, value);
    }

    #endregion

    #region Persistence

    /// <summary>
    /// Writes all current settings to the JSON settings file.
    /// </summary>
    public async Task SaveAsync()
    {
        // Always save to legacy JSON file as backup (backward compatibility)
        var settingsPath = GetSettingsFilePath();
        // GetDirectoryName can return null or empty. The guard below creates a directory only when
        // one is named and missing.
        var directory = Path.GetDirectoryName(settingsPath);
        // CreateDirectory creates every missing level, so a first run on a fresh profile gets the
        // RenlaRa folder before the file is written.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        // Builds the snapshot synchronously from the public properties and the zoom field. Secrets
        // pass through ProtectForFile; a new secret setting needs the same wrapping, or its value
        // is written to the file as held in memory.
        var data = new DesktopSettingsData
        {
            CompanyName = CompanyName,
            CompanyAddressLine1 = CompanyAddressLine1,
            CompanyAddressLine2 = CompanyAddressLine2,
            CompanyPhone = CompanyPhone,
            CompanyEmail = CompanyEmail,
            CompanyWebsite = CompanyWebsite,
            CompanyTaxId = CompanyTaxId,
            Currency = Currency,
            DateFormat = DateFormat,
            FirstDayOfWeek = FirstDayOfWeek,
            FiscalYearStartMonth = FiscalYearStartMonth,
            DefaultAccountId = DefaultAccountId,
            DefaultDateRangePreset = DefaultDateRangePreset,
            LaunchAtStartup = LaunchAtStartup,
            StartMinimized = StartMinimized,
            UpdateChannel = UpdateChannel,
            AutoCheckUpdates = AutoCheckUpdates,
            AutoDownloadUpdates = AutoDownloadUpdates,
            LastUpdateCheck = LastUpdateCheck,
            SkippedVersion = SkippedVersion,
            LastSeenVersion = LastSeenVersion,
            ShowSetupWizardOnFileCreation = ShowSetupWizardOnFileCreation,
            Theme = Theme,
            InterfaceScale = InterfaceScale,
            Density = Density,
            StartWithSidebarCollapsed = StartWithSidebarCollapsed,
            ShowAccountBalancesInSidebar = ShowAccountBalancesInSidebar,
            AICategorizationEnabled = AICategorizationEnabled,
            AutoApplyConfidenceThreshold = AutoApplyConfidenceThreshold,
            MinimumVoteConfidenceThreshold = MinimumVoteConfidenceThreshold,
            OllamaUrl = OllamaUrl,
            OllamaModel = OllamaModel,
            ClaudeApiKey = ProtectForFile(ClaudeApiKey),
            ClaudeEnabled = ClaudeEnabled,
            GeminiApiKey = ProtectForFile(GeminiApiKey),
            GeminiEnabled = GeminiEnabled,
            OpenAIApiKey = ProtectForFile(OpenAIApiKey),
            OpenAIEnabled = OpenAIEnabled,
            GoogleMapsApiKey = ProtectForFile(GoogleMapsApiKey),
            AlphaVantageApiKey = ProtectForFile(AlphaVantageApiKey),
            CryptoCompareApiKey = ProtectForFile(CryptoCompareApiKey),
            MoralisApiKey = ProtectForFile(MoralisApiKey),
            BlockchairApiKey = ProtectForFile(BlockchairApiKey),
            SmtpPassword = ProtectForFile(SmtpPassword),
            InvoiceFromEmail = InvoiceFromEmail,
            InvoiceDefaultCc = InvoiceDefaultCc,
            InvoiceDefaultBcc = InvoiceDefaultBcc,
            AutomaticInvoiceSendingEnabled = AutomaticInvoiceSendingEnabled,
            SmtpHost = SmtpHost,
            SmtpPort = SmtpPort,
            SmtpUsername = SmtpUsername,
            SmtpEnableSsl = SmtpEnableSsl,
            AllowAnonymizedData = AllowAnonymizedData,
            IncludeMerchantNames = IncludeMerchantNames,
            IncludeAmounts = IncludeAmounts,
            UserCity = UserCity,
            UserState = UserState,
            UserCountry = UserCountry,
            EnableWebSearchEnrichment = EnableWebSearchEnrichment,
            EnableGoogleSearch = EnableGoogleSearch,
            PreferGoogleOverDuckDuckGo = PreferGoogleOverDuckDuckGo,
            PreferCloudOverLocalLLM = PreferCloudOverLocalLLM,
            LocalLlamaEnabled = LocalLlamaEnabled,
            LocalLlamaModelPath = LocalLlamaModelPath,
            LocalLlamaContextSize = LocalLlamaContextSize,
            LocalLlamaGpuLayerCount = LocalLlamaGpuLayerCount,
            LocalLlamaTemperature = LocalLlamaTemperature,
            LocalLlamaMaxTokens = LocalLlamaMaxTokens,
            LocalLlamaThreadCount = LocalLlamaThreadCount,
            LocalLlamaLazyInit = LocalLlamaLazyInit,
            LocalLlamaTimeoutSeconds = LocalLlamaTimeoutSeconds,
            HasCompletedAISetup = HasCompletedAISetup,
            HasCompletedLicenseSetup = HasCompletedLicenseSetup,
            LocalLlamaSelectedModel = LocalLlamaSelectedModel,
            AutoBackupEnabled = AutoBackupEnabled,
            BackupFrequency = BackupFrequency,
            BackupRetentionCount = BackupRetentionCount,
            BackupFolder = BackupFolder,
            SimpleFinAccessUrl = ProtectForFile(SimpleFinAccessUrl),
            SimpleFinEnabled = SimpleFinEnabled,
            SimpleFinLastSync = SimpleFinLastSync,
            SnapTradeClientId = SnapTradeClientId,
            SnapTradeConsumerKey = ProtectForFile(SnapTradeConsumerKey),
            SnapTradeUserId = SnapTradeUserId,
            SnapTradeUserSecret = ProtectForFile(SnapTradeUserSecret),
            SnapTradeEnabled = SnapTradeEnabled,
            SnapTradeLastSync = SnapTradeLastSync,
            PlaidClientId = PlaidClientId,
            PlaidSecret = ProtectForFile(PlaidSecret),
            PlaidEnvironment = PlaidEnvironment,
            PlaidEnabled = PlaidEnabled,
            AmazonAutoMatchThreshold = AmazonAutoMatchThreshold,
            AmazonDateToleranceDays = AmazonDateToleranceDays,
            AmazonExcludeAWS = AmazonExcludeAWS,
            AmazonExcludePrime = AmazonExcludePrime,
            AmazonAutoCreateSplits = AmazonAutoCreateSplits,
            FeatureMileageEnabled = FeatureMileageEnabled,
            FeatureInvoicesEnabled = FeatureInvoicesEnabled,
            FeatureInvestmentsEnabled = FeatureInvestmentsEnabled,
            FeatureBankingEnabled = FeatureBankingEnabled,
            FeatureAmazonEnabled = FeatureAmazonEnabled,
            FeatureMarketplacesEnabled = FeatureMarketplacesEnabled,
            FeatureBudgetsEnabled = FeatureBudgetsEnabled,
            FeatureScheduledEnabled = FeatureScheduledEnabled,
            FeatureBillsEnabled = FeatureBillsEnabled,
            FeatureSubscriptionsEnabled = FeatureSubscriptionsEnabled,
            FeatureRecategorizationEnabled = FeatureRecategorizationEnabled,
            FeatureStatementExtractorEnabled = FeatureStatementExtractorEnabled,
            ShowQboMigrationOption = ShowQboMigrationOption,
            FeatureMultiProviderEnabled = FeatureMultiProviderEnabled,
            CrashReportingEnabled = CrashReportingEnabled,
            CrashReportingDsn = CrashReportingDsn,
            TelemetryLevel = TelemetryLevel,
            TelemetryServerUrl = TelemetryServerUrl,
            TelemetryAppKey = TelemetryAppKey,
            ViewMode = ViewMode,
            TransactionSaveMode = TransactionSaveMode,
            MinimumLogLevel = MinimumLogLevel,
            ZoomLevel = _zoomLevel,
            WindowX = WindowX,
            WindowY = WindowY,
            WindowWidth = WindowWidth,
            WindowHeight = WindowHeight,
            WindowIsMaximized = WindowIsMaximized,
            WindowScreenX = WindowScreenX,
            WindowScreenY = WindowScreenY,
            WindowScreenWidth = WindowScreenWidth,
            WindowScreenHeight = WindowScreenHeight
        };

        // Uses the class-wide JsonOptions, so member names in the file are camelCase versions of
        // the DesktopSettingsData members and enums appear as names.
        var json = JsonSerializer.Serialize(data, JsonOptions);
        // Overwrites the whole file each time. This is the method's only await, so an I/O error
        // surfaces as a faulted task to whoever awaits SaveAsync.
        await File.WriteAllTextAsync(settingsPath, json);
    }

    /// <summary>
    /// Loads settings from the SQLite database.
    /// </summary>
    public async Task LoadAsync()
    {
        // Runs once. After a successful database initialization, every later call returns
        // immediately, so loading again requires a new instance.
        if (_isInitialized) return;

        // Every exception is caught and discarded. A failure leaves the defaults plus whatever
        // rows were applied before it, and the returned task still completes normally.
        try
        {
            // Initialize database (creates tables, runs migrations)
            await _dbService.InitializeAsync();
            // Set right after the database is ready and before any rows are read, so later setter
            // calls persist even if reading or migrating fails below. If InitializeAsync itself
            // throws, the flag stays false and a later call tries again.
            _isInitialized = true;

            // Load all settings from database
            var allSettings = await _dbService.Repository.GetAllAsync();

            // Settings marked as encrypted but still stored as plaintext
            var settingsToMigrate = new List<AppSetting>();

            // ApplyLoadedValue assigns backing fields directly, so loading raises no
            // SettingChanged events and writes nothing back. It also bypasses the MinimumLogLevel
            // setter, which is why the log level is applied explicitly once loading ends.
            foreach (var setting in allSettings)
            {
                // The raw row is passed in, and LoadSettingFromDb changes only a local copy of its
                // Value. The check below therefore still sees the value exactly as it is stored.
                LoadSettingFromDb(setting);

                // Check if this setting needs migration (marked encrypted but stored as plaintext)
                if (setting.IsEncrypted && !string.IsNullOrEmpty(setting.Value) && !_encryptionService.IsEncrypted(setting.Value))
                {
                    // Collected rather than rewritten inside the loop, so the migration writes
                    // start only after every row has been applied to the fields.
                    settingsToMigrate.Add(setting);
                }
            }

            // Migrate settings that are stored with unencrypted markers but still marked as encrypted
            if (settingsToMigrate.Count > 0)
            {
                foreach (var setting in settingsToMigrate)
                {
                    // setting.Value is still the original stored plaintext here. Example: a row
                    // flagged IsEncrypted whose value IsEncrypted does not recognize as ciphertext
                    // is rewritten with the same category, key, value type and flag, and only the
                    // value is replaced by ciphertext.
                    var encryptedValue = _encryptionService.Encrypt(setting.Value);
                    // Writes straight to the repository rather than through SaveSettingToDb, so
                    // the migration does no instance-store routing and raises no event.
                    await _dbService.Repository.SetAsync(
                        setting.Category,
                        setting.Key,
                        encryptedValue,
                        setting.ValueType,
                        setting.IsEncrypted);
                }
            }

            // Apply logging settings immediately after loading from database
            LoggingConfiguration.SetMinimumLevel(MinimumLogLevel);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Loads a single setting from database entity.
    /// </summary>
    private void LoadSettingFromDb(AppSetting setting)
    {
        // Builds the same Category.Key form that ApplyLoadedValue switches on. For example,
        // category Email and key SmtpPort give Email.SmtpPort.
        var key = $"{setting.Category}.{setting.Key}";
        var value = setting.Value;

        // Decrypt if encrypted; failed decryption yields empty string to avoid showing ciphertext
        if (setting.IsEncrypted && !string.IsNullOrEmpty(value))
        {
            // Only rows flagged IsEncrypted with a non-empty value are decrypted. An empty secret
            // is passed on as empty without calling the encryption service.
            value = _encryptionService.Decrypt(value);
        }

        ApplyLoadedValue(key, value);
    }

    /// <summary>
    /// Applies a loaded (and decrypted if necessary) value to the matching backing field.
    /// Shared by local prefs and the server-backed instance store; no events, no persistence.
    /// </summary>
    private void ApplyLoadedValue(string fullKey, string? value)
    {
        // Keys with no matching case are ignored. Each case string must match the category and key
        // that SettingsHelper.GetSettingInfo returns for the property, because saving goes through
        // that mapping and loading goes through this switch. If they differ, the value is saved
        // but never loaded.
        switch (fullKey)
        {
            // Company group
            case "Company.Name": _companyName = value ?? string.Empty; break;
            case "Company.AddressLine1": _companyAddressLine1 = value ?? string.Empty; break;
            case "Company.AddressLine2": _companyAddressLine2 = value ?? string.Empty; break;
            case "Company.Phone": _companyPhone = value ?? string.Empty; break;
            case "Company.Email": _companyEmail = value ?? string.Empty; break;
            case "Company.Website": _companyWebsite = value ?? string.Empty; break;
            case "Company.TaxId": _companyTaxId = value ?? string.Empty; break;

            // General group
            case "General.Currency": _currency = value ?? "USD"; break;
            // String settings use ?? with the same default as their field initializer, so a null
            // stored value behaves like a missing row.
            case "General.DateFormat": _dateFormat = value ?? "MM/dd/yyyy"; break;
            // Typed settings go through SettingsHelper.FromStorageValue with no fallback in this
            // switch. What a null or unparsable value becomes is decided inside that helper.
            case "General.FirstDayOfWeek": _firstDayOfWeek = SettingsHelper.FromStorageValue<DayOfWeek>(value); break;
            case "General.FiscalYearStartMonth": _fiscalYearStartMonth = SettingsHelper.FromStorageValue<int>(value); break;
            case "General.DefaultAccountId": _defaultAccountId = SettingsHelper.FromStorageValue<Guid?>(value); break;
            case "General.DefaultDateRangePreset": _defaultDateRangePreset = SettingsHelper.FromStorageValue<DateRangePreset>(value); break;
            case "General.LaunchAtStartup": _launchAtStartup = SettingsHelper.FromStorageValue<bool>(value); break;
            case "General.StartMinimized": _startMinimized = SettingsHelper.FromStorageValue<bool>(value); break;
            case "General.ShowSetupWizardOnFileCreation": _showSetupWizardOnFileCreation = SettingsHelper.FromStorageValue<bool>(value); break;

            // Update group
            case "Update.Channel": _updateChannel = value ?? "stable"; break;
            case "Update.AutoCheckUpdates": _autoCheckUpdates = SettingsHelper.FromStorageValue<bool>(value); break;
            case "Update.AutoDownloadUpdates": _autoDownloadUpdates = SettingsHelper.FromStorageValue<bool>(value); break;
            case "Update.LastUpdateCheck": _lastUpdateCheck = SettingsHelper.FromStorageValue<DateTime?>(value); break;
            // Assigned without a fallback, so null stays null, matching the nullable property
            // type.
            case "Update.SkippedVersion": _skippedVersion = value; break;
            case "Update.LastSeenVersion": _lastSeenVersion = value; break;

            // Appearance group
            case "Appearance.Theme": _theme = SettingsHelper.FromStorageValue<AppTheme>(value); break;
            case "Appearance.InterfaceScale": _interfaceScale = SettingsHelper.FromStorageValue<int>(value); break;
            case "Appearance.Density": _density = SettingsHelper.FromStorageValue<UIDensity>(value); break;
            case "Appearance.StartWithSidebarCollapsed": _startWithSidebarCollapsed = SettingsHelper.FromStorageValue<bool>(value); break;
            case "Appearance.ShowAccountBalancesInSidebar": _showAccountBalancesInSidebar = SettingsHelper.FromStorageValue<bool>(value); break;
            case "Appearance.HasChosenTheme": _hasChosenTheme = SettingsHelper.FromStorageValue<bool>(value); break;
            // The zoom level is taken as stored, without the 50 to 200 clamp that SaveZoomLevel
            // applies.
            case "Appearance.ZoomLevel": _zoomLevel = SettingsHelper.FromStorageValue<double>(value); break;

            // AI group
            case "AI.CategorizationEnabled": _aiCategorizationEnabled = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.AutoApplyConfidenceThreshold": _autoApplyConfidenceThreshold = SettingsHelper.FromStorageValue<int>(value); break;
            case "AI.MinimumVoteConfidenceThreshold": _minimumVoteConfidenceThreshold = SettingsHelper.FromStorageValue<int>(value); break;
            case "AI.OllamaUrl": _ollamaUrl = value ?? "http://localhost:11434"; break;
            case "AI.OllamaModel": _ollamaModel = value ?? "llama3.2"; break;
            // Secrets reach this switch already decrypted, by LoadSettingFromDb or by the instance
            // store, so this case only substitutes an empty string for null.
            case "AI.ClaudeApiKey":
                _claudeApiKey = value ?? string.Empty;
                break;
            case "AI.ClaudeEnabled": _claudeEnabled = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.GeminiApiKey":
                _geminiApiKey = value ?? string.Empty;
                break;
            case "AI.GeminiEnabled": _geminiEnabled = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.OpenAIApiKey":
                _openAIApiKey = value ?? string.Empty;
                break;
            case "AI.OpenAIEnabled": _openAIEnabled = SettingsHelper.FromStorageValue<bool>(value); break;
            // Model ids are stored under provider categories rather than AI. Each passes through
            // its KnownAIModels resolver before it is assigned.
            case "Claude.Model": _claudeModel = KnownAIModels.ResolveClaudeModelId(value); break;
            case "Gemini.Model": _geminiModel = KnownAIModels.ResolveGeminiModelId(value); break;
            case "OpenAI.Model": _openAIModel = KnownAIModels.ResolveOpenAIModelId(value); break;
            case "MarketData.AlphaVantageApiKey":
                _alphaVantageApiKey = value ?? string.Empty;
                break;
            case "MarketData.CryptoCompareApiKey":
                _cryptoCompareApiKey = value ?? string.Empty;
                break;
            case "MarketData.MoralisApiKey":
                _moralisApiKey = value ?? string.Empty;
                break;
            case "MarketData.BlockchairApiKey":
                _blockchairApiKey = value ?? string.Empty;
                break;
            case "Maps.GoogleMapsApiKey":
                _googleMapsApiKey = value ?? string.Empty;
                break;
            case "Email.SmtpPassword":
                _smtpPassword = value ?? string.Empty;
                break;
            case "Email.InvoiceFromEmail":
                _invoiceFromEmail = value ?? string.Empty;
                break;
            case "Email.InvoiceDefaultCc":
                _invoiceDefaultCc = value ?? string.Empty;
                break;
            case "Email.InvoiceDefaultBcc":
                _invoiceDefaultBcc = value ?? string.Empty;
                break;
            case "Email.AutomaticInvoiceSendingEnabled":
                _automaticInvoiceSendingEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Email.SmtpHost":
                _smtpHost = value ?? string.Empty;
                break;
            case "Email.SmtpPort":
                _smtpPort = SettingsHelper.FromStorageValue<int>(value);
                // Example: a row whose conversion gives 0 ends up as 587. Any non-zero value is
                // kept as converted.
                if (_smtpPort == 0) _smtpPort = 587;
                break;
            case "Email.SmtpUsername":
                _smtpUsername = value ?? string.Empty;
                break;
            // Example: a null or empty value gives true, a stored true gives true, and only a
            // non-empty value that converts to false turns SSL off.
            case "Email.SmtpEnableSsl":
                // Default to true if not set
                _smtpEnableSsl = string.IsNullOrEmpty(value) || SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "AI.AllowAnonymizedData": _allowAnonymizedData = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.IncludeMerchantNames": _includeMerchantNames = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.IncludeAmounts": _includeAmounts = SettingsHelper.FromStorageValue<bool>(value); break;
            case "AI.UserCity":
                _userCity = value ?? string.Empty;
                break;
            case "AI.UserState":
                _userState = value ?? string.Empty;
                break;
            case "AI.UserCountry":
                // Null falls back to US, the same default as the setter and the initializer.
                _userCountry = value ?? "US";
                break;
            case "AI.EnableWebSearchEnrichment":
                _enableWebSearchEnrichment = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "AI.EnableGoogleSearch":
                _enableGoogleSearch = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "AI.PreferGoogleOverDuckDuckGo":
                _preferGoogleOverDuckDuckGo = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "AI.PreferCloudOverLocalLLM":
                _preferCloudOverLocalLLM = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Subscriptions.UseAIForDetection": _useAIForSubscriptionDetection = SettingsHelper.FromStorageValue<bool>(value); break;
            // Converted with FromStorageValue<string> instead of a ?? fallback. A null row
            // therefore yields whatever that helper returns, not the default category list.
            case "Subscriptions.ExcludedCategories": _subscriptionExcludedCategories = SettingsHelper.FromStorageValue<string>(value); break;
            case "Subscriptions.DefaultCardView": _subscriptionDefaultCardView = SettingsHelper.FromStorageValue<bool>(value); break;
            case "LocalLLM.Enabled": _localLlamaEnabled = SettingsHelper.FromStorageValue<bool>(value); break;
            case "LocalLLM.ModelPath": _localLlamaModelPath = value ?? "Assets/Models/Llama-3.2-3B-Instruct-Q4_K_M.gguf"; break;
            case "LocalLLM.ContextSize": _localLlamaContextSize = SettingsHelper.FromStorageValue<int>(value); break;
            case "LocalLLM.GpuLayerCount": _localLlamaGpuLayerCount = SettingsHelper.FromStorageValue<int>(value); break;
            case "LocalLLM.Temperature": _localLlamaTemperature = SettingsHelper.FromStorageValue<double>(value); break;
            case "LocalLLM.MaxTokens": _localLlamaMaxTokens = SettingsHelper.FromStorageValue<int>(value); break;
            case "LocalLLM.ThreadCount": _localLlamaThreadCount = SettingsHelper.FromStorageValue<int>(value); break;
            case "LocalLLM.LazyInit": _localLlamaLazyInit = SettingsHelper.FromStorageValue<bool>(value); break;
            case "LocalLLM.TimeoutSeconds": _localLlamaTimeoutSeconds = SettingsHelper.FromStorageValue<int>(value); break;
            case "LocalLLM.HasCompletedSetup": _hasCompletedAISetup = SettingsHelper.FromStorageValue<bool>(value); break;
            case "LocalLLM.SelectedModel": _localLlamaSelectedModel = value ?? string.Empty; break;
            case "License.HasCompletedSetup": _hasCompletedLicenseSetup = SettingsHelper.FromStorageValue<bool>(value); break;
            case "License.HasAcceptedEula":
                _hasAcceptedEula = SettingsHelper.FromStorageValue<bool>(value);
                break;

            // Backup group
            case "Backup.AutoBackupEnabled":
                _autoBackupEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Backup.Frequency":
                _backupFrequency = SettingsHelper.FromStorageValue<BackupFrequency>(value);
                break;
            case "Backup.RetentionCount":
                _backupRetentionCount = SettingsHelper.FromStorageValue<int>(value);
                break;
            case "Backup.Folder":
                // Null falls back to the computed Documents path rather than to a literal.
                _backupFolder = value ?? GetDefaultBackupFolder();
                break;
            // SimpleFin, SnapTrade and Plaid secrets arrive here already decrypted, like the AI
            // keys, so only null is replaced.
            case "SimpleFin.AccessUrl":
                _simpleFinAccessUrl = value ?? string.Empty;
                break;
            case "SimpleFin.Enabled":
                _simpleFinEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "SimpleFin.LastSync":
                _simpleFinLastSync = SettingsHelper.FromStorageValue<DateTime?>(value);
                break;
            case "SnapTrade.ClientId":
                _snapTradeClientId = value ?? string.Empty;
                break;
            case "SnapTrade.ConsumerKey":
                _snapTradeConsumerKey = value ?? string.Empty;
                break;
            case "SnapTrade.UserId":
                _snapTradeUserId = value ?? string.Empty;
                break;
            case "SnapTrade.UserSecret":
                _snapTradeUserSecret = value ?? string.Empty;
                break;
            case "SnapTrade.Enabled":
                _snapTradeEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "SnapTrade.LastSync":
                _snapTradeLastSync = SettingsHelper.FromStorageValue<DateTime?>(value);
                break;
            case "Plaid.ClientId":
                _plaidClientId = value ?? string.Empty;
                break;
            case "Plaid.Secret":
                _plaidSecret = value ?? string.Empty;
                break;
            case "Plaid.Environment":
                _plaidEnvironment = value ?? "sandbox";
                break;
            case "Plaid.Enabled":
                _plaidEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Amazon.AutoMatchThreshold":
                _amazonAutoMatchThreshold = SettingsHelper.FromStorageValue<int>(value);
                break;
            case "Amazon.DateToleranceDays":
                _amazonDateToleranceDays = SettingsHelper.FromStorageValue<int>(value);
                break;
            case "Amazon.ExcludeAWS":
                _amazonExcludeAWS = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Amazon.ExcludePrime":
                _amazonExcludePrime = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Amazon.AutoCreateSplits":
                _amazonAutoCreateSplits = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.MileageEnabled":
                _featureMileageEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.InvoicesEnabled":
                _featureInvoicesEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.InvestmentsEnabled":
                _featureInvestmentsEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.BankingEnabled":
                _featureBankingEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.AmazonEnabled":
                _featureAmazonEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.MarketplacesEnabled":
                _featureMarketplacesEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.BudgetsEnabled":
                _featureBudgetsEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.ScheduledEnabled":
                _featureScheduledEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.BillsEnabled":
                _featureBillsEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.SubscriptionsEnabled":
                _featureSubscriptionsEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.RecategorizationEnabled":
                _featureRecategorizationEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.StatementExtractorEnabled":
                _featureStatementExtractorEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.ShowQboMigrationOption":
                _showQboMigrationOption = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "Features.MultiProviderEnabled":
                _featureMultiProviderEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;

            // CrashReporting group
            case "CrashReporting.Enabled":
                _crashReportingEnabled = SettingsHelper.FromStorageValue<bool>(value);
                break;
            case "CrashReporting.Dsn":
                _crashReportingDsn = value ?? "YOUR_SENTRY_DSN";
                break;

            // Telemetry group
            case "Telemetry.Level":
                _telemetryLevel = SettingsHelper.FromStorageValue<TelemetryLevel>(value);
                break;
            case "Telemetry.ServerUrl":
                _telemetryServerUrl = value ?? "https://telemetry.example";
                break;
            case "Telemetry.AppKey":
                _telemetryAppKey = value ?? "YOUR_APP_KEY";
                break;

            // Logging group
            case "Logging.MinimumLogLevel":
                // Only the field is set here. LoadAsync applies the level to LoggingConfiguration
                // after all rows are read, because the property setter that would do so is
                // bypassed.
                _minimumLogLevel = SettingsHelper.FromStorageValue<LogLevel>(value);
                break;

            // View group
            case "View.ViewMode":
                _viewMode = SettingsHelper.FromStorageValue<ViewMode>(value);
                break;
            case "View.TransactionSaveMode":
                _transactionSaveMode = SettingsHelper.FromStorageValue<TransactionSaveMode>(value);
                break;
            case "View.AmountDisplayMode":
                _amountDisplayMode = SettingsHelper.FromStorageValue<AmountDisplayMode>(value);
                break;
            case "View.AccountCardDisplayMode":
                _accountCardDisplayMode = SettingsHelper.FromStorageValue<AccountCardDisplayMode>(value);
                break;
            case "View.CategoryDisplayMode":
                _categoryDisplayMode = SettingsHelper.FromStorageValue<Models.CategoryDisplayMode>(value);
                break;
            case "View.ReportDisplayMode":
                _reportDisplayMode = SettingsHelper.FromStorageValue<ReportDisplayMode>(value);
                break;

            // Window group
            case "Window.X": _windowX = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.Y": _windowY = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.Width": _windowWidth = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.Height": _windowHeight = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.IsMaximized": _windowIsMaximized = SettingsHelper.FromStorageValue<bool>(value); break;
            case "Window.ScreenX": _windowScreenX = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.ScreenY": _windowScreenY = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.ScreenWidth": _windowScreenWidth = SettingsHelper.FromStorageValue<double?>(value); break;
            case "Window.ScreenHeight": _windowScreenHeight = SettingsHelper.FromStorageValue<double?>(value); break;
        }
    }

    /// <summary>
    /// Encrypts a sensitive value for the JSON file; empty values stay empty.
    /// </summary>
    private string ProtectForFile(string value)
    {
        // Example: an empty key stays empty, so unset secrets appear in the JSON without
        // ciphertext, while a non-empty key is replaced by the encryption service's output. A null
        // reference is also returned unchanged, because of the IsNullOrEmpty test.
        return string.IsNullOrEmpty(value) ? value : _encryptionService.Encrypt(value);
    }

    /// <summary>
    /// Chooses the per-user configuration folder by platform: roaming ApplicationData on Windows,
    /// Library/Application Support on macOS, and XDG_CONFIG_HOME or ~/.config elsewhere.
    /// </summary>
    private static string GetSettingsFilePath()
    {
        // Platform-agnostic path for various operating systems
        string appDataPath;
        if (OperatingSystem.IsWindows())
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else if (OperatingSystem.IsMacOS())
        {
            appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library", "Application Support");
        }
        else // Linux/Unix
        {
            // An empty XDG_CONFIG_HOME is treated the same as an unset one.
            var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            appDataPath = !string.IsNullOrEmpty(xdg) ? xdg :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }
        
        // For example, on Linux with XDG unset this yields ~/.config/RenlaRa/desktop-settings.json.
        return Path.Combine(appDataPath, "RenlaRa", "desktop-settings.json");
    }

    /// <summary>
    /// Resets all settings to their defaults.
    /// </summary>
    public void ResetToDefaults()
    {
        // Each assignment goes through its property setter. Every value that actually changes
        // raises SettingChanged and, once the service is loaded, writes its own row synchronously.
        // Values already at their default are skipped by the equality check in SetProperty. The
        // literals repeat the field initializers and must be kept in step with them.
        CompanyName = string.Empty;
        CompanyAddressLine1 = string.Empty;
        CompanyAddressLine2 = string.Empty;
        CompanyPhone = string.Empty;
        CompanyEmail = string.Empty;
        CompanyWebsite = string.Empty;
        CompanyTaxId = string.Empty;
        Currency = "USD";
        DateFormat = "MM/dd/yyyy";
        FirstDayOfWeek = DayOfWeek.Sunday;
        FiscalYearStartMonth = 1;
        DefaultAccountId = null;
        DefaultDateRangePreset = DateRangePreset.Last60Days;
        LaunchAtStartup = false;
        StartMinimized = false;
        ShowSetupWizardOnFileCreation = true;
        UpdateChannel = "stable";
        AutoCheckUpdates = true;
        AutoDownloadUpdates = true;
        LastUpdateCheck = null;
        SkippedVersion = null;
        LastSeenVersion = null;
        Theme = AppTheme.Light;
        InterfaceScale = 100;
        Density = UIDensity.Comfortable;
        StartWithSidebarCollapsed = false;
        ShowAccountBalancesInSidebar = false;
        AICategorizationEnabled = true;
        AutoApplyConfidenceThreshold = 93;
        MinimumVoteConfidenceThreshold = 30;
        OllamaUrl = "http://localhost:11434";
        OllamaModel = "llama3.2";
        // Clearing a secret to empty uses the same write path as any other change. An empty value
        // skips encryption in SaveSettingToDb.
        ClaudeApiKey = string.Empty;
        ClaudeEnabled = false;
        ClaudeModel = KnownAIModels.GetDefaultClaudeModelId();
        GeminiApiKey = string.Empty;
        GeminiEnabled = false;
        GeminiModel = KnownAIModels.GetDefaultGeminiModelId();
        OpenAIApiKey = string.Empty;
        OpenAIEnabled = false;
        OpenAIModel = KnownAIModels.GetDefaultOpenAIModelId();
        AlphaVantageApiKey = string.Empty;
        CryptoCompareApiKey = string.Empty;
        MoralisApiKey = string.Empty;
        BlockchairApiKey = string.Empty;
        GoogleMapsApiKey = string.Empty;
        SmtpPassword = string.Empty;
        InvoiceFromEmail = string.Empty;
        InvoiceDefaultCc = string.Empty;
        InvoiceDefaultBcc = string.Empty;
        SmtpHost = string.Empty;
        SmtpPort = 587;
        SmtpUsername = string.Empty;
        SmtpEnableSsl = true;
        AllowAnonymizedData = false;
        IncludeMerchantNames = true;
        IncludeAmounts = false;
        UserCity = string.Empty;
        UserState = string.Empty;
        UserCountry = "US";
        EnableWebSearchEnrichment = true;
        EnableGoogleSearch = true;
        PreferGoogleOverDuckDuckGo = true;
        PreferCloudOverLocalLLM = true;
        UseAIForSubscriptionDetection = true;
        SubscriptionExcludedCategories = "Groceries,Gas & Fuel,Restaurants,Coffee Shops,ATM,Transfers";
        SubscriptionDefaultCardView = true;
        LocalLlamaEnabled = true;
        LocalLlamaModelPath = "Assets/Models/Llama-3.2-3B-Instruct-Q4_K_M.gguf";
        LocalLlamaContextSize = 4096;
        LocalLlamaGpuLayerCount = -1;
        LocalLlamaTemperature = 0.3;
        LocalLlamaMaxTokens = 512;
        LocalLlamaThreadCount = -1;
        LocalLlamaLazyInit = true;
        LocalLlamaTimeoutSeconds = 60;
        HasCompletedAISetup = false;
        HasCompletedLicenseSetup = false;
        HasAcceptedEula = false;
        LocalLlamaSelectedModel = "";
        AutoBackupEnabled = true;
        BackupFrequency = BackupFrequency.Daily;
        BackupRetentionCount = 30;
        BackupFolder = GetDefaultBackupFolder();
        SimpleFinAccessUrl = string.Empty;
        SimpleFinEnabled = true;
        SimpleFinLastSync = null;
        SnapTradeClientId = string.Empty;
        SnapTradeConsumerKey = string.Empty;
        SnapTradeUserId = string.Empty;
        SnapTradeUserSecret = string.Empty;
        SnapTradeEnabled = false;
        SnapTradeLastSync = null;
        PlaidClientId = string.Empty;
        PlaidSecret = string.Empty;
        PlaidEnvironment = "sandbox";
        PlaidEnabled = false;
        AmazonAutoMatchThreshold = 85;
        AmazonDateToleranceDays = 7;
        AmazonExcludeAWS = true;
        AmazonExcludePrime = true;
        AmazonAutoCreateSplits = false;
        FeatureMileageEnabled = true;
        FeatureInvoicesEnabled = true;
        FeatureInvestmentsEnabled = true;
        FeatureBankingEnabled = true;
        FeatureAmazonEnabled = true;
        FeatureMarketplacesEnabled = true;
        FeatureBudgetsEnabled = true;
        FeatureScheduledEnabled = true;
        FeatureBillsEnabled = true;
        FeatureSubscriptionsEnabled = true;
        FeatureRecategorizationEnabled = false;
        FeatureStatementExtractorEnabled = true;
        FeatureMultiProviderEnabled = false;
        ViewMode = ViewMode.All;
        TransactionSaveMode = TransactionSaveMode.AutoSaveOnRowChange;
        CrashReportingEnabled = false;
        CrashReportingDsn = "YOUR_SENTRY_DSN";
        TelemetryLevel = TelemetryLevel.Essential;
        TelemetryServerUrl = "https://telemetry.example";
        TelemetryAppKey = "YOUR_APP_KEY";
        // Resetting the log level through its setter also reapplies it to LoggingConfiguration
        // when the level actually differs.
        MinimumLogLevel = LogLevel.Information;
        // Among the window values, only the screen bounds are cleared here. The window position,
        // size and maximized flag keep their current values, and the zoom field is not touched by
        // this method.
        WindowScreenX = null;
        WindowScreenY = null;
        WindowScreenWidth = null;
        WindowScreenHeight = null;
    }

    /// <summary>
    /// Sets a property and saves to database if initialized.
    /// </summary>
    private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        // Example: setting SmtpPort to 587 when it is already 587 returns here, with no event and
        // no write. EqualityComparer<T>.Default compares strings ordinally, and enums and
        // nullables by value.
        if (EqualityComparer<T>.Default.Equals(field, value)) return;

        // The old value is kept for the event arguments before the field is overwritten.
        var oldValue = field;
        field = value;
        
        // The event fires before the save, and also before LoadAsync, when the change stays in
        // memory only. Handlers run synchronously on the setter's thread, before the write begins.
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(propertyName, oldValue, value));
        
        // Save to appropriate backend (DB provider or desktop DB)
        SaveSettingToDb(propertyName, value);
    }

    /// <summary>
    /// Saves a single setting to the SQLite database.
    /// </summary>
    private void SaveSettingToDb<T>(string propertyName, T value)
    {
        // Writes made before LoadAsync has initialized the database are dropped here. The
        // in-memory value and the already-raised event remain.
        if (!_isInitialized) return;

        // Lookup, routing and write all happen under the lock. Concurrent setters therefore write
        // one row at a time, and a slow write holds up other setters until it finishes.
        lock (_saveLock)
        {
            try
            {
                // Maps the CallerMemberName property name to the stored category, the key, and
                // whether the value is a secret. This is the counterpart of the case strings in
                // ApplyLoadedValue.
                var (category, key, isEncrypted) = SettingsHelper.GetSettingInfo(propertyName);
                // Turns the typed value into a storage string plus a type name. The instance store
                // receives this string before any local encryption is applied.
                var (storageValue, valueType) = SettingsHelper.ToStorageValue(value);

                // Instance-scoped settings are authoritative on the server (when the instance
                // store is usable); fall through to the local repository otherwise.
                if (TrySaveToInstanceStore(category, key, storageValue, valueType, isEncrypted))
                    return;

                // Encrypt sensitive values
                if (isEncrypted && !string.IsNullOrEmpty(storageValue))
                {
                    // Only local writes are encrypted here. An empty secret is stored as empty,
                    // still carrying the mapped IsEncrypted flag.
                    storageValue = _encryptionService.Encrypt(storageValue);
                }

                // Save to database
                Task.Run(async () =>
                {
                    // Task.Run moves the async repository call to the thread pool, and GetResult
                    // blocks the setter until it completes, so the awaited call does not need to
                    // resume on the caller's synchronization context. Any exception it throws is
                    // rethrown here and caught below.
                    await _dbService.Repository.SetAsync(category, key, storageValue, valueType, isEncrypted);
                }).GetAwaiter().GetResult();
                
                // Event already fired immediately in SetProperty
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed. The property keeps its new value and the
                // event has already fired, so memory and storage can differ until the next
                // successful write of that setting.
                Log.Error(ex, "[Settings] Failed to persist setting {PropertyName}; the change is held in memory only", propertyName);
            }
        }
    }

    /// <summary>
    /// Routes an instance-scoped setting to the shared server store instead of the local repository.
    /// Returns false when this write isn't an instance setting or the instance store isn't usable
    /// (file mode, not logged in, or no/empty passphrase). On passphrase failure the caller falls
    /// back to the untouched local write.
    /// </summary>
    internal bool TrySaveToInstanceStore(string category, string key, string storageValue, string valueType, bool isEncrypted)
    {
        // Returns false when either dependency is missing, which sends the caller on to the local
        // repository.
        if (_providerFactory == null || _instanceSettings == null)
            return false;
        // While the SQLite provider is active there is no server store, so every setting stays
        // local.
        if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite)
            return false;
        // Only keys that InstanceSettingScope reports as instance-scoped are shared; all other
        // keys fall through to local storage.
        if (!InstanceSettingScope.IsInstanceScoped(category, key))
            return false;

        // In-memory values are already decrypted; the store re-encrypts with the instance passphrase.
        var plaintext = storageValue;
        // SaveSettingToDb calls this before its own encryption, so the value is normally plaintext
        // already. This branch runs only when a flagged value already looks like ciphertext to the
        // encryption service.
        if (isEncrypted && !string.IsNullOrEmpty(plaintext) && _encryptionService.IsEncrypted(plaintext))
        {
            plaintext = _encryptionService.Decrypt(plaintext);
            // An empty result is treated here as a failed decryption. Example: a secret field
            // holding ciphertext that cannot be decrypted on this machine gives an empty string,
            // so the save is skipped.
            if (string.IsNullOrEmpty(plaintext))
            {
                // A leftover machine-bound ciphertext (written before the passphrase was set). Never
                // store/destroy it as a secret; skip so it stays untouched until the user re-enters it.
                Log.Warning("[InstanceSettings] Skipping save of {Category}.{Key}: machine-bound encrypted value could not be decrypted on this machine", category, key);
                // Returns true although nothing was saved, so the caller does not write locally
                // either, and the existing stored value stays as it was.
                return true;
            }
        }

        // Uses the same blocking pattern as the local write, handing the store plaintext together
        // with the isEncrypted flag. An exception from SaveAsync propagates to the catch in
        // SaveSettingToDb, which logs it, and no local write follows.
        Task.Run(async () =>
        {
            await _instanceSettings.SaveAsync(category, key, plaintext, valueType, isEncrypted);
        }).GetAwaiter().GetResult();
        return true;
    }

    /// <summary>
    /// Loads instance-scoped settings from the server database (when the server provider is
    /// active) and applies them to the backing fields. Missing rows keep their current
    /// (local/default) values — including secrets still cached locally from before the upgrade.
    /// </summary>
    public async Task LoadInstanceSettingsAsync()
    {
        // Applies the same guards as TrySaveToInstanceStore: a missing store, a missing factory or
        // the SQLite provider means there is nothing to load.
        if (_providerFactory == null || _instanceSettings == null) return;
        if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite) return;

        try
        {
            // The result is keyed by the same full Category.Key strings that ApplyLoadedValue
            // switches on.
            var values = await _instanceSettings.LoadAsync();

            // Secret hygiene: syncing is enabled in every mode, so a secret that another
            // user deleted from the shared store must not keep living here in the local per-machine
            // cache. Once the instance passphrase is set, clear any instance secret the store no
            // longer has. (Before the passphrase is set the store never holds secrets, so the
            // still-local pre-upgrade values are left in place to protect the user's data.)
            var clearedSecrets = 0;
            // Clearing happens only once a passphrase exists. Without one, secrets absent from the
            // store keep their local values.
            var hasPassphrase = await _instanceSettings.HasPassphraseAsync();
            if (hasPassphrase)
            {
                foreach (var fullKey in InstanceSettingScope.SecretKeys)
                {
                    // A secret that the store does not return is blanked. ApplyLoadedValue neither
                    // raises SettingChanged nor writes to the local repository, so only the
                    // backing field changes here.
                    if (!values.ContainsKey(fullKey))
                    {
                        ApplyLoadedValue(fullKey, string.Empty);
                        clearedSecrets++;
                    }
                }
            }

            // Applies every returned value, secrets included, over the local or default values.
            // Keys the store does not return keep their current values, apart from the secrets
            // blanked above.
            foreach (var (fullKey, value) in values)
            {
                ApplyLoadedValue(fullKey, value);
            }
            // Counts how many returned keys are secrets. Example: the store returns 6 values, 2 of
            // them secret keys; SecretKeys lists 4 keys and a passphrase is set. The log then
            // reports 6 total, 2 secrets applied and 2 cleared.
            var secretsApplied = values.Keys.Count(InstanceSettingScope.SecretKeys.Contains);
            Log.Information("[InstanceSettings] Loaded {Total} instance value(s) from server DB (passphrase set={HasPassphrase}, unlocked={Unlocked}, {Secrets} secret(s) applied, {Cleared} absent secret(s) cleared from local cache).",
                values.Count, hasPassphrase, _instanceSettings.IsUnlocked, secretsApplied, clearedSecrets);
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown. Fields applied before the failure keep their new
            // values.
            Log.Warning(ex, "[InstanceSettings] Error loading instance settings from server DB");
        }
    }

    /// <summary>
    /// Disposes the settings service and database resources.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            // Disposes only _dbService, the one resource this class always creates. Event
            // subscriptions and the injected dependencies are left as they are.
            _dbService.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// Forces a synchronous save to database.
    /// Legacy method - now uses database save.
    /// </summary>
    [Obsolete("Use SaveSettingToDb instead. This method is kept for migration compatibility.")]
    private void SaveSync()
    {
        // Legacy save method - settings now saved immediately via SaveSettingToDb
    }

    /// <summary>
    /// Legacy JSON save method - kept for reference during migration.
    /// </summary>
    [Obsolete("JSON serialization is no longer used. Settings are stored in SQLite database.")]
    private void SaveSyncLegacy()
    {
        // Takes the same lock as the per-setting writes, so this file write cannot overlap a
        // database write from SaveSettingToDb.
        lock (_saveLock)
        {
            // Any failure while building or writing the file is caught and discarded.
            try
            {
                var settingsPath = GetSettingsFilePath();
                var directory = Path.GetDirectoryName(settingsPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Covers a smaller set of properties than the snapshot built by SaveAsync.
                var data = new DesktopSettingsData
                {
                    Currency = Currency,
                    DateFormat = DateFormat,
                    FirstDayOfWeek = FirstDayOfWeek,
                    FiscalYearStartMonth = FiscalYearStartMonth,
                    DefaultAccountId = DefaultAccountId,
                    DefaultDateRangePreset = DefaultDateRangePreset,
                    LaunchAtStartup = LaunchAtStartup,
                    StartMinimized = StartMinimized,
                    ShowSetupWizardOnFileCreation = ShowSetupWizardOnFileCreation,
                    Theme = Theme,
                    InterfaceScale = InterfaceScale,
                    Density = Density,
                    StartWithSidebarCollapsed = StartWithSidebarCollapsed,
                    ShowAccountBalancesInSidebar = ShowAccountBalancesInSidebar,
                    AICategorizationEnabled = AICategorizationEnabled,
                    AutoApplyConfidenceThreshold = AutoApplyConfidenceThreshold,
                    OllamaUrl = OllamaUrl,
                    OllamaModel = OllamaModel,
                    ClaudeApiKey = ClaudeApiKey,
                    ClaudeEnabled = ClaudeEnabled,
                    GeminiApiKey = GeminiApiKey,
                    GeminiEnabled = GeminiEnabled,
                    OpenAIApiKey = OpenAIApiKey,
                    OpenAIEnabled = OpenAIEnabled,
                    AlphaVantageApiKey = AlphaVantageApiKey,
                    CryptoCompareApiKey = CryptoCompareApiKey,
                    MoralisApiKey = MoralisApiKey,
                    BlockchairApiKey = BlockchairApiKey,
                    AllowAnonymizedData = AllowAnonymizedData,
                    IncludeMerchantNames = IncludeMerchantNames,
                    IncludeAmounts = IncludeAmounts,
                    EnableWebSearchEnrichment = EnableWebSearchEnrichment,
                    EnableGoogleSearch = EnableGoogleSearch,
                    PreferGoogleOverDuckDuckGo = PreferGoogleOverDuckDuckGo,
                    PreferCloudOverLocalLLM = PreferCloudOverLocalLLM,
                    LocalLlamaEnabled = LocalLlamaEnabled,
                    LocalLlamaModelPath = LocalLlamaModelPath,
                    LocalLlamaContextSize = LocalLlamaContextSize,
                    LocalLlamaGpuLayerCount = LocalLlamaGpuLayerCount,
                    LocalLlamaTemperature = LocalLlamaTemperature,
                    LocalLlamaMaxTokens = LocalLlamaMaxTokens,
                    LocalLlamaThreadCount = LocalLlamaThreadCount,
                    LocalLlamaLazyInit = LocalLlamaLazyInit,
                    LocalLlamaTimeoutSeconds = LocalLlamaTimeoutSeconds,
                    HasCompletedAISetup = HasCompletedAISetup,
                    HasCompletedLicenseSetup = HasCompletedLicenseSetup,
                    LocalLlamaSelectedModel = LocalLlamaSelectedModel,
                    AutoBackupEnabled = AutoBackupEnabled,
                    BackupFrequency = BackupFrequency,
                    BackupRetentionCount = BackupRetentionCount,
                    BackupFolder = BackupFolder,
                    SimpleFinAccessUrl = SimpleFinAccessUrl,
                    SimpleFinEnabled = SimpleFinEnabled,
                    SimpleFinLastSync = SimpleFinLastSync,
                    SnapTradeClientId = SnapTradeClientId,
                    SnapTradeConsumerKey = SnapTradeConsumerKey,
                    SnapTradeEnabled = SnapTradeEnabled,
                    SnapTradeLastSync = SnapTradeLastSync,
                    PlaidClientId = PlaidClientId,
                    PlaidSecret = PlaidSecret,
                    PlaidEnvironment = PlaidEnvironment,
                    PlaidEnabled = PlaidEnabled,
                    AmazonAutoMatchThreshold = AmazonAutoMatchThreshold,
                    AmazonDateToleranceDays = AmazonDateToleranceDays,
                    AmazonExcludeAWS = AmazonExcludeAWS,
                    AmazonExcludePrime = AmazonExcludePrime,
                    AmazonAutoCreateSplits = AmazonAutoCreateSplits,
                    FeatureMileageEnabled = FeatureMileageEnabled,
                    FeatureInvoicesEnabled = FeatureInvoicesEnabled,
                    FeatureInvestmentsEnabled = FeatureInvestmentsEnabled,
                    FeatureBankingEnabled = FeatureBankingEnabled,
                    FeatureAmazonEnabled = FeatureAmazonEnabled,
                    FeatureBudgetsEnabled = FeatureBudgetsEnabled,
                    FeatureScheduledEnabled = FeatureScheduledEnabled,
                    FeatureBillsEnabled = FeatureBillsEnabled,
                    FeatureSubscriptionsEnabled = FeatureSubscriptionsEnabled,
                    FeatureRecategorizationEnabled = FeatureRecategorizationEnabled,
                    ShowQboMigrationOption = ShowQboMigrationOption,
                    ViewMode = ViewMode,
                    TransactionSaveMode = TransactionSaveMode,
                    MinimumLogLevel = MinimumLogLevel,
                    WindowX = WindowX,
                    WindowY = WindowY,
                    WindowWidth = WindowWidth,
                    WindowHeight = WindowHeight,
                    WindowIsMaximized = WindowIsMaximized
                };

                var json = JsonSerializer.Serialize(data, JsonOptions);
                // Writes synchronously, which fits a method that runs entirely while holding the
                // lock.
                File.WriteAllText(settingsPath, json);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Shared by both JSON writers: indented output, camelCase member names, and enums written as
    /// names instead of numbers. It is static, so it is built once and used by every instance.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() }
    };

    // BackupFrequency is in RenlaRa.Desktop.Services namespace

    /// <summary>
    /// Gets the default path for storing backups.
    /// </summary>
    private static string GetDefaultBackupFolder()
    {
        // Use Documents\RenlaRa\Backups for user-accessible backups
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "RenlaRa",
            "Backups");
    }

    #endregion
}
