/*
 * Runs a dialog that copies a SQLite database file into a new SQL Server or PostgreSQL database.
 * The user either picks a source file or has one supplied through SetSourceFile, then chooses a
 * target provider and connection settings. An optional connection test can run before the
 * migration, which reports progress through bound properties. Computed flags such as CanMigrate,
 * ShowForm and the result visibility properties are refreshed by NotifyPropertyChangedFor
 * attributes and the two partial change handlers, so the view moves between form, progress and
 * result states. After a successful run, FinishAsync opens the new database through the file
 * management service before invoking the host's close callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Migration;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Migration;

public partial class MigrateDatabaseViewModel : ViewModelBase
{
    /// <summary>
    /// Null when the instance is built through the parameterless constructor.
    /// </summary>
    private readonly IDatabaseMigrationService? _migrationService;
    private readonly IFileManagementService? _fileManagementService;
    /// <summary>
    /// Only read in the constructor, to prefill the settings passphrase.
    /// </summary>
    private readonly IDatabasePasswordProvider? _passwordProvider;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private string _sourceFilePath = string.Empty;

    /// <summary>
    /// Any value other than 1 makes IsSqlServerTarget false, so CanMigrate, TestConnectionAsync and
    /// BuildTargetConnectionInfo all treat it as a PostgreSQL target, including index 0.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSqlServerTarget))]
    [NotifyPropertyChangedFor(nameof(IsPostgreSqlTarget))]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private int _targetProviderIndex = 1; // 0 = SQLite, 1 = SQL Server, 2 = PostgreSQL

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private string _targetServerName = "localhost";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private string _targetDatabaseName = string.Empty;

    /// <summary>
    /// The authentication and credential fields carry no NotifyPropertyChangedFor because
    /// CanMigrate does not read them.
    /// </summary>
    [ObservableProperty]
    private bool _targetUseWindowsAuth = true;

    [ObservableProperty]
    private string _targetUsername = string.Empty;

    [ObservableProperty]
    private string _targetPassword = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private string _targetPgHost = "localhost";

    /// <summary>
    /// Passed to the target unchecked; CanMigrate only validates the PostgreSQL host and database
    /// name.
    /// </summary>
    [ObservableProperty]
    private int _targetPgPort = 5432;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMigrate))]
    private string _targetPgDatabaseName = string.Empty;

    [ObservableProperty]
    private string _targetPgUsername = "postgres";

    [ObservableProperty]
    private string _targetPgPassword = string.Empty;

    /// <summary>
    /// Forwarded to the migration service only when non-empty, and must then equal the confirmation
    /// field or MigrateAsync stops before starting.
    /// </summary>
    [ObservableProperty]
    private string _settingsPassphrase = string.Empty;

    [ObservableProperty]
    private string _settingsPassphraseConfirm = string.Empty;

    [ObservableProperty]
    private bool _revealSettingsPassphrase;

    /// <summary>
    /// Set by SetSourceFile and never cleared in this class.
    /// </summary>
    [ObservableProperty]
    private bool _isSourceLocked;

    [ObservableProperty]
    private bool _isMigrating;

    /// <summary>
    /// A null or whitespace status hides both the success and error indicators, whatever
    /// TestConnectionOk holds.
    /// </summary>
    public bool ShowTestStatus => !string.IsNullOrWhiteSpace(TestConnectionStatus);
    public bool TestStatusIsSuccess => ShowTestStatus && TestConnectionOk;
    public bool TestStatusIsError => ShowTestStatus && !TestConnectionOk;

    /// <summary>
    /// Hides the form both while a migration runs and once one has completed.
    /// </summary>
    public bool ShowForm => !IsMigrating && !MigrationComplete;
    public bool IsSqlServerTarget => TargetProviderIndex == 1;
    public bool IsPostgreSqlTarget => TargetProviderIndex == 2;

    [ObservableProperty]
    private double _progressPercent;

    [ObservableProperty]
    private string _progressText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowResultMessage))]
    [NotifyPropertyChangedFor(nameof(ResultIsError))]
    private string? _resultMessage;

    /// <summary>
    /// Set to true only on a successful migration, so after a failure the form stays visible and
    /// the user can edit settings and retry.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOkButton))]
    [NotifyPropertyChangedFor(nameof(ShowCloseAfterFailure))]
    [NotifyPropertyChangedFor(nameof(ShowEditButtons))]
    [NotifyPropertyChangedFor(nameof(ShowForm))]
    private bool _migrationComplete;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ResultIsSuccess))]
    [NotifyPropertyChangedFor(nameof(ResultIsError))]
    [NotifyPropertyChangedFor(nameof(ShowOkButton))]
    [NotifyPropertyChangedFor(nameof(ShowCloseAfterFailure))]
    private bool _migrationSucceeded;

    /// <summary>
    /// ResultIsSuccess does not require a message, while ResultIsError does, so an empty message
    /// never shows as an error.
    /// </summary>
    public bool ShowResultMessage => !string.IsNullOrWhiteSpace(ResultMessage);
    public bool ResultIsSuccess => MigrationSucceeded;
    public bool ResultIsError => ShowResultMessage && !MigrationSucceeded;
    public bool ShowOkButton => MigrationComplete && MigrationSucceeded;
    public bool ShowCloseAfterFailure => MigrationComplete && !MigrationSucceeded;
    public bool ShowEditButtons => !MigrationComplete;

    [ObservableProperty]
    private bool _isTestingConnection;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTestStatus))]
    [NotifyPropertyChangedFor(nameof(TestStatusIsSuccess))]
    [NotifyPropertyChangedFor(nameof(TestStatusIsError))]
    private string? _testConnectionStatus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TestStatusIsSuccess))]
    [NotifyPropertyChangedFor(nameof(TestStatusIsError))]
    private bool _testConnectionOk;

    /// <summary>
    /// Cleared at the start of each run and set only after success; FinishAsync uses it to decide
    /// whether to open a database.
    /// </summary>
    private DatabaseConnectionInfo? _migratedTarget;

    /// <summary>
    /// File.Exists is checked on every read, but the view only re-reads CanMigrate when one of the
    /// listed properties changes. Example: a SQL Server target with server "localhost" and an empty
    /// database name yields false.
    /// </summary>
    public bool CanMigrate =>
        !IsMigrating && !IsTestingConnection &&
        !string.IsNullOrWhiteSpace(SourceFilePath) && System.IO.File.Exists(SourceFilePath) &&
        (IsSqlServerTarget
            ? !string.IsNullOrWhiteSpace(TargetServerName) && !string.IsNullOrWhiteSpace(TargetDatabaseName)
            : !string.IsNullOrWhiteSpace(TargetPgHost) && !string.IsNullOrWhiteSpace(TargetPgDatabaseName));

    public bool CanTestConnection => !IsMigrating && !IsTestingConnection;

    /// <summary>
    /// Supplies the storage provider for the file picker; browsing does nothing while it is null.
    /// </summary>
    public TopLevel? TopLevel { get; set; }
    public Action? OnClose { get; set; }
    /// <summary>
    /// Receives the connection identifier of the newly opened target database.
    /// </summary>
    public Action<string>? OnDatabaseOpened { get; set; }

    public MigrateDatabaseViewModel(IDatabaseMigrationService? migrationService, IFileManagementService? fileManagementService = null, IDatabasePasswordProvider? passwordProvider = null)
    {
        _migrationService = migrationService;
        _fileManagementService = fileManagementService;
        _passwordProvider = passwordProvider;

        // If the opened database is encrypted, fill the settings passphrase with the working
        // password so the migrated target database is encrypted with the same password.
        if (_passwordProvider?.HasPassword == true && !string.IsNullOrEmpty(_passwordProvider.CurrentPassword))
        {
            // Assigns the backing fields directly, so no change notifications are raised during
            // construction.
            _settingsPassphrase = _passwordProvider.CurrentPassword!;
            _settingsPassphraseConfirm = _passwordProvider.CurrentPassword!;
        }
    }

    /// <summary>
    /// Leaves all three services null.
    /// </summary>
    public MigrateDatabaseViewModel() : this(null) { }

    /// <summary>
    /// IsMigrating has no NotifyPropertyChangedFor attributes, so this handler raises the
    /// notifications for the properties that depend on it.
    /// </summary>
    partial void OnIsMigratingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanMigrate));
        OnPropertyChanged(nameof(CanTestConnection));
        OnPropertyChanged(nameof(ShowForm));
    }

    partial void OnIsTestingConnectionChanged(bool value)
    {
        OnPropertyChanged(nameof(CanMigrate));
        OnPropertyChanged(nameof(CanTestConnection));
    }

    /// <summary>
    /// Does not check that the file exists; CanMigrate does that whenever it is read.
    /// </summary>
    public void SetSourceFile(string filePath)
    {
        SourceFilePath = filePath;
        IsSourceLocked = true;
    }

    [RelayCommand]
    private async Task BrowseSourceFileAsync()
    {
        if (TopLevel == null) return;

        var storageProvider = TopLevel.StorageProvider;
        if (!storageProvider.CanOpen) return;

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select SQLite Database to Migrate",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("OtterLedger Files")
                {
                    Patterns = new[] { "*.oledger", "*.db" }
                },
                new FilePickerFileType("All Files")
                {
                    Patterns = new[] { "*.*" }
                }
            }
        });

        // An empty result means the picker was cancelled, and the current path is kept.
        if (files.Count > 0)
        {
            SourceFilePath = files[0].Path.LocalPath;
        }
    }

    /// <summary>
    /// The index arrives as a string command parameter. Non-numeric text is ignored, and there is
    /// no range check, so "5" is stored and then treated as PostgreSQL.
    /// </summary>
    [RelayCommand]
    private void SelectTargetProvider(string indexStr)
    {
        if (int.TryParse(indexStr, out var index))
        {
            TargetProviderIndex = index;
        }
    }

    [RelayCommand]
    private async Task MigrateAsync()
    {
        // Repeats the enable check, since the command itself has no CanExecute guard.
        if (!CanMigrate) return;

        // An empty passphrase skips the confirmation check. A mismatch reports an error without
        // entering the migrating state.
        if (!string.IsNullOrEmpty(SettingsPassphrase) && SettingsPassphrase != SettingsPassphraseConfirm)
        {
            MigrationSucceeded = false;
            ResultMessage = "Settings passphrase entries do not match.";
            return;
        }

        // Setting IsMigrating first hides the form and disables both commands before the earlier
        // result state is reset.
        IsMigrating = true;
        MigrationComplete = false;
        MigrationSucceeded = false;
        _migratedTarget = null;
        ResultMessage = null;
        ProgressPercent = 0;
        ProgressText = "Starting migration...";

        try
        {
            var source = new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.Sqlite,
                FilePath = SourceFilePath,
                DisplayName = System.IO.Path.GetFileNameWithoutExtension(SourceFilePath)
            };

            var target = BuildTargetConnectionInfo();

            // Progress<T> captures the synchronization context it is created on, so when the
            // command runs on the UI thread its callbacks update the bound properties there.
            var progress = new Progress<MigrationProgress>(p =>
            {
                ProgressPercent = p.PercentComplete;
                ProgressText = p.CurrentTable;
            });

            // No cancellation token is offered, and an empty passphrase is passed as null.
            var result = await _migrationService!.MigrateAsync(
                source,
                target,
                progress,
                CancellationToken.None,
                string.IsNullOrEmpty(SettingsPassphrase) ? null : SettingsPassphrase);

            if (result.Success)
            {
                _migratedTarget = target;
                MigrationSucceeded = true;
                MigrationComplete = true;
                // Example: 12345 rows in 12.46 seconds gives "12,345 rows migrated in 12.5s", with
                // the thousands separator depending on the current culture.
                ResultMessage = $"Migration successful! {result.TotalRowsMigrated:N0} rows migrated in {result.Duration.TotalSeconds:F1}s. Click OK to open the new database.";
            }
            else
            {
                // MigrationComplete stays false here, so the form reappears with the error shown
                // below it.
                MigrationSucceeded = false;
                ResultMessage = string.IsNullOrWhiteSpace(result.ErrorMessage) ? "Migration failed." : result.ErrorMessage;
            }
        }
        catch (Exception ex)
        {
            MigrationSucceeded = false;
            ResultMessage = $"Migration failed: {ex.Message}";
        }
        finally
        {
            // Resetting IsMigrating re-enables the commands through OnIsMigratingChanged, whether
            // the run succeeded, failed or threw.
            IsMigrating = false;
        }
    }

    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        // Checks the same target fields as CanMigrate, but not the source file.
        var hasSqlServerSettings = !string.IsNullOrWhiteSpace(TargetServerName) && !string.IsNullOrWhiteSpace(TargetDatabaseName);
        var hasPostgreSqlSettings = !string.IsNullOrWhiteSpace(TargetPgHost) && !string.IsNullOrWhiteSpace(TargetPgDatabaseName);
        if (IsSqlServerTarget ? !hasSqlServerSettings : !hasPostgreSqlSettings)
        {
            TestConnectionOk = false;
            TestConnectionStatus = "Enter the target server and database name first.";
            return;
        }

        IsTestingConnection = true;
        // Clears both the previous test status and any migration result before the test starts.
        TestConnectionStatus = null;
        ResultMessage = null;

        try
        {
            var target = BuildTargetConnectionInfo();
            var result = await _migrationService!.TestTargetConnectionAsync(target);
            var databaseName = IsSqlServerTarget ? TargetDatabaseName : TargetPgDatabaseName;

            if (!result.CanConnect)
            {
                TestConnectionOk = false;
                TestConnectionStatus = $"Could not connect: {result.ErrorMessage}";
            }
            else if (result.DatabaseExists)
            {
                TestConnectionOk = false;
                TestConnectionStatus = $"Connected, but a database named '{databaseName}' already exists. Choose a different name.";
            }
            else
            {
                TestConnectionOk = true;
                TestConnectionStatus = "Connection successful. The target database will be created.";
            }
        }
        catch (Exception ex)
        {
            TestConnectionOk = false;
            TestConnectionStatus = $"Connection test failed: {ex.Message}";
        }
        finally
        {
            IsTestingConnection = false;
        }
    }

    /// <summary>
    /// Only the fields of the selected provider are copied. SQL Server credentials are included
    /// even when Windows authentication is chosen.
    /// </summary>
    private DatabaseConnectionInfo BuildTargetConnectionInfo()
    {
        if (IsSqlServerTarget)
        {
            return new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.SqlServer,
                Server = TargetServerName,
                DatabaseName = TargetDatabaseName,
                UseWindowsAuth = TargetUseWindowsAuth,
                Username = TargetUsername,
                Password = TargetPassword,
                DisplayName = TargetDatabaseName
            };
        }

        return new DatabaseConnectionInfo
        {
            Provider = DatabaseProvider.PostgreSql,
            Host = TargetPgHost,
            Port = TargetPgPort,
            DatabaseName = TargetPgDatabaseName,
            Username = TargetPgUsername,
            Password = TargetPgPassword,
            DisplayName = TargetPgDatabaseName
        };
    }

    [RelayCommand]
    private async Task FinishAsync()
    {
        // With no migrated target or no file management service, the dialog simply closes.
        if (_migratedTarget != null && _fileManagementService != null)
        {
            try
            {
                var openResult = await _fileManagementService.ConnectToDatabaseAsync(_migratedTarget, true);
                if (!openResult.Success)
                {
                    // MigrationComplete stays true, so clearing MigrationSucceeded hides the OK
                    // button and shows the close-after-failure button, keeping the dialog open
                    // with the error message.
                    MigrationSucceeded = false;
                    ResultMessage = $"Migration succeeded, but the new database could not be opened: {openResult.ErrorMessage}";
                    return;
                }
                // The callback runs only after the connection has opened successfully, and before
                // the dialog closes.
                OnDatabaseOpened?.Invoke(_migratedTarget.BuildConnectionIdentifier(true));
            }
            catch (Exception ex)
            {
                MigrationSucceeded = false;
                ResultMessage = $"Migration succeeded, but the new database could not be opened: {ex.Message}";
                return;
            }
        }

        OnClose?.Invoke();
    }

    [RelayCommand]
    private void Close()
    {
        // Closes without opening anything, even after a successful migration.
        OnClose?.Invoke();
    }
}
