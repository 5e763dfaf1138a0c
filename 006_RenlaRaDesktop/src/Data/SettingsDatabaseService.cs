/*
 * Keeps the app-wide settings in a SQLite database opened through Entity Framework Core, and on
 * first use imports them from an older JSON settings file. A caller constructs the service, which
 * fixes both file paths, then awaits InitializeAsync before reading Repository. That call creates
 * the database and schema, builds the repository over the shared context, and runs the JSON import
 * when the settings table is empty and the JSON file exists. The import maps known JSON properties
 * to a category, key, type name and sensitivity flag and writes them through the same repository
 * the app later uses; Dispose releases the context.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.Data;

public class SettingsDatabaseService : IDisposable
{
    /// <summary>
    /// Both paths are resolved once in the constructor and share the same per-user application
    /// directory, so the database and the JSON file it imports from sit side by side.
    /// </summary>
    private readonly string _dbPath;
    private readonly string _oldJsonPath;
    /// <summary>
    /// Null until InitializeAsync runs; the repository below wraps this same context, so both live
    /// and die together.
    /// </summary>
    private GlobalSettingsDbContext? _context;
    private GlobalSettingsRepository? _repository;
    private bool _disposed;

    /// <summary>
    /// Throws instead of returning null so a caller that skips InitializeAsync fails at the first
    /// settings access, not later with a null reference.
    /// </summary>
    public IGlobalSettingsRepository Repository => _repository ?? throw new InvalidOperationException("Database not initialized. Call InitializeAsync first.");

    public bool IsInitialized => _context != null;

    public SettingsDatabaseService()
    {
        _dbPath = GetSettingsDbPath();
        _oldJsonPath = GetOldJsonPath();
    }

    /// <summary>
    /// Repeated calls return at once after the first, so startup code can call this more than once
    /// without reopening the database or re-running the import.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        if (_context != null)
            return;

        // SQLite creates the database file but not missing parent folders, so on a first run the
        // per-user application folder has to be created here first.
        var directory = Path.GetDirectoryName(_dbPath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        _context = new GlobalSettingsDbContext(_dbPath);
        // EnsureCreated builds the schema only when the database does not exist yet; it does not
        // alter the tables of an existing database.
        await _context.Database.EnsureCreatedAsync(ct);
        _repository = new GlobalSettingsRepository(_context);

        // The import runs only into an empty settings table, so values already saved in the
        // database are never overwritten by the old file. After a successful import the JSON is
        // renamed, so the file check also stops it from running again.
        var hasSettings = await _context.AppSettings.AnyAsync(ct);
        if (!hasSettings && File.Exists(_oldJsonPath))
        {
            await MigrateFromJsonAsync(ct);
        }
    }

    private async Task MigrateFromJsonAsync(CancellationToken ct)
    {
        try
        {
            var json = await File.ReadAllTextAsync(_oldJsonPath, ct);
            // An empty or whitespace file writes nothing and is not renamed, so the same check
            // repeats on every start while the file stays empty.
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }

            // Malformed JSON throws here, and a root that is not an object throws at
            // EnumerateObject; both end in the catch below with no settings written.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            var mappings = GetSettingsMappings();

            await using var transaction = await _context!.Database.BeginTransactionAsync(ct);

            foreach (var prop in root.EnumerateObject())
            {
                var propName = prop.Name;
                // Builds the lower-first form of the name, for example "DateFormat" becomes
                // "dateFormat", as a second lookup key.
                var camelCase = char.ToLowerInvariant(propName[0]) + propName[1..];

                // Properties with no entry in the table are skipped, so unknown or retired
                // settings in the old file are dropped silently.
                if (mappings.TryGetValue(propName, out var mapping) ||
                    mappings.TryGetValue(camelCase, out mapping))
                {
                    var valueStr = GetJsonValueAsString(prop.Value);
                    var valueType = GetValueType(prop.Value);
                    await _repository!.SetAsync(mapping.targetCategory, mapping.targetKey, valueStr, valueType, mapping.isSensitive, ct);
                }
            }

            await transaction.CommitAsync(ct);

            // Renaming happens only after every mapped value was written, so a failure partway
            // leaves the JSON in place. The writes share one transaction, so a failure rolls them
            // back and the next start retries migration.
            var backupPath = _oldJsonPath + ".migrated";
            // File.Move refuses to overwrite an existing destination, so a leftover backup from an
            // earlier import is deleted first to let the rename succeed.
            if (File.Exists(backupPath))
            {
                File.Delete(backupPath);
            }
            File.Move(_oldJsonPath, backupPath);
        }
        catch (Exception)
        {
            // Any failure is absorbed here so initialization still completes; clearing the change
            // tracker drops entities tracked during the failed import so they are not saved by
            // later repository calls.
            _context?.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Strings are stored unquoted, numbers keep their exact JSON text (1.50 stays "1.50"),
    /// booleans become "true" or "false", and a JSON null becomes a null value. Arrays and objects
    /// are kept as their raw JSON text.
    /// </summary>
    private static string? GetJsonValueAsString(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.GetRawText(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            JsonValueKind.Null => null,
            _ => element.GetRawText()
        };
    }

    /// <summary>
    /// Paired with GetJsonValueAsString to label the stored text. 42 fits an Int32 and gives "int";
    /// 1.5 or 3000000000 fail TryGetInt32 and give "double". Nulls, arrays and objects are labelled
    /// "string".
    /// </summary>
    private static string GetValueType(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.String => "string",
            JsonValueKind.Number when element.TryGetInt32(out _) => "int",
            JsonValueKind.Number when element.TryGetDouble(out _) => "double",
            JsonValueKind.True or JsonValueKind.False => "bool",
            JsonValueKind.Null => "string",
            _ => "string"
        };
    }

    /// <summary>
    /// Maps each old JSON property name to where it lives in the database. The third value is
    /// passed to the repository as its isSensitive argument and is set only for keys, secrets,
    /// client and user identifiers and the SimpleFIN access URL. Some names move category or key:
    /// claudeModel goes to "Claude"/"Model" while claudeEnabled stays under "AI", and
    /// sendGridApiKey becomes "Email"/"SmtpPassword".
    /// </summary>
    private static Dictionary<string, (string targetCategory, string targetKey, bool isSensitive)> GetSettingsMappings()
    {
        static (string targetCategory, string targetKey, bool isSensitive) Map(string targetCategory, string targetKey, bool isSensitive = false)
            => (targetCategory, targetKey, isSensitive);

        // The dictionary ignores case, so "Currency" and "currency" in the JSON both find the same
        // entry.
        var mappings = new Dictionary<string, (string targetCategory, string targetKey, bool isSensitive)>(StringComparer.OrdinalIgnoreCase)
        {
            // General
            ["currency"] = Map("General", "Currency"),
            ["dateFormat"] = Map("General", "DateFormat"),
            ["firstDayOfWeek"] = Map("General", "FirstDayOfWeek"),
            ["fiscalYearStartMonth"] = Map("General", "FiscalYearStartMonth"),
            ["defaultAccountId"] = Map("General", "DefaultAccountId"),
            ["launchAtStartup"] = Map("General", "LaunchAtStartup"),
            ["startMinimized"] = Map("General", "StartMinimized"),
            ["checkForUpdates"] = Map("General", "CheckForUpdates"),
            ["showSetupWizardOnFileCreation"] = Map("General", "ShowSetupWizardOnFileCreation"),

            // Appearance
            ["theme"] = Map("Appearance", "Theme"),
            ["interfaceScale"] = Map("Appearance", "InterfaceScale"),
            ["density"] = Map("Appearance", "Density"),
            ["startWithSidebarCollapsed"] = Map("Appearance", "StartWithSidebarCollapsed"),
            ["showAccountBalancesInSidebar"] = Map("Appearance", "ShowAccountBalancesInSidebar"),
            ["zoomLevel"] = Map("Appearance", "ZoomLevel"),

            // AI
            ["aiCategorizationEnabled"] = Map("AI", "CategorizationEnabled"),
            ["autoApplyConfidenceThreshold"] = Map("AI", "AutoApplyConfidenceThreshold"),
            ["ollamaUrl"] = Map("AI", "OllamaUrl"),
            ["ollamaModel"] = Map("AI", "OllamaModel"),
            ["claudeApiKey"] = Map("AI", "ClaudeApiKey", true),
            ["claudeEnabled"] = Map("AI", "ClaudeEnabled"),
            ["claudeModel"] = Map("Claude", "Model"),
            ["geminiApiKey"] = Map("AI", "GeminiApiKey", true),
            ["geminiEnabled"] = Map("AI", "GeminiEnabled"),
            ["geminiModel"] = Map("Gemini", "Model"),
            ["openAIApiKey"] = Map("AI", "OpenAIApiKey", true),
            ["openAIEnabled"] = Map("AI", "OpenAIEnabled"),
            ["openAIModel"] = Map("OpenAI", "Model"),
            ["alphaVantageApiKey"] = Map("MarketData", "AlphaVantageApiKey", true),
            ["cryptoCompareApiKey"] = Map("MarketData", "CryptoCompareApiKey", true),
            ["moralisApiKey"] = Map("MarketData", "MoralisApiKey", true),
            ["blockchairApiKey"] = Map("MarketData", "BlockchairApiKey", true),
            ["googleMapsApiKey"] = Map("Maps", "GoogleMapsApiKey", true),
            ["sendGridApiKey"] = Map("Email", "SmtpPassword", true),
            ["invoiceFromEmail"] = Map("Email", "InvoiceFromEmail"),
            ["invoiceDefaultCc"] = Map("Email", "InvoiceDefaultCc"),
            ["automaticInvoiceSendingEnabled"] = Map("Email", "AutomaticInvoiceSendingEnabled"),
            ["invoiceDefaultBcc"] = Map("Email", "InvoiceDefaultBcc"),

            // AI privacy
            ["allowAnonymizedData"] = Map("AI", "AllowAnonymizedData"),
            ["includeMerchantNames"] = Map("AI", "IncludeMerchantNames"),
            ["includeAmounts"] = Map("AI", "IncludeAmounts"),
            ["enableWebSearchEnrichment"] = Map("AI", "EnableWebSearchEnrichment"),
            ["enableGoogleSearch"] = Map("AI", "EnableGoogleSearch"),
            ["preferGoogleOverDuckDuckGo"] = Map("AI", "PreferGoogleOverDuckDuckGo"),
            ["preferCloudOverLocalLLM"] = Map("AI", "PreferCloudOverLocalLLM"),

            // Subscription detection
            ["useAIForSubscriptionDetection"] = Map("Subscriptions", "UseAIForDetection"),
            ["subscriptionExcludedCategories"] = Map("Subscriptions", "ExcludedCategories"),
            ["subscriptionDefaultCardView"] = Map("Subscriptions", "DefaultCardView"),

            // Local LLM
            ["localLlamaEnabled"] = Map("LocalLLM", "Enabled"),
            ["localLlamaModelPath"] = Map("LocalLLM", "ModelPath"),
            ["localLlamaContextSize"] = Map("LocalLLM", "ContextSize"),
            ["localLlamaGpuLayerCount"] = Map("LocalLLM", "GpuLayerCount"),
            ["localLlamaTemperature"] = Map("LocalLLM", "Temperature"),
            ["localLlamaMaxTokens"] = Map("LocalLLM", "MaxTokens"),
            ["localLlamaThreadCount"] = Map("LocalLLM", "ThreadCount"),
            ["localLlamaLazyInit"] = Map("LocalLLM", "LazyInit"),
            ["localLlamaTimeoutSeconds"] = Map("LocalLLM", "TimeoutSeconds"),
            ["hasCompletedAISetup"] = Map("LocalLLM", "HasCompletedSetup"),
            ["localLlamaSelectedModel"] = Map("LocalLLM", "SelectedModel"),

            // Backup
            ["autoBackupEnabled"] = Map("Backup", "AutoBackupEnabled"),
            ["backupFrequency"] = Map("Backup", "Frequency"),
            ["backupRetentionCount"] = Map("Backup", "RetentionCount"),
            ["backupFolder"] = Map("Backup", "Folder"),

            // SimpleFIN
            ["simpleFinAccessUrl"] = Map("SimpleFin", "AccessUrl", true),
            ["simpleFinEnabled"] = Map("SimpleFin", "Enabled"),
            ["simpleFinLastSync"] = Map("SimpleFin", "LastSync"),

            // SnapTrade
            ["snapTradeClientId"] = Map("SnapTrade", "ClientId", true),
            ["snapTradeConsumerKey"] = Map("SnapTrade", "ConsumerKey", true),
            ["snapTradeUserId"] = Map("SnapTrade", "UserId", true),
            ["snapTradeUserSecret"] = Map("SnapTrade", "UserSecret", true),
            ["snapTradeEnabled"] = Map("SnapTrade", "Enabled"),
            ["snapTradeLastSync"] = Map("SnapTrade", "LastSync"),

            // Plaid
            ["plaidClientId"] = Map("Plaid", "ClientId", true),
            ["plaidSecret"] = Map("Plaid", "Secret", true),
            ["plaidEnvironment"] = Map("Plaid", "Environment"),
            ["plaidEnabled"] = Map("Plaid", "Enabled"),

            // Amazon
            ["amazonAutoMatchThreshold"] = Map("Amazon", "AutoMatchThreshold"),
            ["amazonDateToleranceDays"] = Map("Amazon", "DateToleranceDays"),
            ["amazonExcludeAWS"] = Map("Amazon", "ExcludeAWS"),
            ["amazonExcludePrime"] = Map("Amazon", "ExcludePrime"),
            ["amazonAutoCreateSplits"] = Map("Amazon", "AutoCreateSplits"),

            // Features
            ["featureMileageEnabled"] = Map("Features", "MileageEnabled"),
            ["featureInvoicesEnabled"] = Map("Features", "InvoicesEnabled"),
            ["featureInvestmentsEnabled"] = Map("Features", "InvestmentsEnabled"),
            ["featureBankingEnabled"] = Map("Features", "BankingEnabled"),
            ["featureAmazonEnabled"] = Map("Features", "AmazonEnabled"),
            ["featureMarketplacesEnabled"] = Map("Features", "MarketplacesEnabled"),
            ["featureBudgetsEnabled"] = Map("Features", "BudgetsEnabled"),
            ["featureScheduledEnabled"] = Map("Features", "ScheduledEnabled"),
            ["featureBillsEnabled"] = Map("Features", "BillsEnabled"),
            ["featureSubscriptionsEnabled"] = Map("Features", "SubscriptionsEnabled"),
            ["showQboMigrationOption"] = Map("Features", "ShowQboMigrationOption"),

            // Logging
            ["minimumLogLevel"] = Map("Logging", "MinimumLogLevel"),

            // View
            ["viewMode"] = Map("View", "ViewMode"),
            ["transactionSaveMode"] = Map("View", "TransactionSaveMode"),

            // Window
            ["windowX"] = Map("Window", "X"),
            ["windowY"] = Map("Window", "Y"),
            ["windowWidth"] = Map("Window", "Width"),
            ["windowHeight"] = Map("Window", "Height"),
            ["windowIsMaximized"] = Map("Window", "IsMaximized"),
            ["windowScreenX"] = Map("Window", "ScreenX"),
            ["windowScreenY"] = Map("Window", "ScreenY"),
            ["windowScreenWidth"] = Map("Window", "ScreenWidth"),
            ["windowScreenHeight"] = Map("Window", "ScreenHeight"),
        };

        return mappings;
    }

    /// <summary>
    /// Picks the platform's per-user settings base: the roaming application data folder on Windows,
    /// Library/Application Support under the home folder on macOS, and otherwise XDG_CONFIG_HOME
    /// or, when that is unset or empty, the .config folder under the home folder. With
    /// XDG_CONFIG_HOME unset and home /home/u, the result is /home/u/.config/RenlaRa/settings.db.
    /// </summary>
    public static string GetSettingsDbPath()
    {
        string basePath;

        if (OperatingSystem.IsWindows())
        {
            basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else if (OperatingSystem.IsMacOS())
        {
            basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support");
        }
        else
        {
            var xdgConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            basePath = !string.IsNullOrEmpty(xdgConfig)
                ? xdgConfig
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }

        var appDir = Path.Combine(basePath, "RenlaRa");
        return Path.Combine(appDir, "settings.db");
    }

    /// <summary>
    /// Repeats the base-folder choice of GetSettingsDbPath, so a change to one has to be mirrored
    /// in the other or the import stops finding the old file next to the database.
    /// </summary>
    private static string GetOldJsonPath()
    {
        string basePath;

        if (OperatingSystem.IsWindows())
        {
            basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else if (OperatingSystem.IsMacOS())
        {
            basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support");
        }
        else
        {
            var xdgConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            basePath = !string.IsNullOrEmpty(xdgConfig)
                ? xdgConfig
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }

        var appDir = Path.Combine(basePath, "RenlaRa");
        return Path.Combine(appDir, "desktop-settings.json");
    }

    /// <summary>
    /// The repository only wraps the context, so disposing the context is all the cleanup; the flag
    /// makes a second Dispose call do nothing.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            _context?.Dispose();
            _disposed = true;
        }
    }
}
