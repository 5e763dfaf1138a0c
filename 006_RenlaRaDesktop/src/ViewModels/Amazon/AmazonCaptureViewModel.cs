/*
 * Runs an Amazon invoice capture session by opening the order history in the default browser and
 * serving a local HTTP endpoint that a browser-side script can post page HTML to. InitializeAsync
 * picks a free loopback port, starts an HttpListener on it, and only then publishes CallbackUrl. A
 * background loop hands each request to HandleCallbackAsync, which moves posted HTML onto the UI
 * thread for CaptureHtmlAsync. CaptureHtmlAsync sends a CaptureAmazonInvoiceCommand through
 * MediatR and adds to the counters and list the view binds to. Done and Cancel stop the listener
 * and raise Closed.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Commands;
using Avalonia.Threading;

namespace RenlaRa.Desktop.ViewModels.Amazon;

/// <summary>
/// ViewModel for the Amazon invoice capture window.
/// Opens the Amazon website in the user's browser and starts a localhost listener.
/// Invoices are captured from order detail pages.
/// </summary>
public partial class AmazonCaptureViewModel : ViewModelBase
{
    /// <summary>
    /// Both dependencies are null for the design-time constructor, so every logging call uses the
    /// null-conditional operator.
    /// </summary>
    private readonly IMediator? _mediator;
    private readonly ILogger<AmazonCaptureViewModel>? _logger;
    /// <summary>
    /// StartCallbackListenerAsync creates both of these and StopCallbackListener tears them down,
    /// setting the listener back to null.
    /// </summary>
    private HttpListener? _callbackListener;
    private CancellationTokenSource? _listenerCts;
    /// <summary>
    /// The listener prefix and CallbackUrl are both built from this one value, so they always name
    /// the same port.
    /// </summary>
    private int _callbackPort;

    [ObservableProperty]
    private bool _isInitializing;

    [ObservableProperty]
    private bool _isReadyToCapture;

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

    [ObservableProperty]
    private string _statusMessage = "Ready to capture Amazon invoices";

    [ObservableProperty]
    private ObservableCollection<CapturedInvoiceItem> _capturedInvoices = new();

    [ObservableProperty]
    private int _capturedCount;

    [ObservableProperty]
    private int _duplicatesSkipped;

    /// <summary>
    /// Local URL that receives the captured invoice HTML.
    /// </summary>
    public string CallbackUrl { get; private set; } = string.Empty;

    /// <summary>
    /// Event raised when the window should close.
    /// </summary>
    public event EventHandler<bool>? Closed;

    /// <summary>
    /// Initializes a new instance for design-time preview.
    /// </summary>
    public AmazonCaptureViewModel()
    {
        IsReadyToCapture = true;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="AmazonCaptureViewModel"/>.
    /// </summary>
    public AmazonCaptureViewModel(IMediator? mediator, ILogger<AmazonCaptureViewModel>? logger)
    {
        _mediator = mediator;
        _logger = logger;
        IsReadyToCapture = true;
    }

    /// <summary>
    /// Initializes the capture session by generating a localhost callback URL.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        try
        {
            IsInitializing = true;
            HasError = false;
            
            // The port has to be chosen first because StartCallbackListenerAsync builds its prefix
            // from _callbackPort.
            _callbackPort = GetAvailablePort();
            await StartCallbackListenerAsync();

            // Only /capture is advertised, but the listener's prefix covers the whole root, so
            // /status and /ping on the same port are answered too.
            CallbackUrl = $"http://localhost:{_callbackPort}/capture";
            _logger?.LogInformation("Amazon capture listener started on port {Port}", _callbackPort);

            StatusMessage = "Listener ready. Open Amazon in browser and navigate to invoices.";
            IsReadyToCapture = true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to initialize Amazon capture");
            ShowError($"Failed to initialize: {ex.Message}");
        }
        finally
        {
            IsInitializing = false;
        }
    }

    /// <summary>
    /// Opens the Amazon orders page in the default browser.
    /// </summary>
    [RelayCommand]
    private void OpenAmazonOrders()
    {
        try
        {
            IsWaitingForBrowser = true;
            StatusMessage = "Browser opened. Log in to Amazon and navigate to order invoices.";

            var psi = new ProcessStartInfo
            {
                FileName = "https://www.amazon.com/gp/css/order-history",
                UseShellExecute = true
            };
            // With UseShellExecute set, the operating system opens the URL in the default browser
            // instead of trying to run it as an executable.
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to open Amazon");
            ShowError($"Failed to open browser: {ex.Message}");
            // Clears the waiting flag so the view does not stay in the waiting state after the
            // browser failed to open.
            IsWaitingForBrowser = false;
        }
    }

    /// <summary>
    /// Cancels the capture operation.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        StopCallbackListener();
        // Closed reports false on cancel, while Done reports true only when at least one invoice
        // was captured, so a session with CapturedCount 0 also closes with false.
        Closed?.Invoke(this, false);
    }

    /// <summary>
    /// Completes the capture and closes the window.
    /// </summary>
    [RelayCommand]
    private void Done()
    {
        StopCallbackListener();
        Closed?.Invoke(this, CapturedCount > 0);
    }

    /// <summary>
    /// Handles the HTML captured from the Amazon website.
    /// </summary>
    [RelayCommand]
    private async Task CaptureHtmlAsync(string htmlContent)
    {
        // Without a mediator, as in the design-time instance, posted HTML is dropped and the
        // status text is left unchanged.
        if (_mediator == null) return;

        try
        {
            StatusMessage = "Processing captured invoice...";

            var command = new CaptureAmazonInvoiceCommand
            {
                HtmlContent = htmlContent
            };

            var result = await _mediator.Send(command);

            if (result.Success)
            {
                // Totals add up across posts: a post with 2 ids and 1 duplicate followed by one
                // with 1 id and none gives CapturedCount 3 and DuplicatesSkipped 1.
                CapturedCount += result.CaptureIds.Count;
                DuplicatesSkipped += result.DuplicatesSkipped;

                // Add to list
                foreach (var id in result.CaptureIds)
                {
                    // OrderId and Amount stay unset here, and Status replaces the class default of
                    // "Pending".
                    CapturedInvoices.Add(new CapturedInvoiceItem
                    {
                        CaptureId = id,
                        CapturedAt = DateTime.Now,
                        Status = "Captured"
                    });
                }

                // The message reports only this post's numbers, while the running totals are held
                // in CapturedCount and DuplicatesSkipped.
                StatusMessage = result.DuplicatesSkipped > 0 
                    ? $"Captured {result.CaptureIds.Count} invoice(s), {result.DuplicatesSkipped} duplicate(s) skipped."
                    : $"Successfully captured {result.CaptureIds.Count} invoice(s).";
                
                _logger?.LogInformation(
                    "Captured {Count} invoices, skipped {Skipped} duplicates", 
                    result.CaptureIds.Count, 
                    result.DuplicatesSkipped);
            }
            else
            {
                var errors = string.Join("; ", result.Errors);
                StatusMessage = $"Capture failed: {errors}";
                _logger?.LogWarning("Amazon capture failed: {Errors}", errors);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error capturing Amazon invoice");
            // Exceptions are reported through StatusMessage only, so HasError and ErrorMessage
            // keep whatever they held before.
            StatusMessage = $"Error: {ex.Message}";
        }
    }

    private async Task StartCallbackListenerAsync()
    {
        _listenerCts = new CancellationTokenSource();
        _callbackListener = new HttpListener();
        // HttpListener prefixes must end with a slash, and this root prefix matches every path on
        // the port.
        _callbackListener.Prefixes.Add($"http://localhost:{_callbackPort}/");

        try
        {
            _callbackListener.Start();
            
            // Start listening in background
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
                catch (HttpListenerException)
                {
                    // Listener was stopped - this is expected
                }
                catch (ObjectDisposedException)
                {
                    // Listener was disposed - this is expected
                }
            }, _listenerCts.Token);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start callback listener");
            ShowError("Failed to start callback listener. Please try again.");
        }
    }

    private async Task HandleCallbackAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;

        try
        {
            // A missing Url yields an empty path, which falls through to the final branch.
            var path = request.Url?.AbsolutePath ?? "";

            if (path == "/capture" && request.HttpMethod == "POST")
            {
                // The body is decoded with the encoding the client declared for the request.
                using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
                var htmlContent = await reader.ReadToEndAsync();

                // An empty body is not processed, yet the client still receives the success reply
                // below.
                if (!string.IsNullOrEmpty(htmlContent))
                {
                    // Dispatch to UI thread for processing
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await CaptureHtmlAsync(htmlContent);
                    });
                }

                // This reply does not carry the mediator result, so a failed capture is visible
                // only in StatusMessage.
                await SendJsonResponse(response, new { success = true, message = "Invoice captured" });
            }
            else if (path == "/status")
            {
                // /status and /ping match any HTTP method and return the running totals or a bare
                // success flag.
                await SendJsonResponse(response, new { success = true, captured = CapturedCount, duplicates = DuplicatesSkipped });
            }
            else if (path == "/ping")
            {
                await SendJsonResponse(response, new { success = true });
            }
            else
            {
                // Any other path, including a CORS preflight OPTIONS request to /capture, gets 200
                // with the CORS headers and an empty body.
                response.StatusCode = 200;
                response.Headers.Add("Access-Control-Allow-Origin", "*");
                response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                response.Headers.Add("Access-Control-Allow-Headers", "Content-Type");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error handling callback");
            response.StatusCode = 500;
        }
        finally
        {
            // Closing in finally ends every response, including the 500 path, so no client is left
            // waiting.
            response.Close();
        }
    }

    private static async Task SendJsonResponse(HttpListenerResponse response, object data)
    {
        response.ContentType = "application/json";
        // The wildcard origin lets a script running in a page of another origin read this reply.
        response.Headers.Add("Access-Control-Allow-Origin", "*");
        
        var json = JsonSerializer.Serialize(data);
        var buffer = System.Text.Encoding.UTF8.GetBytes(json);
        // The length is the count of UTF-8 bytes rather than string characters, and it is set
        // before the body is written.
        response.ContentLength64 = buffer.Length;
        
        await response.OutputStream.WriteAsync(buffer);
    }

    private void StopCallbackListener()
    {
        // Cancelling first makes the loop exit at its next check, and Stop ends any pending
        // GetContextAsync. A second call finds the listener null and only cancels the token again.
        _listenerCts?.Cancel();
        _callbackListener?.Stop();
        _callbackListener?.Close();
        _callbackListener = null;
        _logger?.LogInformation("Amazon capture listener stopped");
    }

    private void ShowError(string message)
    {
        // StatusMessage is left as it was, and IsInitializing is cleared so the view leaves its
        // busy state.
        HasError = true;
        ErrorMessage = message;
        IsSuccess = false;
        IsInitializing = false;
    }

    private static int GetAvailablePort()
    {
        // Binding to port 0 makes the operating system assign a free loopback port, and stopping
        // the listener at once releases that port for HttpListener.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// Represents a captured Amazon invoice item.
/// </summary>
public class CapturedInvoiceItem
{
    /// <summary>
    /// Items are init-only, and the view model fills in only CaptureId, CapturedAt and Status.
    /// </summary>
    public Guid CaptureId { get; init; }
    public DateTime CapturedAt { get; init; }
    public string? OrderId { get; init; }
    public decimal? Amount { get; init; }
    public string Status { get; init; } = "Pending";
}
