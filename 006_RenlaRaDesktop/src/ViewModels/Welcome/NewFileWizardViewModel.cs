/*
 * Collects the settings for a new finance data store over several wizard steps, then creates and
 * seeds that store through IFileManagementService. The optional steps are database provider, file
 * location and password, base currency, and default categories. CurrentStep together with
 * ShowProviderStep decides which step is showing, and the Is*Step flags, StepTitle, StepSubtitle
 * and CanGoNext are all computed from those two values, so the ObservableProperty attributes
 * re-raise those names whenever an input changes. NextAsync either moves forward or, on the last
 * step, calls CreateFileAsync. StartBankSetupAsync can create the store early so a nested
 * BankSetupWizardViewModel has somewhere to write, and _fileCreated with _createdSignature then
 * lets Create File finish without creating it again. The owner reads the outcome through
 * WasSuccessful, OnComplete and OnCancel, and must set TopLevel for folder browsing to work.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.Views.Dialogs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Shared.Utilities;

namespace RenlaRa.Desktop.ViewModels.Welcome;

/// <summary>
/// ViewModel for the new file wizard dialog.
/// </summary>
public partial class NewFileWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Used for the file extension, new-path validation, both creation paths and category seeding,
    /// so every store this wizard makes goes through it.
    /// </summary>
    private readonly IFileManagementService _fileManagementService;
    /// <summary>
    /// Receives the new password only when protection is enabled and the password is non-empty, and
    /// always just before the create call in both creation paths.
    /// </summary>
    private readonly IDatabasePasswordProvider _passwordProvider;

    /// <summary>
    /// Zero-based step index, valid from 0 to TotalSteps - 1. With the provider step the order is 0
    /// provider, 1 file location, 2 currency, 3 categories; without it the order is 0 file
    /// location, 1 currency, 2 categories. Every property listed above is derived from this value,
    /// so each one must be re-raised here or the bound views go stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFirstStep))]
    [NotifyPropertyChangedFor(nameof(IsLastStep))]
    [NotifyPropertyChangedFor(nameof(NextButtonText))]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(StepSubtitle))]
    [NotifyPropertyChangedFor(nameof(IsProviderStep))]
    [NotifyPropertyChangedFor(nameof(IsFileLocationStep))]
    [NotifyPropertyChangedFor(nameof(IsCurrencyStep))]
    [NotifyPropertyChangedFor(nameof(IsCategoryStep))]
    private int _currentStep;

    /// <summary>
    /// Total number of steps in the wizard. Dynamic based on whether provider step is shown.
    /// </summary>
    public int TotalSteps => ShowProviderStep ? 4 : 3;

    /// <summary>
    /// The Is*Step flags shift by one when the provider step is present. For example,
    /// IsCurrencyStep is CurrentStep == 2 with ShowProviderStep and CurrentStep == 1 without it, so
    /// code that checks a step should use these flags rather than raw indices.
    /// </summary>
    public bool IsFirstStep => CurrentStep == 0;
    public bool IsLastStep => CurrentStep == TotalSteps - 1;
    public bool IsProviderStep => ShowProviderStep && CurrentStep == 0;
    public bool IsFileLocationStep => CurrentStep == (ShowProviderStep ? 1 : 0);
    public bool IsCurrencyStep => CurrentStep == (ShowProviderStep ? 2 : 1);
    public bool IsCategoryStep => CurrentStep == (ShowProviderStep ? 3 : 2);

    /// <summary>
    /// Uses the same IsLastStep test that NextAsync uses to choose between moving forward and
    /// calling CreateFileAsync, so the label always matches what the button does.
    /// </summary>
    public string NextButtonText => IsLastStep ? "Create File" : "Next";

    /// <summary>
    /// The first arm matches step 0 only when the provider step is shown. Otherwise the value falls
    /// through to the shifted Is*Step guards. Trace: ShowProviderStep false and CurrentStep 0 skips
    /// the first arm, IsFileLocationStep is true, and the result is "File Location". An index with
    /// no matching step yields an empty string.
    /// </summary>
    public string StepTitle => CurrentStep switch
    {
        0 when ShowProviderStep => "Database Provider",
        _ when IsFileLocationStep => "File Location",
        _ when IsCurrencyStep => "Base Currency",
        _ when IsCategoryStep => "Default Categories",
        _ => string.Empty
    };

    /// <summary>
    /// Follows the same arm order as StepTitle, so the title and subtitle always describe the same
    /// step.
    /// </summary>
    public string StepSubtitle => CurrentStep switch
    {
        0 when ShowProviderStep => "Choose where to store your data.",
        _ when IsFileLocationStep => "Choose a name and location for your new data file.",
        _ when IsCurrencyStep => "Select the currency for all transactions in this file.",
        _ when IsCategoryStep => "Choose which categories to include. You can always add more later.",
        _ => string.Empty
    };

    /// <summary>
    /// Each change runs ValidateFilePath through OnFileNameChanged and refreshes FullFilePath and
    /// CanGoNext.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullFilePath))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _fileName = "My Finances";

    /// <summary>
    /// Seeded in the constructor from the settings default and replaced by BrowseFolderAsync. Like
    /// FileName, each change made through the property runs ValidateFilePath.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FullFilePath))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _folderPath = string.Empty;

    /// <summary>
    /// Null while the path is valid; otherwise it holds the message for the first check that failed
    /// in ValidateFilePath.
    /// </summary>
    [ObservableProperty]
    private string? _filePathValidationMessage;

    /// <summary>
    /// Written only by ValidateFilePath. CanGoNext reads it for the file location step, which is
    /// why ValidateFilePath raises CanGoNext itself.
    /// </summary>
    [ObservableProperty]
    private bool _isFilePathValid;

    /// <summary>
    /// Returns an empty string while either part is blank. Otherwise it joins the folder with the
    /// sanitized name plus the service's extension, so the raw FileName never reaches the path. It
    /// is recomputed on every read, and FileName and FolderPath re-raise it when they change.
    /// </summary>
    public string FullFilePath
    {
        get
        {
            if (string.IsNullOrWhiteSpace(FolderPath) || string.IsNullOrWhiteSpace(FileName))
                return string.Empty;

            var sanitized = FileNameHelper.SanitizeFileName(FileName, "");
            // Path.Combine inserts the platform separator between folder and name, so FolderPath
            // may end with or without one.
            return Path.Combine(FolderPath, sanitized + _fileManagementService.FileExtension);
        }
    }

    /// <summary>
    /// Filled once by InitializeCurrencies during construction; nothing in this class adds or
    /// removes entries later.
    /// </summary>
    public ObservableCollection<CurrencyOption> Currencies { get; } = [];

    /// <summary>
    /// Set to null when the custom-currency option is chosen. CanGoNext then requires a non-blank
    /// CustomCurrencyCode instead.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private CurrencyOption? _selectedCurrency;

    /// <summary>
    /// Turned on by SelectCurrency for the option whose code is "OTHER", and turned off by any
    /// other choice.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private bool _showCustomCurrency;

    /// <summary>
    /// Upper-cased only where it is used, in both creation paths and in BuildCreationSignature, so
    /// "eur" and "EUR" produce the same code and the same signature.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _customCurrencyCode = string.Empty;

    /// <summary>
    /// Flat list of every offered category and the source of truth for selection. GroupedCategories
    /// holds the same item objects, so a change made through either view shows up in both.
    /// </summary>
    public ObservableCollection<CategorySelectionItem> AvailableCategories { get; } = [];

    /// <summary>
    /// Rebuilt from AvailableCategories by BuildGroupedCategories and ordered by GetParentOrder.
    /// </summary>
    public ObservableCollection<CategoryGroup> GroupedCategories { get; } = [];

    /// <summary>
    /// Setting this property alone changes no selections; SelectPreset follows it with ApplyPreset.
    /// The default matches the ApplyPreset call in the constructor.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private CategoryPreset _selectedCategoryPreset = CategoryPreset.PersonalSmallBusiness;

    /// <summary>
    /// Kept current by the IsSelected handlers attached in AddCategory and by the explicit
    /// UpdateSelectedCategoryCount calls.
    /// </summary>
    [ObservableProperty]
    private int _selectedCategoryCount;

    // ── Password Protection ──────────────────────────────────────

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(HasPasswordMismatch))]
    [NotifyPropertyChangedFor(nameof(HasPasswordTooShort))]
    private bool _enablePasswordProtection;

    /// <summary>
    /// When protection is on, the file location step needs at least 8 characters here and an exact
    /// match with ConfirmPassword before CanGoNext allows moving on.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(HasPasswordMismatch))]
    [NotifyPropertyChangedFor(nameof(HasPasswordTooShort))]
    private string _newPassword = string.Empty;

    /// <summary>
    /// Only compared against NewPassword. It is never sent to the password provider or to the file
    /// service.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(HasPasswordMismatch))]
    private string _confirmPassword = string.Empty;

    /// <summary>
    /// Passed to CreateFileAsync only when protection is enabled; otherwise null is sent, so a
    /// typed hint is dropped when protection is off.
    /// </summary>
    [ObservableProperty]
    private string _passwordHint = string.Empty;

    /// <summary>
    /// Stays false until both fields hold text, so no mismatch warning appears while only one is
    /// filled. Example: "abcdefgh" against an empty confirmation gives false, and against
    /// "abcdefgX" gives true.
    /// </summary>
    public bool HasPasswordMismatch =>
        EnablePasswordProtection
        && !string.IsNullOrEmpty(NewPassword)
        && !string.IsNullOrEmpty(ConfirmPassword)
        && NewPassword != ConfirmPassword;

    /// <summary>
    /// Empty text is not flagged here, but CanGoNext still blocks it through its own length check.
    /// Example: a 7-character password gives true, and 8 characters gives false.
    /// </summary>
    public bool HasPasswordTooShort =>
        EnablePasswordProtection
        && !string.IsNullOrEmpty(NewPassword)
        && NewPassword.Length < 8;

    // ── Bank Sync ─────────────────────────────────────────────────

    [ObservableProperty]
    private bool _skipBankSync = true;

    /// <summary>
    /// Flipped together with SkipBankSync: starting bank setup sets false/true, while skipping or
    /// cancelling sets true/false.
    /// </summary>
    [ObservableProperty]
    private bool _setupBankConnection;

    /// <summary>
    /// True only while a BankSetupWizardViewModel created by StartBankSetupAsync is showing.
    /// </summary>
    [ObservableProperty]
    private bool _isBankSetupActive;

    /// <summary>
    /// A fresh instance is created on each StartBankSetupAsync run. The completion and cancel
    /// handlers detach their own subscriptions before clearing it.
    /// </summary>
    [ObservableProperty]
    private BankSetupWizardViewModel? _bankSetupWizard;

    /// <summary>
    /// Set only by OnBankSetupCompleted and never reset in this class.
    /// </summary>
    [ObservableProperty]
    private bool _bankSetupCompleted;

    /// <summary>
    /// All three optional services must be present, or StartBankSetupAsync does nothing.
    /// </summary>
    private readonly IBankSyncService? _bankSyncService;
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    private readonly IScopedMediator? _scopedMediator;

    /// <summary>
    /// CanGoNext returns false while this is true, the same as while IsLoading is true.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private bool _isCreating;

    // ── Database Provider Selection ────────────────────────────

    /// <summary>
    /// Gets or sets whether to show the database provider selection step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProviderStep))]
    [NotifyPropertyChangedFor(nameof(IsFileLocationStep))]
    [NotifyPropertyChangedFor(nameof(IsCurrencyStep))]
    [NotifyPropertyChangedFor(nameof(IsCategoryStep))]
    [NotifyPropertyChangedFor(nameof(TotalSteps))]
    private bool _showProviderStep;

    /// <summary>
    /// Gets or sets the selected database provider index (0=SQLite, 1=SQL Server, 2=PostgreSQL).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSqlServerSelected))]
    [NotifyPropertyChangedFor(nameof(IsPostgreSqlSelected))]
    [NotifyPropertyChangedFor(nameof(IsSqliteSelected))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private int _selectedProviderIndex;

    /// <summary>
    /// With SelectedProviderIndex 1, the provider step needs this and SqlDatabaseName to be
    /// non-blank.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _sqlServerName = "localhost";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _sqlDatabaseName = string.Empty;

    /// <summary>
    /// Copied into the connection info together with SqlUsername and SqlPassword whatever its
    /// value. None of these three are part of the creation signature.
    /// </summary>
    [ObservableProperty]
    private bool _sqlUseWindowsAuth = true;

    [ObservableProperty]
    private string _sqlUsername = string.Empty;

    [ObservableProperty]
    private string _sqlPassword = string.Empty;

    /// <summary>
    /// With SelectedProviderIndex 2, the provider step needs this and PgDatabaseName to be
    /// non-blank. PgPort has no check in CanGoNext.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _pgHost = "localhost";

    /// <summary>
    /// Defaults to 5432, the standard PostgreSQL port, and it is part of the creation signature.
    /// </summary>
    [ObservableProperty]
    private int _pgPort = 5432;

    /// <summary>
    /// Also used as the DisplayName passed to CreateDatabaseAsync, so it names the new store.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    private string _pgDatabaseName = string.Empty;

    [ObservableProperty]
    private string _pgUsername = "postgres";

    [ObservableProperty]
    private string _pgPassword = string.Empty;

    /// <summary>
    /// Cleared by SelectProvider and at the start of TestConnectionAsync, then filled with that
    /// method's outcome.
    /// </summary>
    [ObservableProperty]
    private string _connectionTestResult = string.Empty;

    /// <summary>
    /// True only while TestConnectionAsync runs; the finally block resets it even when building the
    /// connection info throws.
    /// </summary>
    [ObservableProperty]
    private bool _isTestingConnection;

    /// <summary>
    /// The index mapping 0 SQLite, 1 SQL Server, 2 PostgreSQL matches the BuildConnectionInfo
    /// switch; any other index selects none of these three.
    /// </summary>
    public bool IsSqlServerSelected => SelectedProviderIndex == 1;
    public bool IsPostgreSqlSelected => SelectedProviderIndex == 2;
    public bool IsSqliteSelected => SelectedProviderIndex == 0;

    /// <summary>
    /// Decides whether Next or Create File may run. Nothing is allowed while loading or creating,
    /// and otherwise each step checks its own inputs.
    /// </summary>
    public bool CanGoNext
    {
        get
        {
            if (IsLoading || IsCreating)
                return false;

            // The provider arm applies only to step 0 when that step is shown; every other step is
            // matched through the shifted Is*Step guards.
            return CurrentStep switch
            {
                // Step 0 with provider: validate provider connection fields
                0 when ShowProviderStep => SelectedProviderIndex switch
                {
                    0 => true, // SQLite — connection is always valid (file created later)
                    1 => !string.IsNullOrWhiteSpace(SqlServerName) && !string.IsNullOrWhiteSpace(SqlDatabaseName),
                    2 => !string.IsNullOrWhiteSpace(PgHost) && !string.IsNullOrWhiteSpace(PgDatabaseName),
                    _ => false
                },
                // File Location step: SQLite requires a file path; others don't
                _ when IsFileLocationStep => (IsSqliteSelected || !ShowProviderStep)
                    ? IsFilePathValid
                        && !string.IsNullOrWhiteSpace(FileName)
                        && !string.IsNullOrWhiteSpace(FolderPath)
                        && (!EnablePasswordProtection || (NewPassword.Length >= 8 && NewPassword == ConfirmPassword))
                    : true, // Server providers skip file location entirely
                _ when IsCurrencyStep => SelectedCurrency != null
                    || ShowCustomCurrency && !string.IsNullOrWhiteSpace(CustomCurrencyCode),
                _ when IsCategoryStep => true, // Always allow, user can skip
                _ => false
            };
        }
    }

    /// <summary>
    /// Becomes true only after a successful creation, or when an earlier creation's signature still
    /// matches; Cancel sets it back to false.
    /// </summary>
    public bool WasSuccessful { get; private set; }
    /// <summary>
    /// Must be set by the hosting view before BrowseFolderAsync can open a picker; while it is
    /// null, browsing silently does nothing.
    /// </summary>
    public TopLevel? TopLevel { get; set; }
    /// <summary>
    /// Invoked with this instance once the store exists, either from CreateFileAsync or from
    /// OnBankSetupCompleted.
    /// </summary>
    public Action<NewFileWizardViewModel>? OnComplete { get; set; }
    public Action? OnCancel { get; set; }

    /// <summary>
    /// Parameterless constructor for design-time support.
    /// </summary>
    public NewFileWizardViewModel() : this(
        new RenlaRa.Desktop.Services.AppSettingsService(
            Microsoft.Extensions.Logging.Abstractions.NullLogger<RenlaRa.Desktop.Services.AppSettingsService>.Instance,
            null),
        new DesignTimeFileManagementService(),
        new DatabasePasswordProvider())
    {
        // This constructor is only used by the XAML designer
    }

    /// <summary>
    /// The three required services are needed for construction. Without the bank services bank
    /// setup is unavailable, and without desktop settings the provider step stays hidden. The call
    /// order below matters: the services are assigned before ValidateFilePath uses the file
    /// service, and categories exist before ApplyPreset selects them.
    /// </summary>
    public NewFileWizardViewModel(
        IAppSettingsService appSettingsService,
        IFileManagementService fileManagementService,
        IDatabasePasswordProvider passwordProvider,
        IBankSyncService? bankSyncService = null,
        IBankConnectionFactory? bankConnectionFactory = null,
        IScopedMediator? scopedMediator = null,
        IDesktopSettingsService? desktopSettingsService = null)
    {
        _fileManagementService = fileManagementService;
        _passwordProvider = passwordProvider;
        _bankSyncService = bankSyncService;
        _bankConnectionFactory = bankConnectionFactory;
        _scopedMediator = scopedMediator;

        // Show provider step only when multi-provider feature is enabled
        _showProviderStep = desktopSettingsService?.FeatureMultiProviderEnabled == true;

        // Initialize folder path from settings. The default is built from the Documents folder,
        // which .NET reports as "" on a system that has none (a Linux home without ~/Documents),
        // leaving just "RenlaRa" - a path relative to wherever the program was started. Such a
        // path is anchored in the user's home folder instead.
        var defaultFolder = appSettingsService.DefaultFilePath;
        // A null or blank default is left as it is, and the null-coalescing below turns null into
        // an empty string, so FolderPath is never null.
        if (!string.IsNullOrWhiteSpace(defaultFolder) && !Path.IsPathRooted(defaultFolder))
        {
            defaultFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), defaultFolder);
        }

        // Assigns the backing field directly, which skips OnFolderPathChanged; that is why
        // ValidateFilePath is called explicitly at the end of the constructor.
        _folderPath = defaultFolder ?? string.Empty;

        // Populate currencies
        InitializeCurrencies();

        // Populate category list with presets
        InitializeCategories();

        // Apply default preset selection
        ApplyPreset(CategoryPreset.PersonalSmallBusiness);

        // Validate initial state
        ValidateFilePath();
    }

    /// <summary>
    /// Creates the store when needed, using the same steps as CreateFileAsync, then opens the
    /// nested bank setup wizard. If creation fails, the error is shown and the wizard is not
    /// opened.
    /// </summary>
    [RelayCommand]
    private async Task StartBankSetupAsync()
    {
        // Silently does nothing unless all three optional bank services were supplied to the
        // constructor.
        if (_bankSyncService != null && _bankConnectionFactory != null && _scopedMediator != null)
        {
            // Create the file first so the wizard has somewhere to save discovered accounts; a file
            // made earlier with other settings does not count.
            if (!_fileCreated || _createdSignature != BuildCreationSignature())
            {
                // Setting IsLoading makes CanGoNext false for the whole creation; the finally
                // block clears it on success, failure and exception alike.
                IsLoading = true;
                ClearError();

                try
                {
                    // Get currency code
                    var currencyCode = ShowCustomCurrency
                        ? CustomCurrencyCode.ToUpperInvariant()
                        : SelectedCurrency?.Code ?? "USD";

                    // Set password if protection is enabled
                    if (EnablePasswordProtection && !string.IsNullOrEmpty(NewPassword))
                        _passwordProvider.SetPassword(NewPassword);

                    // Create the file (SQLite or database provider depending on what was selected)
                    FileOperationResult result;
                    // The same branch rule as CreateFileAsync: a SQLite file whenever SQLite is
                    // selected or the provider step is hidden, otherwise a server database.
                    if (IsSqliteSelected || !ShowProviderStep)
                    {
                        result = await _fileManagementService.CreateFileAsync(
                            FullFilePath,
                            currencyCode,
                            FileName,
                            isPasswordProtected: EnablePasswordProtection,
                            passwordHint: EnablePasswordProtection ? PasswordHint : null);
                    }
                    else
                    {
                        // For server providers the connection's DisplayName, which is the database
                        // name, becomes the name of the new store.
                        var connectionInfo = BuildConnectionInfo();
                        result = await _fileManagementService.CreateDatabaseAsync(
                            connectionInfo, currencyCode, connectionInfo.DisplayName);
                    }

                    // A failed result returns before the wizard is created; the finally block
                    // still resets IsLoading.
                    if (!result.Success)
                    {
                        SetError(result.ErrorMessage ?? "Failed to create file");
                        return;
                    }

                    // Seed initial categories
                    var selectedCategories = GetSelectedCategories()
                        .Select(c => new CategorySeedInfo(c.Name, c.ParentName, c.Type, c.UsageType))
                        .ToList();

                    // The seeding result is discarded, so a seeding failure neither blocks bank
                    // setup nor shows an error.
                    if (selectedCategories.Count > 0)
                        _ = (await _fileManagementService.SeedInitialCategoriesAsync(selectedCategories)).Success; // Non-critical

                    // Records the created state together with the settings signature, so a later
                    // Create File with unchanged settings completes instead of creating the store
                    // again.
                    _fileCreated = true;
                    _createdSignature = BuildCreationSignature();
                }
                catch (Exception ex)
                {
                    // Appends only one level of inner message. Example: outer "X" with inner "Y"
                    // produces "Failed to create file: X (Y)".
                    var errorMessage = ex.Message;
                    if (ex.InnerException is not null)
                        errorMessage += $" ({ex.InnerException.Message})";

                    SetError($"Failed to create file: {errorMessage}");
                    return;
                }
                finally
                {
                    IsLoading = false;
                }
            }

            // Create and activate the bank sync wizard
            BankSetupWizard = new BankSetupWizardViewModel(_bankSyncService, _bankConnectionFactory, _scopedMediator);
            // Both handlers are removed again in OnBankSetupCompleted and OnBankSetupCancelled
            // before the wizard reference is dropped.
            BankSetupWizard.WizardCompleted += OnBankSetupCompleted;
            BankSetupWizard.WizardCancelled += OnBankSetupCancelled;
            // Shows the nested wizard and marks the bank-setup choice, the reverse of what
            // SkipBankSetupNow and OnBankSetupCancelled set.
            IsBankSetupActive = true;
            SkipBankSync = false;
            SetupBankConnection = true;
        }
    }

    /// <summary>
    /// Runs when the nested wizard finishes. It records how many accounts were enabled, tears down
    /// the nested wizard, and completes this wizard when a store already exists.
    /// </summary>
    private void OnBankSetupCompleted(object? sender, EventArgs e)
    {
        // Record discovered account count
        if (BankSetupWizard is not null)
        {
            // Only accounts with EnableSync count, so accounts that were discovered but left
            // disabled are excluded.
            ConnectedAccountCount = BankSetupWizard.DiscoveredAccounts
                .Count(a => a.EnableSync);

            // Handlers are detached before the reference is cleared, so the old wizard no longer
            // calls into this instance.
            BankSetupWizard.WizardCompleted -= OnBankSetupCompleted;
            BankSetupWizard.WizardCancelled -= OnBankSetupCancelled;
        }

        BankSetupCompleted = true;
        IsBankSetupActive = false;
        BankSetupWizard = null;

        // File was already created before wizard started — complete now
        if (_fileCreated)
        {
            // Completes the whole dialog straight away, without the user pressing Create File,
            // because the store was made in StartBankSetupAsync.
            WasSuccessful = true;
            OnComplete?.Invoke(this);
        }
    }

    /// <summary>
    /// Tears down the nested wizard and returns to the normal steps, setting the skip flags back
    /// the way SkipBankSetupNow does.
    /// </summary>
    private void OnBankSetupCancelled(object? sender, EventArgs e)
    {
        if (BankSetupWizard is not null)
        {
            BankSetupWizard.WizardCompleted -= OnBankSetupCompleted;
            BankSetupWizard.WizardCancelled -= OnBankSetupCancelled;
        }

        BankSetupWizard = null;
        IsBankSetupActive = false;
        // Cancelling bank setup leaves any created file in place; _fileCreated stays true, so
        // Create File later just completes unless the file settings have changed since.
        SkipBankSync = true;
        // Leaves _fileCreated and _createdSignature untouched, so a store made for bank setup is
        // still reused by Create File if the settings are unchanged.
        SetupBankConnection = false;
    }

    /// <summary>
    /// Only resets the bank-setup flags and the wizard reference; it creates nothing and does not
    /// call OnComplete.
    /// </summary>
    [RelayCommand]
    private void SkipBankSetupNow()
    {
        // Skip directly to file creation without running the bank setup wizard
        SkipBankSync = true;
        SetupBankConnection = false;
        IsBankSetupActive = false;
        BankSetupWizard = null;
    }

    /// <summary>
    /// Set by OnBankSetupCompleted from the accounts that have EnableSync; it stays 0 when bank
    /// setup is skipped or cancelled.
    /// </summary>
    [ObservableProperty]
    private int _connectedAccountCount;

    /// <summary>
    /// Set by StartBankSetupAsync and CreateFileAsync after a successful create call; nothing in
    /// this class resets it to false.
    /// </summary>
    private bool _fileCreated;

    /// <summary>
    /// Snapshot of BuildCreationSignature taken when StartBankSetupAsync creates the store. The
    /// signature joins the provider index, the full path, the server fields, the upper-cased
    /// currency and the password flag with "|". Example with defaults: 0, the full path, localhost,
    /// an empty name, localhost, 5432, an empty name, USD and False. Password text, usernames and
    /// the authentication choice are not included.
    /// </summary>
    private string? _createdSignature;

    // Categories are left out: they sit beside the bank setup button and can be added later, and a
    // change there must not make Create File try to make the same file again.
    private string BuildCreationSignature() => string.Join("|",
        SelectedProviderIndex, FullFilePath, SqlServerName, SqlDatabaseName, PgHost, PgPort, PgDatabaseName,
        ShowCustomCurrency ? CustomCurrencyCode.ToUpperInvariant() : SelectedCurrency?.Code ?? "USD",
        EnablePasswordProtection);

    /// <summary>
    /// Adds the fixed currencies in display order, then selects USD so the currency step passes
    /// CanGoNext without any user action.
    /// </summary>
    private void InitializeCurrencies()
    {
        // Common currencies (Single Source of Truth: RenlaRa.Domain.Common.Currency)
        foreach (var currency in new[]
        {
            Currency.USD, Currency.EUR, Currency.GBP,
            Currency.CAD, Currency.AUD, Currency.JPY,
            Currency.CHF, Currency.CNY, Currency.INR,
            Currency.MXN
        })
        {
            // Code and symbol come from the Currency values; the display name comes from
            // GetCurrencyName.
            Currencies.Add(new CurrencyOption(currency.Code, GetCurrencyName(currency.Code), currency.Symbol));
        }

        // Default selection is USD
        var defaultCurrency = Currencies.FirstOrDefault(c => c.Code == "USD");
        // Selects USD only if it was added; otherwise SelectedCurrency stays null and the currency
        // step blocks until a choice is made.
        if (defaultCurrency != null)
        {
            SelectedCurrency = defaultCurrency;
            OnPropertyChanged(nameof(SelectedCurrency));
        }
    }

    /// <summary>
    /// Any code without an entry falls back to the code itself, so a new currency still shows a
    /// usable label.
    /// </summary>
    private static string GetCurrencyName(string code) => code switch
    {
        "USD" => "US Dollar",
        "EUR" => "Euro",
        "GBP" => "British Pound",
        "CAD" => "Canadian Dollar",
        "AUD" => "Australian Dollar",
        "JPY" => "Japanese Yen",
        "CHF" => "Swiss Franc",
        "CNY" => "Chinese Yuan",
        "INR" => "Indian Rupee",
        "MXN" => "Mexican Peso",
        "BRL" => "Brazilian Real",
        _ => code
    };

    /// <summary>
    /// CommunityToolkit generates the call to this hook after FileName changes, so every edit
    /// revalidates the path.
    /// </summary>
    partial void OnFileNameChanged(string value) => ValidateFilePath();

    partial void OnFolderPathChanged(string value) => ValidateFilePath();

    /// <summary>
    /// Checks in a fixed order and stops at the first failure: blank name, blank folder, then the
    /// service check on FullFilePath. Because of the first two checks, the service is never asked
    /// about an empty path.
    /// </summary>
    private void ValidateFilePath()
    {
        if (string.IsNullOrWhiteSpace(FileName))
        {
            IsFilePathValid = false;
            FilePathValidationMessage = "Please enter a file name";
            return;
        }

        if (string.IsNullOrWhiteSpace(FolderPath))
        {
            IsFilePathValid = false;
            FilePathValidationMessage = "Please select a folder";
            return;
        }

        // The service decides both validity and whether the file already exists; this class only
        // chooses which message to show.
        var validation = _fileManagementService.ValidateNewFilePath(FullFilePath);

        IsFilePathValid = validation.IsValid;

        if (!validation.IsValid)
        {
            // An existing file gets its own message in preference to the service's ErrorMessage.
            FilePathValidationMessage = validation.FileExists
                ? "A file with this name already exists"
                : validation.ErrorMessage;
        }
        else
        {
            FilePathValidationMessage = null;
        }

        // IsFilePathValid does not notify CanGoNext, so it is raised here so the Next button
        // reflects the new result.
        OnPropertyChanged(nameof(CanGoNext));
    }

    /// <summary>
    /// Lets the user pick one folder through the Avalonia storage provider; cancelling the picker
    /// leaves FolderPath unchanged.
    /// </summary>
    [RelayCommand]
    private async Task BrowseFolderAsync()
    {
        // With no TopLevel there is no storage provider, so the command does nothing.
        if (TopLevel == null)
            return;

        var storage = TopLevel.StorageProvider;
        // Returns quietly on platforms whose storage provider cannot pick folders.
        if (!storage.CanPickFolder)
            return;

        var options = new FolderPickerOpenOptions
        {
            Title = "Select Folder",
            AllowMultiple = false
        };

        // Starts the picker in the current folder only when that folder exists; otherwise the
        // picker uses its own default location.
        if (!string.IsNullOrWhiteSpace(FolderPath) && Directory.Exists(FolderPath))
        {
            options.SuggestedStartLocation = await storage.TryGetFolderFromPathAsync(FolderPath);
        }

        // The picker returns an empty list when the user cancels.
        var result = await storage.OpenFolderPickerAsync(options);

        if (result.Count > 0)
        {
            // Converts the picked folder's file URI to a local path. Setting the property runs
            // OnFolderPathChanged and revalidates.
            FolderPath = result[0].Path.LocalPath;
        }
    }

    /// <summary>
    /// A null argument is ignored. The "OTHER" code switches to a custom code, and any other option
    /// clears the custom code and selects that option.
    /// </summary>
    [RelayCommand]
    private void SelectCurrency(CurrencyOption? currency)
    {
        if (currency == null)
            return;

        // Selecting the custom option clears SelectedCurrency, so CanGoNext then depends only on
        // CustomCurrencyCode.
        if (currency.Code == "OTHER")
        {
            ShowCustomCurrency = true;
            SelectedCurrency = null;
        }
        else
        {
            ShowCustomCurrency = false;
            // Clearing the custom code keeps an old custom value out of later creation and out of
            // the signature.
            CustomCurrencyCode = string.Empty;
            SelectedCurrency = currency;
        }

        // Raised explicitly so the Next button updates immediately after a currency choice.
        OnPropertyChanged(nameof(CanGoNext));
    }

    /// <summary>
    /// Moves back one step, and skips the file location step when a server provider means the store
    /// is not a file.
    /// </summary>
    [RelayCommand]
    private void Back()
    {
        // Nothing happens on the first step, so CurrentStep never goes below 0.
        if (CurrentStep > 0)
        {
            // Trace with the provider step shown and SQL Server selected: from step 2 this lands
            // on 1, which is the file location step, so the check below moves on to 0.
            CurrentStep--;
            // If we landed on FileLocation but the provider skips it, go back further
            if (IsFileLocationStep && !IsSqliteSelected && ShowProviderStep)
                CurrentStep--;
        }
    }

    /// <summary>
    /// Runs only when CanGoNext allows it. The last step creates the store; any other step moves
    /// forward, skipping file location for server providers.
    /// </summary>
    [RelayCommand]
    private async Task NextAsync()
    {
        if (!CanGoNext)
            return;

        // IsLastStep uses TotalSteps, so with the provider step the last step is 3, and without it
        // the last step is 2.
        if (IsLastStep)
        {
            await CreateFileAsync();
        }
        else
        {
            // Trace with the provider step shown and PostgreSQL selected: from step 0 this goes to
            // 1, which is file location, so the check below moves on to step 2, the currency step.
            CurrentStep++;
            // If file location step is skipped for non-SQLite providers, auto-advance
            if (IsFileLocationStep && !IsSqliteSelected && ShowProviderStep)
                CurrentStep++;
        }
    }

    /// <summary>
    /// Creates the store from the current settings, seeds the selected categories and completes the
    /// dialog. On failure it shows the error and leaves the wizard open so the user can change
    /// settings and retry.
    /// </summary>
    private async Task CreateFileAsync()
    {
        // If file was already created during bank setup with the same settings, just complete the wizard
        if (_fileCreated && _createdSignature == BuildCreationSignature())
        {
            // Reuses the store created for bank setup only when the settings signature still
            // matches; otherwise it creates a new store below.
            WasSuccessful = true;
            OnComplete?.Invoke(this);
            return;
        }

        // IsLoading is reset, and CanGoNext raised again, in the finally block, so the buttons
        // come back after failures too.
        IsLoading = true;
        OnPropertyChanged(nameof(CanGoNext)); // Hide Back/Next immediately
        ClearError();

        // Yield to the dispatcher so Avalonia processes the visual tree updates (hiding
        // Back/Next, showing the loading spinner) before we start the actual work.
        await Task.Yield();

        // Any exception from the password provider, the file service or BuildConnectionInfo is
        // caught below and shown as an error instead of escaping the command.
        try
        {
            // Get currency code
            var currencyCode = ShowCustomCurrency
                ? CustomCurrencyCode.ToUpperInvariant()
                : SelectedCurrency?.Code ?? "USD";

            // Set password if protection is enabled
            if (EnablePasswordProtection && !string.IsNullOrEmpty(NewPassword))
                _passwordProvider.SetPassword(NewPassword);

            FileOperationResult result;

            // The same branch rule as StartBankSetupAsync: a SQLite file whenever SQLite is chosen
            // or the provider step is hidden, otherwise a server database.
            if (IsSqliteSelected || !ShowProviderStep)
            {
                // Create SQLite file via file management service
                result = await _fileManagementService.CreateFileAsync(
                    FullFilePath,
                    currencyCode,
                    FileName,
                    isPasswordProtected: EnablePasswordProtection,
                    passwordHint: EnablePasswordProtection ? PasswordHint : null);
            }
            else
            {
                // Create database on SQL Server or PostgreSQL
                var connectionInfo = BuildConnectionInfo();
                // For server providers the database name, carried as the connection's DisplayName,
                // becomes the name of the new store.
                result = await _fileManagementService.CreateDatabaseAsync(
                    connectionInfo,
                    currencyCode,
                    connectionInfo.DisplayName);
            }

            // Categories are seeded only after a successful create call, so seeding always targets
            // the store just created.
            if (result.Success)
            {
                // Seed initial categories after schema/migration setup completes
                var selectedCategories = GetSelectedCategories()
                    .Select(c => new CategorySeedInfo(c.Name, c.ParentName, c.Type, c.UsageType))
                    .ToList();

                // The seeding result is discarded; a seeding failure does not stop the dialog from
                // completing.
                if (selectedCategories.Count > 0)
                    _ = (await _fileManagementService.SeedInitialCategoriesAsync(selectedCategories)).Success; // Non-critical

                // Marks the store as created before the callback runs, so code that reacts to
                // OnComplete sees a completed state.
                _fileCreated = true;
                WasSuccessful = true;
                OnComplete?.Invoke(this);
            }
            else
            {
                // A failed result with no message gets a generic one; the wizard stays open.
                SetError(result.ErrorMessage ?? "Failed to create file");
            }
        }
        catch (Exception ex)
        {
            // Adds only the first inner exception's message. Example: outer "X" with inner "Y"
            // produces "Failed to create file: X (Y)".
            var errorMessage = ex.Message;
            if (ex.InnerException is not null)
                errorMessage += $" ({ex.InnerException.Message})";

            SetError($"Failed to create file: {errorMessage}");
        }
        finally
        {
            // Runs on every path, so the Back and Next buttons become usable again after an error.
            IsLoading = false;
            OnPropertyChanged(nameof(CanGoNext));
        }
    }

    /// <summary>
    /// The index arrives as text from the view. Text that is not a number is ignored, while a
    /// numeric value is stored as it is and clears any old test result.
    /// </summary>
    [RelayCommand]
    private void SelectProvider(string indexStr)
    {
        if (int.TryParse(indexStr, out var index))
        {
            // A number outside 0 to 2 is stored as well. CanGoNext then returns false on the
            // provider step, and BuildConnectionInfo would throw.
            SelectedProviderIndex = index;
            ConnectionTestResult = string.Empty;
        }
    }

    /// <summary>
    /// Only checks that a connection description can be built; no connection is opened. The
    /// outcome, success or the exception message, is shown in ConnectionTestResult.
    /// </summary>
    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        IsTestingConnection = true;
        ConnectionTestResult = string.Empty;

        try
        {
            // Throws InvalidOperationException for an unknown provider index; the catch below
            // turns that into an "Invalid configuration" message.
            var connectionInfo = BuildConnectionInfo();

            // Its return value is not used; the call matters only for whether it throws.
            connectionInfo.BuildConnectionIdentifier();
            ConnectionTestResult = $"Configuration valid: {connectionInfo.DisplaySubtitle}";
        }
        catch (Exception ex)
        {
            ConnectionTestResult = $"Invalid configuration: {ex.Message}";
        }
        finally
        {
            IsTestingConnection = false;
        }

        // All the work above is synchronous; this await only completes the Task the command
        // expects.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Maps the selected provider index and its input fields to a DatabaseConnectionInfo. It is
    /// shared by the test command and by both server-creation paths. Each index copies only its own
    /// provider's fields, and DisplayName is the file name for SQLite and the database name for the
    /// servers.
    /// </summary>
    private DatabaseConnectionInfo BuildConnectionInfo()
    {
        return SelectedProviderIndex switch
        {
            0 => new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.Sqlite,
                FilePath = FullFilePath,
                DisplayName = FileName
            },
            1 => new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.SqlServer,
                Server = SqlServerName,
                DatabaseName = SqlDatabaseName,
                UseWindowsAuth = SqlUseWindowsAuth,
                Username = SqlUsername,
                Password = SqlPassword,
                DisplayName = SqlDatabaseName
            },
            2 => new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.PostgreSql,
                Host = PgHost,
                Port = PgPort,
                DatabaseName = PgDatabaseName,
                Username = PgUsername,
                Password = PgPassword,
                DisplayName = PgDatabaseName
            },
            _ => throw new InvalidOperationException("Unknown provider")
        };
    }

    /// <summary>
    /// Marks the wizard as not successful and tells the owner. A store already created for bank
    /// setup is left in place.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        WasSuccessful = false;
        OnCancel?.Invoke();
    }

    // ========================================================================
    // Category Type Methods
    // ========================================================================

    [RelayCommand]
    private void SelectPreset(CategoryPreset preset)
    {
        // The preset is stored first and then applied, so the selected preset and the checked
        // categories agree.
        SelectedCategoryPreset = preset;
        ApplyPreset(preset);
    }

    /// <summary>
    /// Builds the full category catalogue. Each call adds a parent, a name, the presets the
    /// category belongs to as combined flags, and an optional type and usage; type defaults to
    /// Expense and usage to Either. Clearing first means that running it again does not duplicate
    /// AvailableCategories.
    /// </summary>
    private void InitializeCategories()
    {
        AvailableCategories.Clear();

        // ── INCOME ──────────────────────────────────────────────
        AddCategory("Income", "Salary & Wages",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Personal);
        AddCategory("Income", "Self-Employment",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Business);
        AddCategory("Income", "Freelance/Consulting",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Business Revenue",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Business);
        AddCategory("Income", "Investment Income",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Dividends",
            CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Interest Income",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Rental Income",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Refunds & Reimbursements",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);
        AddCategory("Income", "Other Income",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Income, CategoryUsageType.Either);

        // ── HOUSING ─────────────────────────────────────────────
        AddCategory("Housing", "Mortgage/Rent",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Property Tax",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Home Insurance",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Electric",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Gas (Utility)",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Water & Sewer",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Internet",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Phone",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Home Maintenance",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Housing", "Home Improvement",
            CategoryPreset.Comprehensive);
        AddCategory("Housing", "Lawn & Garden",
            CategoryPreset.Comprehensive);
        AddCategory("Housing", "HOA Fees",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);

        // ── TRANSPORTATION ──────────────────────────────────────
        AddCategory("Transportation", "Gas & Fuel",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Auto Insurance",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Auto Maintenance",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Auto Repairs",
            CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Parking",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Tolls",
            CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Public Transit",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Rideshare/Taxi",
            CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Auto Loan/Lease",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Transportation", "Vehicle Registration",
            CategoryPreset.Comprehensive);

        // ── FOOD & DINING ───────────────────────────────────────
        AddCategory("Food & Dining", "Groceries",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Food & Dining", "Restaurants",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Food & Dining", "Fast Food",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Food & Dining", "Coffee & Cafes",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Food & Dining", "Alcohol & Bars",
            CategoryPreset.Comprehensive);
        AddCategory("Food & Dining", "Food Delivery",
            CategoryPreset.Comprehensive);

        // ── HEALTHCARE ──────────────────────────────────────────
        AddCategory("Healthcare", "Health Insurance",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Healthcare", "Medical",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Healthcare", "Dental",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Healthcare", "Vision",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Healthcare", "Pharmacy",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Healthcare", "Fitness & Gym",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);

        // ── PERSONAL CARE ───────────────────────────────────────
        AddCategory("Personal Care", "Haircuts & Salon",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Personal Care", "Clothing",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Personal Care", "Laundry & Dry Cleaning",
            CategoryPreset.Comprehensive);

        // ── ENTERTAINMENT ───────────────────────────────────────
        AddCategory("Entertainment", "Streaming Services",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Movies & Shows",
            CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Music",
            CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Games & Apps",
            CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Sports & Recreation",
            CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Hobbies",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Entertainment", "Books & Magazines",
            CategoryPreset.Comprehensive);

        // ── SHOPPING ────────────────────────────────────────────
        AddCategory("Shopping", "Electronics",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Shopping", "Home Goods",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Shopping", "Furniture",
            CategoryPreset.Comprehensive);
        AddCategory("Shopping", "General Merchandise",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);

        // ── TRAVEL ──────────────────────────────────────────────
        AddCategory("Travel", "Airfare",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Travel", "Hotels & Lodging",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Travel", "Rental Cars",
            CategoryPreset.Comprehensive);
        AddCategory("Travel", "Travel Meals",
            CategoryPreset.Comprehensive);
        AddCategory("Travel", "Travel Other",
            CategoryPreset.Comprehensive);

        // ── EDUCATION ───────────────────────────────────────────
        AddCategory("Education", "Tuition",
            CategoryPreset.Comprehensive);
        AddCategory("Education", "Books & Supplies",
            CategoryPreset.Comprehensive);
        AddCategory("Education", "Training & Courses",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Education", "Professional Development",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);

        // ── FINANCIAL ───────────────────────────────────────────
        AddCategory("Financial", "Bank Fees",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Financial", "ATM Fees",
            CategoryPreset.Comprehensive);
        AddCategory("Financial", "Credit Card Interest",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Financial", "Late Fees",
            CategoryPreset.Comprehensive);
        AddCategory("Financial", "Investment Fees",
            CategoryPreset.Comprehensive);

        // ── GIFTS & DONATIONS ──────────────────────────────────
        AddCategory("Gifts & Donations", "Charitable Donations",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Gifts & Donations", "Gifts Given",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Gifts & Donations", "Religious Donations",
            CategoryPreset.Comprehensive);

        // ── CHILDREN ────────────────────────────────────────────
        AddCategory("Children", "Childcare",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Children", "Child Activities",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Children", "School Expenses",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);

        // ── PETS ────────────────────────────────────────────────
        AddCategory("Pets", "Pet Food",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Pets", "Vet & Medical",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);
        AddCategory("Pets", "Pet Supplies",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Personal);

        // ── PROFESSIONAL SERVICES ───────────────────────────────
        AddCategory("Professional Services", "Legal Services",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Either);
        AddCategory("Professional Services", "Accounting",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Either);
        AddCategory("Professional Services", "Consulting",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Professional Services", "Contract Labor",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);

        // ── OFFICE & SUPPLIES ───────────────────────────────────
        AddCategory("Office & Supplies", "Office Supplies",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Office & Supplies", "Software & Subscriptions",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Office & Supplies", "Equipment",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Office & Supplies", "Postage & Shipping",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Office & Supplies", "Printing",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);

        // ── MARKETING & SALES ───────────────────────────────────
        AddCategory("Marketing & Sales", "Advertising",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Marketing & Sales", "Marketing",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Marketing & Sales", "Website & Hosting",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);

        // ── BUSINESS INSURANCE ──────────────────────────────────
        AddCategory("Business Insurance", "General Liability",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);
        AddCategory("Business Insurance", "Professional Liability",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);

        // ── TAXES ───────────────────────────────────────────────
        AddCategory("Taxes", "Federal Tax",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Taxes", "State Tax",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Taxes", "Local Tax",
            CategoryPreset.Comprehensive);
        AddCategory("Taxes", "Estimated Tax Payments",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Either);
        AddCategory("Taxes", "Payroll Tax",
            CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Business);

        // ── MISCELLANEOUS ───────────────────────────────────────
        AddCategory("Miscellaneous", "Uncategorized",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Miscellaneous", "Other Expense",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive);
        AddCategory("Miscellaneous", "Cash & ATM",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Expense, CategoryUsageType.Either);

        // ── TRANSFERS ───────────────────────────────────────────
        AddCategory("Transfers", "Transfer Between Accounts",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Transfer, CategoryUsageType.Either);
        AddCategory("Transfers", "Credit Card Payment",
            CategoryPreset.Minimum | CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Transfer, CategoryUsageType.Either);
        AddCategory("Transfers", "Loan Payment",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Transfer, CategoryUsageType.Either);
        AddCategory("Transfers", "Savings Transfer",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Transfer, CategoryUsageType.Either);

        // ── COST OF GOODS SOLD ──────────────────────────────────
        AddCategory("Cost of Goods Sold", "Materials & Supplies",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.CostOfGoodsSold, CategoryUsageType.Business);
        AddCategory("Cost of Goods Sold", "Shipping & Delivery Costs",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.CostOfGoodsSold, CategoryUsageType.Business);
        AddCategory("Cost of Goods Sold", "Subcontractor Costs",
            CategoryPreset.Comprehensive,
            CategoryType.CostOfGoodsSold, CategoryUsageType.Business);

        // ── OTHER INCOME & EXPENSES ─────────────────────────────
        AddCategory("Other Income", "Interest Income (Non-operating)",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.OtherIncome, CategoryUsageType.Either);
        AddCategory("Other Income", "Dividend Income",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.OtherIncome, CategoryUsageType.Either);
        AddCategory("Other Income", "Rental Income (Non-operating)",
            CategoryPreset.Comprehensive,
            CategoryType.OtherIncome, CategoryUsageType.Either);
        // This parent is "Other Expense", which differs from "Miscellaneous: Other Expense"; the
        // two entries are told apart by their FullPath.
        AddCategory("Other Expense", "Bank Service Charges",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.OtherExpense, CategoryUsageType.Either);
        AddCategory("Other Expense", "Interest Expense",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.OtherExpense, CategoryUsageType.Either);
        AddCategory("Other Expense", "Depreciation",
            CategoryPreset.Comprehensive,
            CategoryType.OtherExpense, CategoryUsageType.Business);
        AddCategory("Other Expense", "Penalties & Late Fees",
            CategoryPreset.Comprehensive,
            CategoryType.OtherExpense, CategoryUsageType.Either);

        // ── ASSETS ──────────────────────────────────────────────
        AddCategory("Assets", "Accounts Receivable",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Asset, CategoryUsageType.Business);
        AddCategory("Assets", "Undeposited Funds",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Asset, CategoryUsageType.Either);
        AddCategory("Assets", "Escrow",
            CategoryPreset.Comprehensive,
            CategoryType.Asset, CategoryUsageType.Either);
        AddCategory("Assets", "Security Deposits",
            CategoryPreset.Comprehensive,
            CategoryType.Asset, CategoryUsageType.Either);

        // ── LIABILITIES ─────────────────────────────────────────
        AddCategory("Liabilities", "Accounts Payable",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Liability, CategoryUsageType.Business);
        AddCategory("Liabilities", "Payroll Liabilities",
            CategoryPreset.Comprehensive,
            CategoryType.Liability, CategoryUsageType.Business);
        AddCategory("Liabilities", "Sales Tax Payable",
            CategoryPreset.Comprehensive,
            CategoryType.Liability, CategoryUsageType.Business);
        AddCategory("Liabilities", "Loans Payable",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Liability, CategoryUsageType.Either);

        // ── EQUITY ──────────────────────────────────────────────
        AddCategory("Equity", "Owner's Equity",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Equity, CategoryUsageType.Either);
        AddCategory("Equity", "Owner's Draw",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Equity, CategoryUsageType.Business);
        AddCategory("Equity", "Retained Earnings",
            CategoryPreset.Comprehensive,
            CategoryType.Equity, CategoryUsageType.Business);
        AddCategory("Equity", "Opening Balance Equity",
            CategoryPreset.PersonalSmallBusiness | CategoryPreset.Comprehensive,
            CategoryType.Equity, CategoryUsageType.Either);

        // Grouping runs only after every item exists, so each group holds its complete list of
        // categories.
        BuildGroupedCategories();
        // Sets the initial count; it stays 0 until ApplyPreset runs in the constructor.
        UpdateSelectedCategoryCount();
    }

    /// <summary>
    /// Rebuilds the grouped view from scratch. Inside each group, items keep the order they were
    /// added in, and the groups themselves are ordered by GetParentOrder.
    /// </summary>
    private void BuildGroupedCategories()
    {
        GroupedCategories.Clear();
        // GroupBy keeps the order in which parents first appear, and OrderBy is a stable sort, so
        // parents with the same rank keep their insertion order. That includes unknown parents,
        // which all rank 99.
        var groups = AvailableCategories.GroupBy(c => c.ParentName).OrderBy(g => GetParentOrder(g.Key));
        foreach (var group in groups)
        {
            // The new collection holds the same item objects as AvailableCategories, so changing a
            // selection in a group also changes the flat list.
            GroupedCategories.Add(new CategoryGroup
            {
                ParentName = group.Key,
                Categories = new ObservableCollection<CategorySelectionItem>(group)
            });
        }
    }

    /// <summary>
    /// Sets the display order of parents independently of the order they are added. For example,
    /// "Cost of Goods Sold" is added near the end but ranks 1 and appears right after "Income".
    /// Parents not listed here get 99 and go last.
    /// </summary>
    private static int GetParentOrder(string parentName) => parentName switch
    {
        "Income" => 0,
        "Cost of Goods Sold" => 1,
        "Housing" => 2,
        "Transportation" => 3,
        "Food & Dining" => 4,
        "Healthcare" => 5,
        "Personal Care" => 6,
        "Entertainment" => 7,
        "Shopping" => 8,
        "Travel" => 9,
        "Education" => 10,
        "Financial" => 11,
        "Gifts & Donations" => 12,
        "Children" => 13,
        "Pets" => 14,
        "Professional Services" => 15,
        "Office & Supplies" => 16,
        "Marketing & Sales" => 17,
        "Business Insurance" => 18,
        "Taxes" => 19,
        "Miscellaneous" => 20,
        "Other Income" => 21,
        "Other Expense" => 22,
        "Transfers" => 23,
        "Assets" => 24,
        "Liabilities" => 25,
        "Equity" => 26,
        _ => 99
    };

    /// <summary>
    /// Creates one selectable item and attaches a handler that keeps SelectedCategoryCount current
    /// whenever its IsSelected changes.
    /// </summary>
    private void AddCategory(string parentName, string name, CategoryPreset includedInPresets, CategoryType type = CategoryType.Expense, CategoryUsageType usageType = CategoryUsageType.Either)
    {
        // FullPath joins parent and name with ": ". For example, "Housing" and "Electric" give
        // "Housing: Electric".
        var item = new CategorySelectionItem
        {
            ParentName = parentName,
            Name = name,
            FullPath = $"{parentName}: {name}",
            IncludedInPresets = includedInPresets,
            Type = type,
            UsageType = usageType
        };
        // The lambda captures this view model, so each item keeps the count up to date for as long
        // as the item exists.
        item.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(CategorySelectionItem.IsSelected))
                UpdateSelectedCategoryCount();
        };
        // Items are added to the flat list only; GroupedCategories is built from it later.
        AvailableCategories.Add(item);
    }

    /// <summary>
    /// Replaces every selection with the preset's membership. A category is selected when its flags
    /// contain all bits of the preset. Example: with Minimum, "Dividends", which is flagged
    /// Comprehensive only, is cleared, while "Salary &amp; Wages" stays selected. The None preset
    /// is handled separately and clears all selections instead of relying on a HasFlag test.
    /// </summary>
    private void ApplyPreset(CategoryPreset preset)
    {
        foreach (var category in AvailableCategories)
        {
            if (preset == CategoryPreset.None)
            {
                category.IsSelected = false;
            }
            else
            {
                category.IsSelected = category.IncludedInPresets.HasFlag(preset);
            }
        }
        // Each IsSelected change has already updated the count through its handler; this call
        // makes sure the count and CanGoNext are refreshed even when no selection changed.
        UpdateSelectedCategoryCount();
    }

    private void UpdateSelectedCategoryCount()
    {
        // Counts across the flat list, so the number covers every group.
        SelectedCategoryCount = AvailableCategories.Count(c => c.IsSelected);
        // The category step always allows moving on, but CanGoNext is raised so the bound buttons
        // re-read it after each change.
        OnPropertyChanged(nameof(CanGoNext));
    }

    /// <summary>
    /// Gets the list of selected categories.
    /// </summary>
    public IEnumerable<CategorySelectionItem> GetSelectedCategories()
    {
        // The result is evaluated lazily, so it reflects the selections at enumeration time; both
        // creation paths enumerate it right after the store is created.
        return AvailableCategories.Where(c => c.IsSelected);
    }
}
