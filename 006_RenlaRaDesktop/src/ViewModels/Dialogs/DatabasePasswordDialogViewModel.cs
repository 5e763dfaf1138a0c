/*
 * Runs the password prompt for opening a protected file. The confirm command passes FilePath and
 * Password to the file management service; on success it keeps the password, sets a true result
 * and closes through CloseAction. Authentication failures are counted, and the fifth starts a
 * 30-second lockout that counts down once per second and refreshes the message. Other failures
 * show the service's message, and Cancel stops any lockout and closes with a false result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

/// <summary>
/// ViewModel for database password dialog
/// </summary>
public partial class DatabasePasswordDialogViewModel : ObservableObject
{
    private readonly IFileManagementService _fileManagementService;
    private const int MaxAttemptsBeforeLockout = 5;
    private static readonly TimeSpan LockoutDuration = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Failed attempts since the last lockout; it is reset only when a lockout starts, not on
    /// success.
    /// </summary>
    private int _failedAttempts;
    /// <summary>
    /// Replaced for each lockout; cancelling it ends the countdown loop early.
    /// </summary>
    private CancellationTokenSource? _lockoutCts;

    [ObservableProperty]
    private string _fileName = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string? _passwordHint;

    [ObservableProperty]
    private bool _revealPassword;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private bool _isProcessing;

    [ObservableProperty]
    private bool _isLockedOut;

    [ObservableProperty]
    private int _lockoutSecondsRemaining;

    public bool HasPasswordHint => !string.IsNullOrWhiteSpace(PasswordHint);

    /// <summary>
    /// Dialog result - true if user confirmed, false if cancelled
    /// </summary>
    public bool DialogResult { get; private set; }

    /// <summary>
    /// Stores the successful password (for caching)
    /// </summary>
    public string? SuccessPassword { get; private set; }

    /// <summary>
    /// Action to close the dialog
    /// </summary>
    public Action? CloseAction { get; set; }

    public DatabasePasswordDialogViewModel(IFileManagementService fileManagementService)
    {
        _fileManagementService = fileManagementService;
    }

    [RelayCommand]
    private async Task ConfirmAsync()
    {
        if (string.IsNullOrEmpty(Password))
        {
            ErrorMessage = "Please enter a password.";
            HasError = true;
            return;
        }

        // During a lockout a non-empty confirm returns silently and leaves the countdown message
        // showing.
        if (IsLockedOut) return;

        IsProcessing = true;
        HasError = false;
        ErrorMessage = null;

        try
        {
            var result = await _fileManagementService.OpenFileAsync(FilePath, Password);

            if (result.Success)
            {
                SuccessPassword = Password;
                DialogResult = true;
                CloseAction?.Invoke();
            }
            else if (result.IsAuthenticationError)
            {
                _failedAttempts++;
                // Cleared after each rejection, so the next attempt has to be typed again.
                Password = string.Empty;

                if (_failedAttempts >= MaxAttemptsBeforeLockout)
                {
                    // Awaited, so IsProcessing stays true until the lockout ends or is cancelled.
                    await StartLockoutAsync();
                }
                else
                {
                    // For example, after 3 failures remaining is 2 and the message says "2
                    // attempts remaining."
                    var remaining = MaxAttemptsBeforeLockout - _failedAttempts;
                    ErrorMessage = remaining == 1
                        ? "Incorrect password. 1 attempt remaining before lockout."
                        : $"Incorrect password. {remaining} attempts remaining.";
                    HasError = true;
                }
            }
            else
            {
                ErrorMessage = result.ErrorMessage ?? "Failed to open file.";
                HasError = true;
            }
        }
        finally
        {
            IsProcessing = false;
        }
    }

    private async Task StartLockoutAsync()
    {
        _failedAttempts = 0;
        IsLockedOut = true;
        LockoutSecondsRemaining = (int)LockoutDuration.TotalSeconds;
        ErrorMessage = $"Too many failed attempts. Please wait {LockoutSecondsRemaining} seconds.";
        HasError = true;

        // Any earlier countdown is stopped before its source is replaced.
        _lockoutCts?.Cancel();
        _lockoutCts = new CancellationTokenSource();
        var token = _lockoutCts.Token;

        try
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (sw.Elapsed < LockoutDuration && !token.IsCancellationRequested)
            {
                await Task.Delay(1000, token);
                // Truncation can skip a number: after the first delay, elapsed is just over 1
                // second, so 28.9 seconds shows as 28. Math.Max keeps the last tick from going
                // below zero.
                LockoutSecondsRemaining = Math.Max(0,
                    (int)(LockoutDuration - sw.Elapsed).TotalSeconds);
                ErrorMessage = $"Too many failed attempts. Please wait {LockoutSecondsRemaining} seconds.";
            }
        }
        catch (OperationCanceledException) { }

        // The lockout state is cleared both when time runs out and when the countdown is
        // cancelled.
        IsLockedOut = false;
        HasError = false;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void Cancel()
    {
        // Stopping the countdown lets an awaiting confirm finish.
        _lockoutCts?.Cancel();
        DialogResult = false;
        CloseAction?.Invoke();
    }
}
