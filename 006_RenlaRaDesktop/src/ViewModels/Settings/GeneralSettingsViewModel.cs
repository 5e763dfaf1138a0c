/*
 * Backs the general settings page: it fills fixed option lists, reads stored settings into
 * selectable properties, and writes each change back through the generated property-change hooks.
 * The constructor builds the option lists first, so the later lookups have entries to match
 * against, and runs the load methods while _isLoading is true. Changes go to
 * IDesktopSettingsService. Currency, date format and reconciled-transaction unlocking also go to
 * the optional user-preferences service, which is saved after each write. Paired booleans act as
 * radio buttons: setting one true clears its partner.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using DateRangePreset = RenlaRa.Desktop.ViewModels.Common.DateRangePreset;
using DateRangePresetExtensions = RenlaRa.Desktop.ViewModels.Common.DateRangePresetExtensions;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for general settings (currency, date formats, etc.)
/// </summary>
public partial class GeneralSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    /// <summary>
    /// Optional; when absent, currency and date format are kept only in the settings service, and
    /// the reconciled-transaction toggle is stored nowhere.
    /// </summary>
    private readonly IUserPreferencesService? _userPreferencesService;
    private readonly IScopedMediator _scopedMediator;
    private readonly IStartupService? _startupService;
    /// <summary>
    /// True during construction. Only the date range, amount-mode and category-mode hooks check it,
    /// so loading those values does not write them back. The other hooks store the loaded value
    /// again.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// The lists are fixed after construction, except Accounts, which grows once the account query
    /// returns.
    /// </summary>
    public ObservableCollection<CurrencyOption> Currencies { get; } = [];
    public ObservableCollection<DateFormatOption> DateFormats { get; } = [];
    public ObservableCollection<MonthOption> Months { get; } = [];
    public ObservableCollection<AccountOption> Accounts { get; } = [];
    public ObservableCollection<DateRangePresetOption> DateRangePresets { get; } = [];
    public ObservableCollection<UpdateChannelOption> UpdateChannels { get; } = [];
    public ObservableCollection<LogLevelOption> LogLevels { get; } = [];

    [ObservableProperty]
    private CurrencyOption? _selectedCurrency;

    [ObservableProperty]
    private DateFormatOption? _selectedDateFormat;

    /// <summary>
    /// Together with IsMondayFirstDay this forms a radio pair; both are false when the stored day
    /// is neither Sunday nor Monday.
    /// </summary>
    [ObservableProperty]
    private bool _isSundayFirstDay;

    [ObservableProperty]
    private bool _isMondayFirstDay;

    [ObservableProperty]
    private MonthOption? _selectedFiscalYearStart;

    [ObservableProperty]
    private AccountOption? _selectedDefaultAccount;

    [ObservableProperty]
    private DateRangePresetOption? _selectedDefaultDateRange;

    [ObservableProperty]
    private bool _launchAtStartup;

    [ObservableProperty]
    private bool _startMinimized;

    [ObservableProperty]
    private bool _checkForUpdates;

    [ObservableProperty]
    private bool _autoDownloadUpdates;

    [ObservableProperty]
    private UpdateChannelOption? _selectedUpdateChannel;

    [ObservableProperty]
    private bool _isDebitCreditMode;

    [ObservableProperty]
    private bool _isSingleAmountMode;

    [ObservableProperty]
    private bool _isFullPathCategoryMode;

    [ObservableProperty]
    private bool _isLeafOnlyCategoryMode;

    [ObservableProperty]
    private LogLevelOption? _selectedLogLevel;

    [ObservableProperty]
    private bool _unlockReconciledTransactions;

    [ObservableProperty]
    private bool _showSetupWizardOnFileCreation;

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralSettingsViewModel"/> class.
    /// </summary>
    public GeneralSettingsViewModel(
        IDesktopSettingsService settingsService,
        IScopedMediator scopedMediator,
        IUserPreferencesService? userPreferencesService = null,
        IStartupService? startupService = null)
    {
        _settingsService = settingsService;
        _scopedMediator = scopedMediator;
        _userPreferencesService = userPreferencesService;
        _startupService = startupService;
        _isLoading = true;

        // Must come first: LoadCurrentSettings falls back with First(), which throws on an empty
        // list.
        InitializeOptions();
        LoadCurrentSettings();
        // Not awaited, so construction continues and _isLoading is cleared while the query may
        // still be running.
        LoadAccountsAsync();
        LoadAmountDisplayMode();
        LoadCategoryDisplayMode();

        _isLoading = false;
    }

    /// <summary>
    /// Both flags stay false if the stored mode matches neither value.
    /// </summary>
    private void LoadAmountDisplayMode()
    {
        // Any exception reading the setting is swallowed and both flags keep their default of
        // false.
        try
        {
            var mode = _settingsService.AmountDisplayMode;
            IsDebitCreditMode = mode == ViewModels.Transactions.AmountDisplayMode.DebitCredit;
            IsSingleAmountMode = mode == ViewModels.Transactions.AmountDisplayMode.SingleColumn;
        }
        catch
        {
            // Ignore errors loading preference
        }
    }

    private void InitializeOptions()
    {
        // Currencies
        Currencies.Add(new CurrencyOption("USD", "US Dollar", "$"));
        // Several currencies share a symbol, so the code is the key matched in
        // LoadCurrentSettings; USD is first and serves as the fallback.
        Currencies.Add(new CurrencyOption("EUR", "Euro", "€"));
        Currencies.Add(new CurrencyOption("GBP", "British Pound", "£"));
        Currencies.Add(new CurrencyOption("JPY", "Japanese Yen", "¥"));
        Currencies.Add(new CurrencyOption("CAD", "Canadian Dollar", "$"));
        Currencies.Add(new CurrencyOption("AUD", "Australian Dollar", "$"));
        Currencies.Add(new CurrencyOption("CHF", "Swiss Franc", "CHF"));
        Currencies.Add(new CurrencyOption("CNY", "Chinese Yuan", "¥"));
        Currencies.Add(new CurrencyOption("INR", "Indian Rupee", "₹"));
        Currencies.Add(new CurrencyOption("MXN", "Mexican Peso", "$"));

        // Date formats
        DateFormats.Add(new DateFormatOption("MM/dd/yyyy", "01/15/2026"));
        // Each option pairs a format string with a sample date rendered in it; the first entry is
        // the fallback when the stored format matches none.
        DateFormats.Add(new DateFormatOption("dd/MM/yyyy", "15/01/2026"));
        DateFormats.Add(new DateFormatOption("yyyy-MM-dd", "2026-01-15"));
        DateFormats.Add(new DateFormatOption("MMMM d, yyyy", "January 15, 2026"));
        DateFormats.Add(new DateFormatOption("d MMMM yyyy", "15 January 2026"));

        // Months
        string[] monthNames = { "January", "February", "March", "April", "May", "June",
                                "July", "August", "September", "October", "November", "December" };
        for (int i = 0; i < 12; i++)
        {
            // Numbers run 1 to 12, so index 0 yields MonthOption(1, "January"), matching
            // FiscalYearStartMonth.
            Months.Add(new MonthOption(i + 1, monthNames[i]));
        }

        // Date range presets
        foreach (DateRangePreset preset in Enum.GetValues<DateRangePreset>())
        {
            // Custom is left out, so a stored Custom preset finds no match and falls back to
            // Last60Days.
            if (preset != DateRangePreset.Custom)
            {
                DateRangePresets.Add(new DateRangePresetOption(preset, preset.GetDisplayName()));
            }
        }

        // Accounts - will be populated in LoadAccountsAsync
        Accounts.Add(new AccountOption(Guid.Empty, "(None)"));

        // Update channels
        UpdateChannels.Add(new UpdateChannelOption("stable", "Stable (Recommended)"));
        // Stable is first and is the fallback for an unrecognised stored channel.
        UpdateChannels.Add(new UpdateChannelOption("beta", "Beta"));

        // Log levels (from Desktop LogLevel enum)
        LogLevels.Add(new LogLevelOption(LogLevel.Verbose, "Verbose", "Most detailed logging - includes trace-level messages"));
        // Listed from most to least detailed; the fallback is Information, not the first entry.
        LogLevels.Add(new LogLevelOption(LogLevel.Debug, "Debug", "Detailed information for debugging"));
        LogLevels.Add(new LogLevelOption(LogLevel.Information, "Information", "General operational messages (default)"));
        LogLevels.Add(new LogLevelOption(LogLevel.Warning, "Warning", "Only warnings and errors"));
        LogLevels.Add(new LogLevelOption(LogLevel.Error, "Error", "Only errors"));
    }

    private async Task LoadAccountsAsync()
    {
        try
        {
            // Each returned account is appended after the (None) placeholder, which stays at index
            // 0.
            var accounts = await _scopedMediator.Send(new GetAllAccountsQuery(false, false));
            foreach (var account in accounts)
            {
                Accounts.Add(new AccountOption(account.Id, account.Name));
            }

            // Restore selection after accounts are loaded
            var defaultAccountId = _settingsService.DefaultAccountId;
            if (defaultAccountId.HasValue)
            {
                // An unmatched id falls back to the placeholder. With no stored id, the selection
                // made in LoadCurrentSettings is left unchanged.
                SelectedDefaultAccount = Accounts.FirstOrDefault(a => a.Id == defaultAccountId.Value)
                    ?? Accounts.First();
            }
        }
        catch
        {
            // Ignore errors loading accounts
        }
    }

    /// <summary>
    /// Each lookup matches a stored value against its option list and falls back to a fixed entry
    /// when nothing matches.
    /// </summary>
    private void LoadCurrentSettings()
    {
        // Currency
        SelectedCurrency = Currencies.FirstOrDefault(c => c.Code == _settingsService.Currency) ?? Currencies.First();

        // Date format
        SelectedDateFormat = DateFormats.FirstOrDefault(d => d.Format == _settingsService.DateFormat) ?? DateFormats.First();

        // First day of week
        IsSundayFirstDay = _settingsService.FirstDayOfWeek == DayOfWeek.Sunday;
        // Setting Monday true here clears Sunday through the pair hooks, so only one stays true.
        IsMondayFirstDay = _settingsService.FirstDayOfWeek == DayOfWeek.Monday;

        // Fiscal year start
        SelectedFiscalYearStart = Months.FirstOrDefault(m => m.Number == _settingsService.FiscalYearStartMonth) ?? Months.First();

        // Default account - select from list or default to first account (None)
        var defaultAccountId = _settingsService.DefaultAccountId;
        // This runs before accounts load, so only the (None) placeholder is in the list;
        // LoadAccountsAsync restores a stored account later.
        SelectedDefaultAccount = defaultAccountId.HasValue
            ? Accounts.FirstOrDefault(a => a.Id == defaultAccountId.Value)
            : Accounts.First();

        // Default date range (fallback to Last60Days if not found)
        var defaultPreset = _settingsService.DefaultDateRangePreset;
        // Example: a stored Custom preset has no option, so Last60Days is chosen. The hook ignores
        // this assignment because _isLoading is still true.
        SelectedDefaultDateRange = DateRangePresets.FirstOrDefault(d => d.Preset == defaultPreset)
            ?? DateRangePresets.First(d => d.Preset == DateRangePreset.Last60Days);

        // Startup
        LaunchAtStartup = _settingsService.LaunchAtStartup;
        StartMinimized = _settingsService.StartMinimized;

        // Updates
        CheckForUpdates = _settingsService.AutoCheckUpdates;
        AutoDownloadUpdates = _settingsService.AutoDownloadUpdates;
        // The channel is matched by its Value string, for example "beta"; anything else selects
        // stable.
        SelectedUpdateChannel = UpdateChannels.FirstOrDefault(c => c.Value == _settingsService.UpdateChannel) ?? UpdateChannels.First();

        // Log level
        var currentLevel = _settingsService.MinimumLogLevel;
        // First() throws if Information is not in LogLevels, so that entry must stay in the list.
        SelectedLogLevel = LogLevels.FirstOrDefault(l => l.Level == currentLevel) ?? LogLevels.First(l => l.Level == LogLevel.Information);

        // Reconciled
        UnlockReconciledTransactions = _userPreferencesService?.UnlockReconciledTransactions ?? false;

        // Setup Wizard
        ShowSetupWizardOnFileCreation = _settingsService.ShowSetupWizardOnFileCreation;
    }

    /// <summary>
    /// Same pattern as LoadAmountDisplayMode: both flags stay false on an unknown mode or an
    /// exception.
    /// </summary>
    private void LoadCategoryDisplayMode()
    {
        try
        {
            var mode = _settingsService.CategoryDisplayMode;
            IsFullPathCategoryMode = mode == Models.CategoryDisplayMode.FullPath;
            IsLeafOnlyCategoryMode = mode == Models.CategoryDisplayMode.LeafOnly;
        }
        catch
        {
            // Ignore errors loading preference
        }
    }

    [RelayCommand]
    private void RunSetupWizard()
    {
        // Only forwards the request; the settings service decides what happens next.
        _settingsService.RequestSetupWizard();
    }

    partial void OnSelectedCurrencyChanged(CurrencyOption? value)
    {
        // A null selection is ignored, so clearing the box leaves the stored currency as it was.
        if (value != null)
        {
            _settingsService.Currency = value.Code;
            if (_userPreferencesService is not null)
            {
                _userPreferencesService.DefaultCurrency = value.Code;
                // The returned task is not awaited, so the hook returns before the save finishes.
                _userPreferencesService.SaveAsync();
            }
        }
    }

    partial void OnSelectedDateFormatChanged(DateFormatOption? value)
    {
        // As with currency, the format goes to both services and null is ignored.
        if (value != null)
        {
            _settingsService.DateFormat = value.Format;
            if (_userPreferencesService is not null)
            {
                _userPreferencesService.DateFormat = value.Format;
                _userPreferencesService.SaveAsync();
            }
        }
    }

    partial void OnIsSundayFirstDayChanged(bool value)
    {
        // Only a true value writes the setting; the false that arrives when the partner is chosen
        // does nothing.
        if (value)
        {
            // Clearing the partner re-enters its hook with false, which returns at once, so the
            // pair does not loop.
            IsMondayFirstDay = false;
            _settingsService.FirstDayOfWeek = DayOfWeek.Sunday;
        }
    }

    partial void OnIsMondayFirstDayChanged(bool value)
    {
        if (value)
        {
            IsSundayFirstDay = false;
            _settingsService.FirstDayOfWeek = DayOfWeek.Monday;
        }
    }

    partial void OnSelectedFiscalYearStartChanged(MonthOption? value)
    {
        if (value != null)
        {
            // Stores the 1-based month number, for example 7 for July.
            _settingsService.FiscalYearStartMonth = value.Number;
        }
    }

    partial void OnSelectedDefaultAccountChanged(AccountOption? value)
    {
        // The (None) placeholder, whose id is Guid.Empty, and a null selection both store null;
        // any other selection stores its account id.
        _settingsService.DefaultAccountId = value?.Id == Guid.Empty ? null : value?.Id;
    }

    partial void OnSelectedDefaultDateRangeChanged(DateRangePresetOption? value)
    {
        // Skipped while loading, so selecting the fallback preset during construction does not
        // overwrite the stored value.
        if (value != null && !_isLoading)
        {
            _settingsService.DefaultDateRangePreset = value.Preset;
        }
    }

    partial void OnLaunchAtStartupChanged(bool value)
    {
        _settingsService.LaunchAtStartup = value;
        // The preference is stored first, then applied through the startup service when one was
        // supplied.
        _startupService?.SetLaunchAtStartup(value);
    }

    partial void OnStartMinimizedChanged(bool value)
    {
        _settingsService.StartMinimized = value;
    }

    partial void OnCheckForUpdatesChanged(bool value)
    {
        _settingsService.AutoCheckUpdates = value;
    }

    partial void OnAutoDownloadUpdatesChanged(bool value)
    {
        _settingsService.AutoDownloadUpdates = value;
    }

    partial void OnSelectedUpdateChannelChanged(UpdateChannelOption? value)
    {
        if (value != null)
        {
            // Stores the channel's Value string, not its display label.
            _settingsService.UpdateChannel = value.Value;
        }
    }

    partial void OnIsDebitCreditModeChanged(bool value)
    {
        if (value)
        {
            // Clearing the partner happens even while loading, so the pair stays exclusive during
            // construction.
            IsSingleAmountMode = false;
            // The setting is written only on user changes; during load it already holds this mode.
            if (!_isLoading)
            {
                _settingsService.AmountDisplayMode = ViewModels.Transactions.AmountDisplayMode.DebitCredit;
            }
        }
    }

    partial void OnIsSingleAmountModeChanged(bool value)
    {
        if (value)
        {
            IsDebitCreditMode = false;
            if (!_isLoading)
            {
                _settingsService.AmountDisplayMode = ViewModels.Transactions.AmountDisplayMode.SingleColumn;
            }
        }
    }

    partial void OnIsFullPathCategoryModeChanged(bool value)
    {
        if (value)
        {
            // Same pattern as the amount pair: clear the partner, and write only when not loading.
            IsLeafOnlyCategoryMode = false;
            if (!_isLoading)
            {
                _settingsService.CategoryDisplayMode = Models.CategoryDisplayMode.FullPath;
            }
        }
    }

    partial void OnIsLeafOnlyCategoryModeChanged(bool value)
    {
        if (value)
        {
            IsFullPathCategoryMode = false;
            if (!_isLoading)
            {
                _settingsService.CategoryDisplayMode = Models.CategoryDisplayMode.LeafOnly;
            }
        }
    }

    partial void OnSelectedLogLevelChanged(LogLevelOption? value)
    {
        if (value != null)
        {
            // A null selection keeps the stored log level.
            _settingsService.MinimumLogLevel = value.Level;
        }
    }

    partial void OnUnlockReconciledTransactionsChanged(bool value)
    {
        // Without the user-preferences service, toggling only changes this property and nothing is
        // saved.
        if (_userPreferencesService is not null)
        {
            _userPreferencesService.UnlockReconciledTransactions = value;
            _userPreferencesService.SaveAsync();
        }
    }

    partial void OnShowSetupWizardOnFileCreationChanged(bool value)
    {
        // Written on every change, including the assignment made during loading.
        _settingsService.ShowSetupWizardOnFileCreation = value;
    }
}
