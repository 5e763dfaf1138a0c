/*
 * Turns typed setting values into a stored string plus a type tag, turns stored strings back into
 * typed values, and maps setting property names to a storage section, key and secret flag.
 * ToStorageValue chooses a format from T with any Nullable wrapper removed. Doubles and DateTimes
 * are written in invariant culture and booleans in lowercase. Enums are tagged "enum:" plus the
 * enum's full name, and GetValueTypeName gives a null value the same tag. FromStorageValue
 * reverses this based on T, parsing with TryParse and a catch-all so that bad input yields
 * default(T) instead of an exception. GetSettingInfo is separate from the conversions, and all
 * members are static and keep no state.
 */
using System.Globalization;

namespace RenlaRa.Desktop.Data;

/// <summary>
/// Helper class to handle typed settings with proper serialization/deserialization.
/// Supports string, int, double, bool, DateTime, and enum values WITHOUT double casting.
/// </summary>
public static class SettingsHelper
{
    /// <summary>
    /// Serializes a value to storage format with proper type handling.
    /// Avoids double casting issues by handling each type explicitly.
    /// </summary>
    public static (string Value, string ValueType) ToStorageValue<T>(T value)
    {
        // For a Nullable<T> with no value this returns a null string but still a tag, so a null
        // int? gives (null, "int"); for a non-nullable value type this check is never true.
        if (value == null)
            return (null!, GetValueTypeName(typeof(T)));

        // The switch below matches on Type.Name, not the full type name. A double 1.5 becomes
        // "1.5" in every culture, true becomes "true", and a DateTime uses the "O" round-trip
        // form, which keeps its Kind and full tick precision. Types not listed fall back to
        // invariant Convert.ToString with the "string" tag, so a float 2.5 is stored as ("2.5",
        // "string").
        var type = typeof(T);
        // Removing the Nullable wrapper lets int? and int, or a nullable enum and its enum, share
        // one format and one tag.
        var actualType = Nullable.GetUnderlyingType(type) ?? type;

        // Handle enum types
        if (actualType.IsEnum)
        {
            // Enums are written by member name, so a member Red becomes "Red". A value that is not
            // a defined member is written as its number, and a flag combination as comma-separated
            // names.
            return (value.ToString()!, $"enum:{actualType.FullName}");
        }

        // Handle primitive types explicitly
        return actualType.Name switch
        {
            // String - no conversion needed
            "String" => (value.ToString()!, "string"),

            // Int32 - direct ToString
            "Int32" => (value.ToString()!, "int"),

            // Int64 - similar handling
            "Int64" => (value.ToString()!, "long"),

            // Double - invariant culture formatting
            "Double" => (Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture), "double"),

            // Boolean - store as lowercase "true"/"false"
            "Boolean" => (value.ToString()!.ToLowerInvariant(), "bool"),

            // DateTime - ISO format
            "DateTime" => (((DateTime)(object)value).ToString("O", CultureInfo.InvariantCulture), "datetime"),

            // Guid - direct ToString
            "Guid" => (value.ToString()!, "guid"),

            // DayOfWeek - store as int
            "DayOfWeek" => (((int)(object)value).ToString(), "dayofweek"),

            // Default fallback - string
            _ => (Convert.ToString(value, CultureInfo.InvariantCulture)!, "string")
        };
    }

    /// <summary>
    /// Deserializes a stored value to the appropriate type.
    /// Uses defensive parsing to avoid casting errors.
    /// </summary>
    public static T? FromStorageValue<T>(string? value, string? valueType = null)
    {
        // Both null and "" yield default(T): 0 for int, false for bool, and null for reference and
        // nullable types. A missing value and a stored zero therefore look the same unless T is
        // nullable.
        if (string.IsNullOrEmpty(value))
            return default(T);

        var type = typeof(T);
        var actualType = Nullable.GetUnderlyingType(type) ?? type;

        // Each typed branch uses TryParse and returns default(T) when parsing fails. The catch
        // below handles exceptions from the casts and from Convert.ChangeType in the generic
        // fallback.
        try
        {
            // Handle enum types
            if (actualType.IsEnum)
            {
                // Parsing ignores case and accepts member names, numeric strings and
                // comma-separated flag names, so "red" and "1" both read back. The boxed result
                // unboxes straight to T, whether T is the enum or its nullable form.
                if (Enum.TryParse(actualType, value, ignoreCase: true, out var enumResult))
                    return (T)enumResult;
                // An unrecognized name gives default(T), which for a non-nullable enum is the
                // value 0 even when no member has that value.
                return default(T);
            }

            // Handle primitive types with defensive parsing
            if (actualType == typeof(string))
                return (T)(object)value;

            if (actualType == typeof(int))
            {
                // NumberStyles.Any accepts a sign, group separators and a decimal point followed
                // only by zeros, so "1,000" gives 1000 and "42.0" gives 42 here. "42.5" fails this
                // parse and reaches the double fallback, whose cast truncates toward zero: 42.5
                // becomes 42 and -3.9 becomes -3.
                if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var intVal))
                    return (T)(object)intVal;
                // Fallback: try parsing as double first (for legacy "42.0" format)
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleVal))
                    return (T)(object)(int)doubleVal;
                // Text that is not numeric, such as "abc", ends here and gives 0 for int or null
                // for int?.
                return default(T);
            }

            if (actualType == typeof(long))
            {
                // Uses the same number styles as int but has no double fallback, so "42.0" parses
                // to 42 while "42.5" returns default.
                if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var longVal))
                    return (T)(object)longVal;
                return default(T);
            }

            if (actualType == typeof(double))
            {
                // Parsing uses invariant culture to match the invariant writer. NumberStyles.Any
                // also accepts the invariant group separator, so "1,000.5" reads as 1000.5.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var dblVal))
                    return (T)(object)dblVal;
                return default(T);
            }

            if (actualType == typeof(bool))
            {
                // Try bool.Parse first, then check for "1"/"0"
                if (bool.TryParse(value, out var boolVal))
                    return (T)(object)boolVal;
                // bool.TryParse accepts "true" and "false" in any case with surrounding spaces, so
                // this pair is what adds "1" and "0". Anything else, such as "yes", falls through
                // to default.
                if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase))
                    return (T)(object)true;
                if (value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase))
                    return (T)(object)false;
                return default(T);
            }

            if (actualType == typeof(DateTime))
            {
                // RoundtripKind restores the Kind that the "O" format recorded: a trailing Z reads
                // back as Utc, an offset as Local, and no zone as Unspecified, so a value written
                // by ToStorageValue keeps its Kind.
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dateVal))
                    return (T)(object)dateVal;
                return default(T);
            }

            if (actualType == typeof(Guid))
            {
                // Guid.TryParse accepts the common Guid text forms, including the hyphenated form
                // that ToStorageValue writes.
                if (Guid.TryParse(value, out var guidVal))
                    return (T)(object)guidVal;
                return default(T);
            }

            // DayOfWeek enum handling
            if (actualType == typeof(DayOfWeek))
            {
                if (int.TryParse(value, out var dayInt) && dayInt >= 0 && dayInt <= 6)
                    return (T)(object)(DayOfWeek)dayInt;
                if (Enum.TryParse<DayOfWeek>(value, ignoreCase: true, out var dayEnum))
                    return (T)(object)dayEnum;
                return default(T);
            }

            // Generic fallback - use Convert.ChangeType
            return (T)Convert.ChangeType(value, actualType, CultureInfo.InvariantCulture);
        }
        catch
        {
            // Reached when a cast or Convert.ChangeType throws, for example when T has no
            // conversion from string; the caller then gets default(T) instead of an exception.
            return default(T);
        }
    }

    /// <summary>
    /// Gets the value type name for a given type.
    /// </summary>
    private static string GetValueTypeName(Type type)
    {
        // ToStorageValue calls this only for null values, so its tags must match the ones that
        // method writes. If one switch changes without the other, null and non-null values of the
        // same type get different tags.
        var actualType = Nullable.GetUnderlyingType(type) ?? type;

        if (actualType.IsEnum)
            return $"enum:{actualType.FullName}";

        // Matches on the short type name, as ToStorageValue does; unlisted types get the "string"
        // tag.
        return actualType.Name switch
        {
            "String" => "string",
            "Int32" => "int",
            "Int64" => "long",
            "Double" => "double",
            "Boolean" => "bool",
            "DateTime" => "datetime",
            "Guid" => "guid",
            "DayOfWeek" => "dayofweek",
            _ => "string"
        };
    }

    /// <summary>
    /// Maps property names to their section, key, and secret status for storage.
    /// </summary>
    public static (string Section, string Key, bool IsSecret) GetSettingInfo(string propertyName)
    {
        // Each property name gives the section and key it is stored under, and whether it is a
        // secret: API keys, passwords, the SimpleFin access URL, and SnapTrade and Plaid
        // credentials. Renaming a section or key here changes the pair this method reports, so
        // values kept under the old pair are no longer found through this map. Sections do not
        // always follow the property prefix: ClaudeModel maps to ("Claude", "Model") while
        // ClaudeApiKey is in "AI". Any unlisted name falls back to ("General", name, false), so
        // "Foo" gives ("General", "Foo", false).
        return propertyName switch
        {
            "CompanyName" => ("Company", "Name", false),
            "CompanyAddressLine1" => ("Company", "AddressLine1", false),
            "CompanyAddressLine2" => ("Company", "AddressLine2", false),
            "CompanyPhone" => ("Company", "Phone", false),
            "CompanyEmail" => ("Company", "Email", false),
            "CompanyWebsite" => ("Company", "Website", false),
            "CompanyTaxId" => ("Company", "TaxId", false),
            "Currency" => ("General", "Currency", false),
            "DateFormat" => ("General", "DateFormat", false),
            "FirstDayOfWeek" => ("General", "FirstDayOfWeek", false),
            "FiscalYearStartMonth" => ("General", "FiscalYearStartMonth", false),
            "DefaultAccountId" => ("General", "DefaultAccountId", false),
            "DefaultDateRangePreset" => ("General", "DefaultDateRangePreset", false),
            "LaunchAtStartup" => ("General", "LaunchAtStartup", false),
            "StartMinimized" => ("General", "StartMinimized", false),
            "ShowSetupWizardOnFileCreation" => ("General", "ShowSetupWizardOnFileCreation", false),
            "UpdateChannel" => ("Update", "Channel", false),
            "AutoCheckUpdates" => ("Update", "AutoCheckUpdates", false),
            "AutoDownloadUpdates" => ("Update", "AutoDownloadUpdates", false),
            "LastUpdateCheck" => ("Update", "LastUpdateCheck", false),
            "SkippedVersion" => ("Update", "SkippedVersion", false),
            "LastSeenVersion" => ("Update", "LastSeenVersion", false),
            "Theme" => ("Appearance", "Theme", false),
            "InterfaceScale" => ("Appearance", "InterfaceScale", false),
            "Density" => ("Appearance", "Density", false),
            "StartWithSidebarCollapsed" => ("Appearance", "StartWithSidebarCollapsed", false),
            "ShowAccountBalancesInSidebar" => ("Appearance", "ShowAccountBalancesInSidebar", false),
            "HasChosenTheme" => ("Appearance", "HasChosenTheme", false),
            "ZoomLevel" => ("Appearance", "ZoomLevel", false),
            "AICategorizationEnabled" => ("AI", "CategorizationEnabled", false),
            "AutoApplyConfidenceThreshold" => ("AI", "AutoApplyConfidenceThreshold", false),
            "MinimumVoteConfidenceThreshold" => ("AI", "MinimumVoteConfidenceThreshold", false),
            "OllamaUrl" => ("AI", "OllamaUrl", false),
            "OllamaModel" => ("AI", "OllamaModel", false),
            "ClaudeApiKey" => ("AI", "ClaudeApiKey", true),
            "ClaudeEnabled" => ("AI", "ClaudeEnabled", false),
            "ClaudeModel" => ("Claude", "Model", false),
            "GeminiApiKey" => ("AI", "GeminiApiKey", true),
            "GeminiEnabled" => ("AI", "GeminiEnabled", false),
            "GeminiModel" => ("Gemini", "Model", false),
            "OpenAIApiKey" => ("AI", "OpenAIApiKey", true),
            "OpenAIEnabled" => ("AI", "OpenAIEnabled", false),
            "OpenAIModel" => ("OpenAI", "Model", false),
            "AlphaVantageApiKey" => ("MarketData", "AlphaVantageApiKey", true),
            "CryptoCompareApiKey" => ("MarketData", "CryptoCompareApiKey", true),
            "MoralisApiKey" => ("MarketData", "MoralisApiKey", true),
            "BlockchairApiKey" => ("MarketData", "BlockchairApiKey", true),
            "GoogleMapsApiKey" => ("Maps", "GoogleMapsApiKey", true),
            "SmtpPassword" => ("Email", "SmtpPassword", true),
            "InvoiceFromEmail" => ("Email", "InvoiceFromEmail", false),
            "InvoiceDefaultCc" => ("Email", "InvoiceDefaultCc", false),
            "AutomaticInvoiceSendingEnabled" => ("Email", "AutomaticInvoiceSendingEnabled", false),
            "InvoiceDefaultBcc" => ("Email", "InvoiceDefaultBcc", false),
            "SmtpHost" => ("Email", "SmtpHost", false),
            "SmtpPort" => ("Email", "SmtpPort", false),
            "SmtpUsername" => ("Email", "SmtpUsername", false),
            "SmtpEnableSsl" => ("Email", "SmtpEnableSsl", false),
            "AllowAnonymizedData" => ("AI", "AllowAnonymizedData", false),
            "IncludeMerchantNames" => ("AI", "IncludeMerchantNames", false),
            "IncludeAmounts" => ("AI", "IncludeAmounts", false),
            "UserCity" => ("AI", "UserCity", false),
            "UserState" => ("AI", "UserState", false),
            "UserCountry" => ("AI", "UserCountry", false),
            "EnableWebSearchEnrichment" => ("AI", "EnableWebSearchEnrichment", false),
            "EnableGoogleSearch" => ("AI", "EnableGoogleSearch", false),
            "PreferGoogleOverDuckDuckGo" => ("AI", "PreferGoogleOverDuckDuckGo", false),
            "PreferCloudOverLocalLLM" => ("AI", "PreferCloudOverLocalLLM", false),
            "UseAIForSubscriptionDetection" => ("Subscriptions", "UseAIForDetection", false),
            "SubscriptionExcludedCategories" => ("Subscriptions", "ExcludedCategories", false),
            "SubscriptionDefaultCardView" => ("Subscriptions", "DefaultCardView", false),
            "LocalLlamaEnabled" => ("LocalLLM", "Enabled", false),
            "LocalLlamaModelPath" => ("LocalLLM", "ModelPath", false),
            "LocalLlamaContextSize" => ("LocalLLM", "ContextSize", false),
            "LocalLlamaGpuLayerCount" => ("LocalLLM", "GpuLayerCount", false),
            "LocalLlamaTemperature" => ("LocalLLM", "Temperature", false),
            "LocalLlamaMaxTokens" => ("LocalLLM", "MaxTokens", false),
            "LocalLlamaThreadCount" => ("LocalLLM", "ThreadCount", false),
            "LocalLlamaLazyInit" => ("LocalLLM", "LazyInit", false),
            "LocalLlamaTimeoutSeconds" => ("LocalLLM", "TimeoutSeconds", false),
            "HasCompletedAISetup" => ("LocalLLM", "HasCompletedSetup", false),
            "LocalLlamaSelectedModel" => ("LocalLLM", "SelectedModel", false),
            "HasCompletedLicenseSetup" => ("License", "HasCompletedSetup", false),
            "HasAcceptedEula" => ("License", "HasAcceptedEula", false),
            "AutoBackupEnabled" => ("Backup", "AutoBackupEnabled", false),
            "BackupFrequency" => ("Backup", "Frequency", false),
            "BackupRetentionCount" => ("Backup", "RetentionCount", false),
            "BackupFolder" => ("Backup", "Folder", false),
            "SimpleFinAccessUrl" => ("SimpleFin", "AccessUrl", true),
            "SimpleFinEnabled" => ("SimpleFin", "Enabled", false),
            "SimpleFinLastSync" => ("SimpleFin", "LastSync", false),
            "SnapTradeClientId" => ("SnapTrade", "ClientId", true),
            "SnapTradeConsumerKey" => ("SnapTrade", "ConsumerKey", true),
            "SnapTradeUserId" => ("SnapTrade", "UserId", true),
            "SnapTradeUserSecret" => ("SnapTrade", "UserSecret", true),
            "SnapTradeEnabled" => ("SnapTrade", "Enabled", false),
            "SnapTradeLastSync" => ("SnapTrade", "LastSync", false),
            "PlaidClientId" => ("Plaid", "ClientId", true),
            "PlaidSecret" => ("Plaid", "Secret", true),
            "PlaidEnvironment" => ("Plaid", "Environment", false),
            "PlaidEnabled" => ("Plaid", "Enabled", false),
            "AmazonAutoMatchThreshold" => ("Amazon", "AutoMatchThreshold", false),
            "AmazonDateToleranceDays" => ("Amazon", "DateToleranceDays", false),
            "AmazonExcludeAWS" => ("Amazon", "ExcludeAWS", false),
            "AmazonExcludePrime" => ("Amazon", "ExcludePrime", false),
            "AmazonAutoCreateSplits" => ("Amazon", "AutoCreateSplits", false),
            "FeatureMileageEnabled" => ("Features", "MileageEnabled", false),
            "FeatureInvoicesEnabled" => ("Features", "InvoicesEnabled", false),
            "FeatureInvestmentsEnabled" => ("Features", "InvestmentsEnabled", false),
            "FeatureBankingEnabled" => ("Features", "BankingEnabled", false),
            "FeatureAmazonEnabled" => ("Features", "AmazonEnabled", false),
            "FeatureMarketplacesEnabled" => ("Features", "MarketplacesEnabled", false),
            "FeatureBudgetsEnabled" => ("Features", "BudgetsEnabled", false),
            "FeatureScheduledEnabled" => ("Features", "ScheduledEnabled", false),
            "FeatureBillsEnabled" => ("Features", "BillsEnabled", false),
            "FeatureSubscriptionsEnabled" => ("Features", "SubscriptionsEnabled", false),
            "FeatureRecategorizationEnabled" => ("Features", "RecategorizationEnabled", false),
            "FeatureStatementExtractorEnabled" => ("Features", "StatementExtractorEnabled", false),
            "ShowQboMigrationOption" => ("Features", "ShowQboMigrationOption", false),
            "FeatureMultiProviderEnabled" => ("Features", "MultiProviderEnabled", false),
            "CrashReportingEnabled" => ("CrashReporting", "Enabled", false),
            "CrashReportingDsn" => ("CrashReporting", "Dsn", false),
            "TelemetryLevel" => ("Telemetry", "Level", false),
            "TelemetryServerUrl" => ("Telemetry", "ServerUrl", false),
            "TelemetryAppKey" => ("Telemetry", "AppKey", false),
            "MinimumLogLevel" => ("Logging", "MinimumLogLevel", false),
            "ViewMode" => ("View", "ViewMode", false),
            "TransactionSaveMode" => ("View", "TransactionSaveMode", false),
            "AmountDisplayMode" => ("View", "AmountDisplayMode", false),
            "AccountCardDisplayMode" => ("View", "AccountCardDisplayMode", false),
            "CategoryDisplayMode" => ("View", "CategoryDisplayMode", false),
            "ReportDisplayMode" => ("View", "ReportDisplayMode", false),
            "WindowX" => ("Window", "X", false),
            "WindowY" => ("Window", "Y", false),
            "WindowWidth" => ("Window", "Width", false),
            "WindowHeight" => ("Window", "Height", false),
            "WindowIsMaximized" => ("Window", "IsMaximized", false),
            "WindowScreenX" => ("Window", "ScreenX", false),
            "WindowScreenY" => ("Window", "ScreenY", false),
            "WindowScreenWidth" => ("Window", "ScreenWidth", false),
            "WindowScreenHeight" => ("Window", "ScreenHeight", false),
            _ => ("General", propertyName, false)
        };
    }
}
