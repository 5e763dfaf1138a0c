namespace RenlaRa.Desktop.Services;

/// <summary>
/// Single source of truth for which settings are instance-scoped (snapshottable)
/// vs device-local.
///
/// Device-local settings are intentionally excluded so each device can maintain its own
/// UI state independently.
/// </summary>
public static class InstanceSettingScope
{
    /// <summary>
    /// Set of compound keys ("Category.Key") that travel in the instance snapshot.
    /// </summary>
    public static readonly IReadOnlySet<string> InstanceScopedKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        // --- Strict secrets (also in SecretKeys) ---
        "AI.ClaudeApiKey",
        "AI.GeminiApiKey",
        "AI.OpenAIApiKey",
        "MarketData.AlphaVantageApiKey",
        "MarketData.CryptoCompareApiKey",
        "MarketData.MoralisApiKey",
        "MarketData.BlockchairApiKey",
        "Maps.GoogleMapsApiKey",
        "Email.SmtpPassword",
        "SimpleFin.AccessUrl",
        "SnapTrade.ClientId",
        "SnapTrade.ConsumerKey",
        "SnapTrade.UserId",
        "SnapTrade.UserSecret",
        "Plaid.ClientId",
        "Plaid.Secret",

        // --- AI configuration ---
        "AI.OllamaUrl",
        "AI.OllamaModel",
        "AI.ClaudeEnabled",
        "AI.GeminiEnabled",
        "AI.OpenAIEnabled",
        "Claude.Model",
        "Gemini.Model",
        "OpenAI.Model",
        "AI.EnableWebSearchEnrichment",
        "AI.EnableGoogleSearch",
        "AI.PreferGoogleOverDuckDuckGo",
        "AI.PreferCloudOverLocalLLM",
        "AI.MinimumVoteConfidenceThreshold",
        "AI.UserCity",
        "AI.UserState",
        "AI.UserCountry",

        // --- Email / SMTP (credentials + settings) ---
        "Email.InvoiceFromEmail",
        "Email.InvoiceDefaultCc",
        "Email.InvoiceDefaultBcc",
        "Email.SmtpHost",
        "Email.SmtpPort",
        "Email.SmtpUsername",
        "Email.SmtpEnableSsl",

        // --- Company / invoice branding ---
        "Company.Name",
        "Company.AddressLine1",
        "Company.AddressLine2",
        "Company.Phone",
        "Company.Email",
        "Company.Website",
        "Company.TaxId",

        // --- Bank sync provider enable flags ---
        // Credentials above carry those; flags, last-sync, and environment travel too.
        "SimpleFin.Enabled",
        "SimpleFin.LastSync",
        "SnapTrade.Enabled",
        "SnapTrade.LastSync",
        "Plaid.Environment",
        "Plaid.Enabled",

        // --- Amazon integration ---
        "Amazon.AutoMatchThreshold",
        "Amazon.DateToleranceDays",
        "Amazon.ExcludeAWS",
        "Amazon.ExcludePrime",
        "Amazon.AutoCreateSplits",

        // --- Subscriptions ---
        "Subscriptions.UseAIForDetection",
        "Subscriptions.ExcludedCategories",
        "Subscriptions.DefaultCardView",

        // --- Feature flags (each instance can have different entitlements) ---
        "Features.MileageEnabled",
        "Features.InvoicesEnabled",
        "Features.InvestmentsEnabled",
        "Features.BankingEnabled",
        "Features.AmazonEnabled",
        "Features.MarketplacesEnabled",
        "Features.BudgetsEnabled",
        "Features.ScheduledEnabled",
        "Features.BillsEnabled",
        "Features.SubscriptionsEnabled",
        "Features.ShowQboMigrationOption",
        "Features.RecategorizationEnabled",
        "Features.StatementExtractorEnabled",
        "Features.MultiProviderEnabled",

        // --- Transaction view (bank-specific register layout, not per-user) ---
        "View.TransactionSaveMode",
    };

    /// <summary>
    /// Compound keys ("Category.Key") that are device-local and must NOT travel in an instance snapshot.
    /// These classes of settings are per-user or per-device by design.
    /// </summary>
    public static readonly IReadOnlySet<string> UserPreferenceOwnedKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        // General preferences — each user controls their own regional settings.
        "General.Currency",
        "General.DateFormat",
        "General.FirstDayOfWeek",
        "General.FiscalYearStartMonth",
        "General.DefaultAccountId",

        "View.ViewMode",
        // AI prefs — each user configures their own categorization behavior.
        "AI.CategorizationEnabled",
        "AI.AutoApplyConfidenceThreshold",
        "AI.AllowAnonymizedData",
        "AI.IncludeMerchantNames",
        "AI.IncludeAmounts",
        // Backup prefs — per-user preference, not per-instance.
        "Backup.AutoBackupEnabled",
        "Backup.Frequency",
        "Backup.RetentionCount",
    };

    /// <summary>
    /// Compound keys ("Category.Key") that are strictly secret (API keys, passwords, tokens).
    /// Subset of <see cref="InstanceScopedKeys"/> — documented separately for clarity.
    /// </summary>
    public static readonly IReadOnlySet<string> SecretKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        "AI.ClaudeApiKey",
        "AI.GeminiApiKey",
        "AI.OpenAIApiKey",
        "MarketData.AlphaVantageApiKey",
        "MarketData.CryptoCompareApiKey",
        "MarketData.MoralisApiKey",
        "MarketData.BlockchairApiKey",
        "Maps.GoogleMapsApiKey",
        "Email.SmtpPassword",
        "SimpleFin.AccessUrl",
        "SnapTrade.ClientId",
        "SnapTrade.ConsumerKey",
        "SnapTrade.UserId",
        "SnapTrade.UserSecret",
        "Plaid.ClientId",
        "Plaid.Secret",
    };

    /// <summary>
    /// Returns true when the compound key ("Category.Key") names an instance-scoped setting
    /// that travels in the snapshot file.
    /// </summary>
    public static bool IsInstanceScoped(string category, string key) =>
        InstanceScopedKeys.Contains($"{category}.{key}");
}
