/*
 * Collects connection settings for either SQL Server or PostgreSQL and exposes derived flags for
 * the dialog to bind to. SelectedProviderIndex decides which group of fields BuildConnectionInfo
 * reads, and both the test and connect commands pass that result to the file management service. A
 * test connects and then closes the connection straight away. A successful connect sets
 * WasSuccessful and ConnectionIdentifier before calling OnClose, so the close handler can already
 * read them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

/// <summary>
/// ViewModel for the Connect to Database dialog.
/// </summary>
public partial class ConnectToDatabaseDialogViewModel : ViewModelBase
{
    private readonly IFileManagementService _fileManagementService;

    /// <summary>
    /// 1 selects SQL Server and 2 selects PostgreSQL. Any other value leaves both flags false,
    /// while CanConnect and BuildConnectionInfo fall through to their PostgreSQL branch.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSqlServerSelected))]
    [NotifyPropertyChangedFor(nameof(IsPostgreSqlSelected))]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    [NotifyPropertyChangedFor(nameof(ShowSavePassword))]
    private int _selectedProviderIndex = 1; // Default to SQL Server

    // SQL Server fields
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    private string _sqlServerName = "localhost";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    private string _sqlDatabaseName = string.Empty;

    /// <summary>
    /// Notifies ShowSavePassword because the save option applies only to SQL logins, not Windows
    /// authentication.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSavePassword))]
    private bool _sqlUseWindowsAuth = true;

    [ObservableProperty]
    private string _sqlUsername = string.Empty;

    [ObservableProperty]
    private string _sqlPassword = string.Empty;

    /// <summary>
    /// Both commands pass this to ConnectToDatabaseAsync, even when ShowSavePassword is false and
    /// the option is hidden.
    /// </summary>
    [ObservableProperty]
    private bool _savePassword = true;

    // PostgreSQL fields
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    private string _pgHost = "localhost";

    /// <summary>
    /// Has no CanConnect notification because the port is not part of that check.
    /// </summary>
    [ObservableProperty]
    private int _pgPort = 5432;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    private string _pgDatabaseName = string.Empty;

    [ObservableProperty]
    private string _pgUsername = "postgres";

    [ObservableProperty]
    private string _pgPassword = string.Empty;

    // Status
    [ObservableProperty]
    private string? _testConnectionStatus;

    [ObservableProperty]
    private bool _isTestingConnection;

    [ObservableProperty]
    private bool _isConnecting;

    public bool IsSqlServerSelected => SelectedProviderIndex == 1;
    public bool IsPostgreSqlSelected => SelectedProviderIndex == 2;

    /// <summary>
    /// For example, SQL Server with SqlUseWindowsAuth true gives false, while PostgreSQL gives true
    /// whatever the auth flag is.
    /// </summary>
    public bool ShowSavePassword => IsPostgreSqlSelected || (IsSqlServerSelected && !SqlUseWindowsAuth);

    /// <summary>
    /// Whitespace-only input counts as blank. For example, SqlServerName "localhost" with
    /// SqlDatabaseName "" gives false.
    /// </summary>
    public bool CanConnect =>
        IsSqlServerSelected
            ? !string.IsNullOrWhiteSpace(SqlServerName) && !string.IsNullOrWhiteSpace(SqlDatabaseName)
            : !string.IsNullOrWhiteSpace(PgHost) && !string.IsNullOrWhiteSpace(PgDatabaseName);

    /// <summary>
    /// Gets a value indicating whether the connection was successful.
    /// </summary>
    public bool WasSuccessful { get; private set; }

    /// <summary>
    /// Gets the connection identifier for recent files.
    /// </summary>
    public string? ConnectionIdentifier { get; private set; }

    /// <summary>
    /// Gets or sets the close action.
    /// </summary>
    public Action? OnClose { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectToDatabaseDialogViewModel"/> class.
    /// </summary>
    /// <param name="fileManagementService">The file management service.</param>
    public ConnectToDatabaseDialogViewModel(IFileManagementService fileManagementService)
    {
        _fileManagementService = fileManagementService;
    }

    /// <summary>
    /// Design-time constructor with test data.
    /// </summary>
    public ConnectToDatabaseDialogViewModel()
        : this(new DesignTimeFileManagementService())
    {
    }

    [RelayCommand]
    private void SelectProvider(string indexStr)
    {
        // A non-numeric parameter is ignored, which leaves the selection, status and error
        // unchanged.
        if (int.TryParse(indexStr, out var index))
        {
            SelectedProviderIndex = index;
            // Clears results so a status or error from the other provider does not linger.
            TestConnectionStatus = null;
            ErrorMessage = null;
        }
    }

    /// <summary>
    /// Unlike ConnectAsync, this does not check CanConnect, so blank fields still reach the
    /// service.
    /// </summary>
    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        IsTestingConnection = true;
        TestConnectionStatus = null;
        ErrorMessage = null;

        try
        {
            var connectionInfo = BuildConnectionInfo();

            var result = await _fileManagementService.ConnectToDatabaseAsync(connectionInfo, SavePassword);
            if (result.Success)
            {
                // A test must not leave the session connected, so the new connection is closed
                // straight away.
                TestConnectionStatus = "Connection successful!";
                // Disconnect after test
                await _fileManagementService.CloseFileAsync(false);
            }
            else
            {
                // Falls back to a fixed text when the service reports failure without a message.
                ErrorMessage = result.ErrorMessage ?? "Connection failed";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Connection failed: {ex.Message}";
        }
        finally
        {
            // Runs on success, failure and exception alike, so the busy flag never stays set.
            IsTestingConnection = false;
        }
    }

    [RelayCommand]
    private async Task ConnectAsync()
    {
        // Returns without calling the service or setting an error when required fields are blank.
        if (!CanConnect) return;

        IsConnecting = true;
        ErrorMessage = null;

        try
        {
            var connectionInfo = BuildConnectionInfo();

            var result = await _fileManagementService.ConnectToDatabaseAsync(connectionInfo, SavePassword);
            if (result.Success)
            {
                WasSuccessful = true;
                // Set before OnClose so the handler that closes the dialog sees the identifier and
                // WasSuccessful.
                ConnectionIdentifier = connectionInfo.BuildConnectionIdentifier(true);
                OnClose?.Invoke();
            }
            else
            {
                ErrorMessage = result.ErrorMessage ?? "Failed to connect to database";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Failed to connect: {ex.Message}";
        }
        finally
        {
            IsConnecting = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes without touching WasSuccessful, which stays false unless a connect succeeded
        // first.
        OnClose?.Invoke();
    }

    private DatabaseConnectionInfo BuildConnectionInfo()
    {
        if (IsSqlServerSelected)
        {
            // With Windows authentication, username and password go out as null whatever was
            // typed. DisplayName reuses the database name.
            return new DatabaseConnectionInfo
            {
                Provider = DatabaseProvider.SqlServer,
                Server = SqlServerName,
                DatabaseName = SqlDatabaseName,
                UseWindowsAuth = SqlUseWindowsAuth,
                Username = SqlUseWindowsAuth ? null : SqlUsername,
                Password = SqlUseWindowsAuth ? null : SqlPassword,
                DisplayName = SqlDatabaseName
            };
        }

        // PostgreSQL always sends username, password and port, which defaults to 5432.
        return new DatabaseConnectionInfo
        {
            Provider = DatabaseProvider.PostgreSql,
            Host = PgHost,
            Port = PgPort,
            DatabaseName = PgDatabaseName,
            Username = PgUsername,
            Password = PgPassword,
            DisplayName = PgDatabaseName
        };
    }
}
