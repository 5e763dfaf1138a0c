/*
 * Links a bank account through Plaid Link, which runs in the user's default browser while a local
 * HTTP listener waits for the result. InitializeAsync gets a link token from the Plaid link-flow
 * adapter. If an existing access token is passed, it gets an update-mode token instead.
 * OpenInBrowserAsync then picks a free loopback port and a random state value, starts the
 * listener, writes a temporary HTML page holding the token and callback URL, and opens that page.
 * The page redirects to the callback with a public token, an error or a cancel flag, and
 * HandleCallbackAsync moves that outcome into the observable properties on the UI thread. Cancel
 * and Done stop the listener and raise Closed with false or true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.BankSync;

public partial class PlaidLinkViewModel : ViewModelBase
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, and InitializeAsync then returns
    /// without changing any state.
    /// </summary>
    private readonly IBankConnectionFactory? _bankConnectionFactory;
    /// <summary>
    /// Replaced on each browser launch and shut down by StopCallbackListener.
    /// </summary>
    private HttpListener? _callbackListener;
    private CancellationTokenSource? _listenerCts;
    /// <summary>
    /// Set only after a successful token request; until then OpenInBrowserAsync does nothing.
    /// </summary>
    private string? _linkToken;
    /// <summary>
    /// Kept with _existingAccessToken so RetryAsync can repeat InitializeAsync with the same
    /// arguments.
    /// </summary>
    private string? _userId;
    private string? _existingAccessToken;
    private int _callbackPort;
    /// <summary>
    /// 64 lowercase hex characters from 32 random bytes, used as the last path segment of the
    /// callback URL; requests on any other path change no state.
    /// </summary>
    private string? _callbackState;

    [ObservableProperty]
    private bool _isInitializing = true;

    [ObservableProperty]
    private bool _isReadyToConnect;

    [ObservableProperty]
    private bool _isWaitingForBrowser;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private bool _isSuccess;

    [ObservableProperty]
    private string _successMessage = string.Empty;

    public string? PublicToken { get; private set; }
    public string? InstitutionName { get; private set; }
    public string? InstitutionId { get; private set; }

    public event EventHandler<bool>? Closed;

    /// <summary>
    /// For example, while waiting for the browser with no error this is false, and an error makes
    /// it true again.
    /// </summary>
    public bool CanCancel => !IsWaitingForBrowser || HasError;

    /// <summary>
    /// Leaves the factory null, so InitializeAsync becomes a no-op.
    /// </summary>
    public PlaidLinkViewModel()
    {
    }

    public PlaidLinkViewModel(IBankConnectionFactory bankConnectionFactory)
    {
        _bankConnectionFactory = bankConnectionFactory;
    }

    public async Task InitializeAsync(string userId, string? existingAccessToken = null, CancellationToken ct = default)
    {
        if (_bankConnectionFactory == null)
            return;

        _userId = userId;
        _existingAccessToken = existingAccessToken;

        try
        {
            // Flags are reset first so a retry starts from a clean loading state.
            IsInitializing = true;
            IsReadyToConnect = false;
            HasError = false;

            var adapter = _bankConnectionFactory.GetLinkFlowAdapter(BankProvider.Plaid);
            if (adapter == null)
            {
                ShowError("Plaid adapter not available");
                return;
            }

            Application.Banking.Records.LinkTokenResult result;
            // Update mode is used for a connection that already exists; otherwise a new connection
            // token is requested.
            if (existingAccessToken != null)
            {
                result = await adapter.CreateLinkTokenForUpdateAsync(existingAccessToken, userId, ct);
            }
            else
            {
                result = await adapter.CreateLinkTokenAsync(userId, ct);
            }

            if (!result.Success)
            {
                ShowError(result.ErrorMessage ?? "Failed to create link token");
                return;
            }

            _linkToken = result.LinkToken;
            IsReadyToConnect = true;
        }
        catch (Exception ex)
        {
            ShowError($"Failed to initialize: {ex.Message}");
        }
        finally
        {
            // Runs after success, failure and exceptions alike, so the loading indicator always
            // ends.
            IsInitializing = false;
        }
    }

    [RelayCommand]
    private async Task OpenInBrowserAsync()
    {
        // Nothing to open until InitializeAsync has stored a link token.
        if (string.IsNullOrEmpty(_linkToken))
            return;

        try
        {
            IsReadyToConnect = false;
            IsWaitingForBrowser = true;
            HasError = false;

            // A fresh port and state per launch make a redirect from an earlier page miss the new
            // listener's callback path.
            _callbackPort = GetAvailablePort();
            _callbackState = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            // The listener must be running before the page opens, or an immediate redirect would
            // find nothing on the port.
            await StartCallbackListenerAsync();

            // The state goes in the path, not the query, because the page appends its own query
            // string to this URL.
            var callbackUrl = $"http://localhost:{_callbackPort}/callback/{_callbackState}";
            var htmlContent = GeneratePlaidHtml(_linkToken, callbackUrl);

            // The N-format Guid gives a unique file name, so repeated launches never overwrite
            // each other's page.
            var tempPath = Path.Combine(Path.GetTempPath(), $"plaid-link-{Guid.NewGuid():N}.html");
            await File.WriteAllTextAsync(tempPath, htmlContent);

            // Shell execution lets the operating system open the .html file with its default
            // handler, normally the browser.
            Process.Start(new ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ShowError($"Failed to open browser: {ex.Message}");
            // Returns to the ready state so the user can press the button again.
            IsWaitingForBrowser = false;
            IsReadyToConnect = true;
        }
    }

    [RelayCommand]
    private async Task RetryAsync()
    {
        // Without a stored user id InitializeAsync never got past its factory check, so there is
        // nothing to retry.
        if (_userId != null)
        {
            StopCallbackListener();
            HasError = false;
            await InitializeAsync(_userId, _existingAccessToken);
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        StopCallbackListener();
        Closed?.Invoke(this, false);
    }

    [RelayCommand]
    private void Done()
    {
        StopCallbackListener();
        Closed?.Invoke(this, true);
    }

    private async Task StartCallbackListenerAsync()
    {
        // The loop below checks this token only between requests; a pending wait ends when
        // StopCallbackListener stops the listener.
        _listenerCts = new CancellationTokenSource();
        _callbackListener = new HttpListener();
        // The prefix ends in a slash and covers every path on the port, so the state check happens
        // in HandleCallbackAsync.
        _callbackListener.Prefixes.Add($"http://localhost:{_callbackPort}/");

        try
        {
            _callbackListener.Start();
            // Runs on the thread pool and handles requests one at a time. The exceptions raised
            // when the listener is stopped or closed end the loop quietly.
            _ = Task.Run(async () =>
            {
                try
                {
                    while (!_listenerCts.Token.IsCancellationRequested)
                    {
                        var context = await _callbackListener.GetContextAsync();
                        await HandleCallbackAsync(context);
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
        }
        catch
        {
            // HasError makes CanCancel true, so the user can still leave the dialog.
            ShowError("Failed to start callback listener. Please try again.");
        }
    }

    private async Task HandleCallbackAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;

        try
        {
            // AbsolutePath leaves out the query string, so the comparison below sees only the
            // path.
            var path = request.Url?.AbsolutePath ?? "";
            var query = HttpUtility.ParseQueryString(request.Url?.Query ?? "");
            var expectedState = _callbackState;

            // The match is exact and ordinal: for example, a browser request for "/favicon.ico"
            // fails it and only receives the completion page.
            if (!string.IsNullOrEmpty(expectedState) &&
                string.Equals(path, "/callback/" + expectedState, StringComparison.Ordinal))
            {
                var publicToken = query["public_token"];
                var institutionName = query["institution"];
                var institutionId = query["institution_id"];
                var error = query["error"];
                var cancelled = query["cancelled"];

                // If the flags clash, cancelled wins over error, and error over token; a request
                // with none of them changes nothing.
                if (!string.IsNullOrEmpty(cancelled))
                {
                    // This code runs on the listener's thread-pool task, so bound properties are
                    // updated through the UI dispatcher.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        IsWaitingForBrowser = false;
                        IsReadyToConnect = true;
                    });
                }
                else if (!string.IsNullOrEmpty(error))
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ShowError(error);
                        IsWaitingForBrowser = false;
                    });
                }
                else if (!string.IsNullOrEmpty(publicToken))
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        PublicToken = publicToken;
                        // The page sends "Unknown" when Plaid gives no institution, and a missing
                        // query value also falls back to it here.
                        InstitutionName = institutionName ?? "Unknown";
                        InstitutionId = institutionId;
                        ShowSuccess($"Connected to {InstitutionName}!");
                        IsWaitingForBrowser = false;
                    });
                }
            }

            // Every request on the port gets this page, whether it matched the state or not.
            var responseHtml = @"<!DOCTYPE html>
<html>
<head><title>Success</title></head>
<body style=""font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', sans-serif; text-align: center; padding: 60px;"">
    <h2 style=""color: #28a745;"">Connection Complete</h2>
    <p>You can close this window and return to RenlaRa.</p>
    <script>setTimeout(function() { window.close(); }, 2000);</script>
</body>
</html>";

            var responseBytes = Encoding.UTF8.GetBytes(responseHtml);
            response.ContentType = "text/html";
            // The length is the UTF-8 byte count, not the string length, so the browser reads the
            // whole body.
            response.ContentLength64 = responseBytes.Length;
            await response.OutputStream.WriteAsync(responseBytes);
        }
        finally
        {
            // Closing in finally means the browser gets a finished response even if the write
            // throws.
            response.Close();
        }
    }

    private void StopCallbackListener()
    {
        // Null-conditional calls and the final null assignment make repeated calls from Cancel,
        // Done and Retry harmless.
        _listenerCts?.Cancel();
        _callbackListener?.Stop();
        _callbackListener?.Close();
        _callbackListener = null;
    }

    /// <summary>
    /// An error also clears success and readiness and ends initializing, so only the error state
    /// shows.
    /// </summary>
    private void ShowError(string message)
    {
        HasError = true;
        ErrorMessage = message;
        IsSuccess = false;
        IsInitializing = false;
        IsReadyToConnect = false;
    }

    /// <summary>
    /// Leaves IsWaitingForBrowser to the caller, which clears it right after.
    /// </summary>
    private void ShowSuccess(string message)
    {
        IsSuccess = true;
        SuccessMessage = message;
        HasError = false;
        OnPropertyChanged(nameof(IsSuccess));
    }

    private static int GetAvailablePort()
    {
        // Binding to port 0 lets the OS pick a free loopback port; the socket is stopped at once
        // so HttpListener can bind that number.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// In this interpolated verbatim string, doubled braces emit literal CSS and JavaScript braces
    /// and doubled quotes emit quotes. The token and callback URL are inserted into single-quoted
    /// JavaScript literals. onSuccess and onExit each send the browser to the callback URL,
    /// URL-encoding every value they add. A failure in Plaid.create is shown on the page and never
    /// reaches the listener.
    /// </summary>
    private static string GeneratePlaidHtml(string linkToken, string callbackUrl)
    {
        return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
    <title>Connect Your Bank - RenlaRa</title>
    <script src=""https://cdn.plaid.com/link/v2/stable/link-initialize.js""></script>
    <style>
        * {{ margin: 0; padding: 0; box-sizing: border-box; }}
        body {{
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif;
            display: flex;
            justify-content: center;
            align-items: center;
            height: 100vh;
            background-color: #f8f9fa;
        }}
        .loading {{
            text-align: center;
            color: #666;
        }}
        .spinner {{
            border: 3px solid #e9ecef;
            border-top: 3px solid #0066cc;
            border-radius: 50%;
            width: 48px;
            height: 48px;
            animation: spin 1s linear infinite;
            margin: 0 auto 20px;
        }}
        @keyframes spin {{
            0% {{ transform: rotate(0deg); }}
            100% {{ transform: rotate(360deg); }}
        }}
        .message {{ font-size: 16px; color: #495057; }}
    </style>
</head>
<body>
    <div id=""content"" class=""loading"">
        <div class=""spinner""></div>
        <p class=""message"">Loading Plaid Link...</p>
    </div>
    <script>
        (function() {{
            try {{
                var handler = Plaid.create({{
                    token: '{linkToken}',
                    onSuccess: function(public_token, metadata) {{
                        var institutionName = metadata.institution ? metadata.institution.name : 'Unknown';
                        var institutionId = metadata.institution ? metadata.institution.institution_id : '';
                        window.location.href = '{callbackUrl}?public_token=' +
                            encodeURIComponent(public_token) +
                            '&institution=' + encodeURIComponent(institutionName) +
                            '&institution_id=' + encodeURIComponent(institutionId);
                    }},
                    onExit: function(err, metadata) {{
                        if (err != null) {{
                            window.location.href = '{callbackUrl}?error=' +
                                encodeURIComponent(err.error_message || 'An error occurred');
                        }} else {{
                            window.location.href = '{callbackUrl}?cancelled=true';
                        }}
                    }}
                }});
                handler.open();
            }} catch (error) {{
                document.getElementById('content').innerHTML =
                    '<p style=""color: #dc3545;"">Failed to initialize: ' + error.message + '</p>';
            }}
        }})();
    </script>
</body>
</html>";
    }
}
