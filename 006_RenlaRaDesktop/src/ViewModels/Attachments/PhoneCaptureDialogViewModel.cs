/*
 * Runs a short-lived transfer of a photo from a phone to the desktop. StartSessionAsync picks a
 * random session id and a free port, finds the best LAN IPv4 address, shows a QR code for the
 * capture URL and starts an HttpListener whose background loop passes each request to
 * HandleRequestAsync. A GET on the session path returns an embedded HTML page whose script posts
 * the chosen photo to the upload path. ReceiveImageAsync extracts those bytes, stores them through
 * the attachment storage service and exposes the result in the Captured properties. StopListener
 * ends the session; a successful upload, the five-minute timeout and Cancel all reach it.
 */
using System.Diagnostics;
using System.Net;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using QRCoder;

namespace RenlaRa.Desktop.ViewModels.Attachments;

/// <summary>
/// ViewModel for the phone capture QR code dialog.
/// Generates a QR code, starts a local HTTP listener, waits for
/// the phone to upload an image, and returns the result.
/// </summary>
public partial class PhoneCaptureDialogViewModel : ViewModelBase
{
    private readonly IAttachmentStorageService _storageService;
    private readonly ILogger<PhoneCaptureDialogViewModel> _logger;
    /// <summary>
    /// The active listener. StartListenerAsync replaces it on each prefix attempt, and StopListener
    /// sets it to null.
    /// </summary>
    private HttpListener? _listener;
    /// <summary>
    /// The request loop checks this token only between requests. StopListener cancels it.
    /// </summary>
    private CancellationTokenSource? _listenerCts;
    /// <summary>
    /// Created only once the session reaches the waiting state. Cancelling it makes the Task.Delay
    /// in TimeoutSessionAsync throw, which ends the timer early.
    /// </summary>
    private CancellationTokenSource? _timeoutCts;
    /// <summary>
    /// Only request paths that contain this id are served; every other path gets a 404.
    /// </summary>
    private string _sessionId = string.Empty;
    private int _port;
    private static readonly TimeSpan SessionTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Bound by the dialog and regenerated whenever StartListenerAsync settles on the final
    /// CaptureUrl.
    /// </summary>
    [ObservableProperty] private Bitmap? _qrCodeImage;
    [ObservableProperty] private string _statusMessage = "Initializing...";
    [ObservableProperty] private string _captureUrl = string.Empty;
    [ObservableProperty] private bool _isWaiting;
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private bool _isSuccess;

    /// <summary>
    /// Set together by ReceiveImageAsync after storage succeeds. They stay null when the dialog
    /// closes through Cancel or the timeout, so null means no photo was stored.
    /// </summary>
    public string? CapturedStoragePath { get; private set; }
    public string? CapturedContentHash { get; private set; }
    public string? CapturedFileName { get; private set; }

    public Action? RequestClose { get; set; }

    public PhoneCaptureDialogViewModel(
        IAttachmentStorageService storageService,
        ILogger<PhoneCaptureDialogViewModel> logger)
    {
        _storageService = storageService;
        _logger = logger;
    }

    /// <summary>
    /// Resets the error state, then builds the id, port, address and QR code before starting the
    /// listener. With no usable LAN address it returns before any listener exists. Any exception
    /// that escapes ends up as an error shown in the dialog.
    /// </summary>
    [RelayCommand]
    public async Task StartSessionAsync()
    {
        HasError = false;
        ErrorMessage = string.Empty;
        StatusMessage = "Starting capture session...";

        try
        {
            // The "N" format gives 32 hex digits without hyphens, and [..12] keeps the first
            // twelve.
            _sessionId = Guid.NewGuid().ToString("N")[..12];
            // The port was free when probed but is not held, so the HttpListener must bind it
            // afterwards.
            _port = GetAvailablePort();

            var lanIp = GetLanIpAddress();
            if (lanIp == null)
            {
                ShowError("Could not find a local network IP address. Make sure you're connected to Wi-Fi or Ethernet.");
                return;
            }

            CaptureUrl = $"http://{lanIp}:{_port}/capture/{_sessionId}";
            GenerateQrCode(CaptureUrl);

            // StartListenerAsync reports a failure through ShowError rather than throwing. That is
            // why HasError is checked before entering the waiting state.
            await StartListenerAsync(lanIp);

            // Only enter waiting state if listener started successfully
            if (!HasError)
            {
                IsWaiting = true;
                StatusMessage = "Scan the QR code with your phone camera";

                // Session timeout - auto-close after 5 minutes
                _timeoutCts = new CancellationTokenSource();
                // Started without awaiting, so the command completes while the five-minute timer
                // runs in the background.
                _ = TimeoutSessionAsync(_timeoutCts.Token);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start phone capture session");
            ShowError($"Failed to start capture: {ex.Message}");
        }
    }

    /// <summary>
    /// Encodes the URL at error-correction level Q and renders a PNG at 10 pixels per module. The
    /// PNG is then decoded into an Avalonia Bitmap for binding.
    /// </summary>
    private void GenerateQrCode(string url)
    {
        using var generator = new QRCodeGenerator();
        using var qrData = generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
        using var pngCode = new PngByteQRCode(qrData);
        var pngBytes = pngCode.GetGraphic(10);

        using var ms = new MemoryStream(pngBytes);
        QrCodeImage = new Bitmap(ms);
    }

    /// <summary>
    /// Tries three prefixes, widest first, and returns on the first that starts. An
    /// HttpListenerException moves on to the next prefix; other exceptions propagate to
    /// StartSessionAsync's catch.
    /// </summary>
    private async Task StartListenerAsync(string lanIp)
    {
        _listenerCts = new CancellationTokenSource();

        // Try binding to all interfaces first (http://+:port/), then LAN IP, then localhost
        var prefixesToTry = new[]
        {
            $"http://+:{_port}/",
            $"http://{lanIp}:{_port}/",
            $"http://localhost:{_port}/"
        };

        // Ensure URL ACL is set so HttpListener can bind without admin
        await TryAddUrlReservationAsync(_port);

        foreach (var prefix in prefixesToTry)
        {
            try
            {
                // A fresh listener is created for each attempt because a failed one has already
                // been closed.
                _listener = new HttpListener();
                _listener.Prefixes.Add(prefix);
                _listener.Start();

                _logger.LogInformation("Phone capture listener started at {Url}", prefix);

                // Update URL for QR code
                if (prefix.Contains("+") || prefix.Contains(lanIp))
                {
                    CaptureUrl = $"http://{lanIp}:{_port}/capture/{_sessionId}";
                    GenerateQrCode(CaptureUrl);
                }
                else
                {
                    // Warn user about localhost-only binding
                    CaptureUrl = $"http://localhost:{_port}/capture/{_sessionId}";
                    GenerateQrCode(CaptureUrl);
                    // For a localhost binding, ShowError puts the warning into ErrorMessage, and
                    // HasError is then cleared. StartSessionAsync therefore still enters the
                    // waiting state, and the warning text stays visible.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        ShowError("Bound to localhost only — your phone won't be able to connect.\n" +
                                  "Try running OtterLedger as Administrator, or allow it through Windows Firewall."));
                    HasError = false;
                }

                // Handle incoming requests in background
                _ = Task.Run(async () =>
                {
                    // Requests are served one at a time, so a slow upload delays the next request.
                    // Stopping or closing the listener makes GetContextAsync throw, which is how
                    // the loop actually exits; the token is only checked between requests.
                    try
                    {
                        while (!_listenerCts.Token.IsCancellationRequested)
                        {
                            var context = await _listener.GetContextAsync();
                            try
                            {
                                // Each request is awaited inside its own catch, so one bad request
                                // leaves the loop running.
                                await HandleRequestAsync(context);
                            }
                            catch (Exception ex)
                            {
                                // A single failed request must not stop the listener
                                _logger.LogWarning(ex, "Error completing capture request");
                            }
                        }
                    }
                    catch (HttpListenerException)
                    {
                        // Expected when listener is stopped
                    }
                    catch (ObjectDisposedException)
                    {
                        // Expected when listener is closed
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in capture listener loop");
                    }
                }, _listenerCts.Token);

                // Returning here leaves the background loop running. The error below is reached
                // only when all three prefixes fail.
                return; // Success!
            }
            catch (HttpListenerException listenerEx)
            {
                _logger.LogWarning(listenerEx, "Failed to bind to {Prefix}", prefix);
                // The failed listener is closed and cleared before the next prefix is tried.
                _listener?.Close();
                _listener = null;
                continue;
            }
        }

        // All prefixes failed
        ShowError("Failed to start the capture server on any interface. Try running as Administrator.");
    }

    private async Task TryAddUrlReservationAsync(int port)
    {
        try
        {
            // Try to add URL ACL via netsh (may need elevation, but attempt silently)
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = "netsh",
                Arguments = $"http add urlacl url=http://+:{port}/ user=\"{Environment.UserDomainName}\\{Environment.UserName}\"",
                UseShellExecute = true,
                Verb = "runas", // Elevate
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            });
            // With shell execute, Process.Start can return null when no new process is started.
            if (process != null)
            {
                await process.WaitForExitAsync();
                _logger.LogInformation("URL reservation added for port {Port}", port);
            }
        }
        catch (Exception ex)
        {
            // Non-critical — listener will still try other prefixes
            _logger.LogDebug(ex, "Could not add URL reservation (user may have declined elevation)");
        }
    }

    /// <summary>
    /// Routes each request by method and path. CORS headers go on every response so the phone
    /// page's fetch is accepted, and an OPTIONS preflight gets an empty 200. The finally block
    /// closes the response on every route, including early returns and errors.
    /// </summary>
    private async Task HandleRequestAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;

        try
        {
            // A missing Url gives an empty path, which falls through to the 404.
            var path = request.Url?.AbsolutePath ?? "";

            // Add CORS headers for phone browser
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            response.Headers.Add("Access-Control-Allow-Headers", "Content-Type");

            if (request.HttpMethod == "OPTIONS")
            {
                response.StatusCode = 200;
                return;
            }

            // Serve camera page (embedded HTML form)
            if (path == $"/capture/{_sessionId}" && request.HttpMethod == "GET")
            {
                await ServeCameraPageAsync(response);
                return;
            }

            // Receive image
            if (path == $"/capture/{_sessionId}/upload" && request.HttpMethod == "POST")
            {
                await ReceiveImageAsync(request, response);
                return;
            }

            // For example, with session id abc123def456, GET /capture/abc123def456 serves the page
            // and POST /capture/abc123def456/upload receives the image. Any other method or path
            // lands here.
            response.StatusCode = 404;
            var msg = System.Text.Encoding.UTF8.GetBytes("Not found");
            response.ContentLength64 = msg.Length;
            await response.OutputStream.WriteAsync(msg);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling capture request");
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    /// <summary>
    /// Builds the upload URL from CaptureUrl, so the page posts back to the same host and port the
    /// phone loaded it from.
    /// </summary>
    private async Task ServeCameraPageAsync(HttpListenerResponse response)
    {
        var html = BuildCameraPageHtml($"{CaptureUrl}/upload");
        response.ContentType = "text/html; charset=utf-8";
        var bytes = System.Text.Encoding.UTF8.GetBytes(html);
        response.ContentLength64 = bytes.Length;
        await response.OutputStream.WriteAsync(bytes);
    }

    /// <summary>
    /// Returns a raw-string page in which the placeholder "{} " (braces then a space) inside the
    /// fetch call is replaced with uploadUrl. The script sends the chosen file as FormData field
    /// "image", and capture="environment" asks a phone browser to open the rear camera. The server
    /// parser does not check the field name.
    /// </summary>
    private static string BuildCameraPageHtml(string uploadUrl)
    {
        return """
        <!DOCTYPE html>
        <html>
        <head>
        <meta charset="utf-8">
        <meta name="viewport" content="width=device-width, initial-scale=1">
        <title>RenlaRa Capture</title>
        <style>
        *{margin:0;padding:0;box-sizing:border-box}
        body{font-family:-apple-system,BlinkMacSystemFont,'Segoe UI',sans-serif;background:#1a1a2e;color:#eee;padding:20px;display:flex;flex-direction:column;align-items:center;min-height:100vh}
        h1{font-size:1.4em;margin:20px 0 10px}
        p{color:#aaa;margin-bottom:20px;font-size:0.9em}
        .btn{background:#4361ee;color:#fff;border:none;padding:16px 32px;font-size:1.1em;border-radius:12px;cursor:pointer;width:100%;max-width:300px}
        .btn:active{background:#3a56d4}
        #status{margin-top:20px;padding:12px;border-radius:8px;text-align:center;display:none}
        .success{background:#1b4332;color:#95d5b2;display:block!important}
        .error{background:#3d0000;color:#ff6b6b;display:block!important}
        .uploading{background:#1a1a3e;color:#a2d2ff;display:block!important}
        input[type=file]{display:none}
        </style>
        </head>
        <body>
        <h1>RenlaRa Capture</h1>
        <p>Take a photo or select an image to send to RenlaRa</p>
        <input type="file" id="fi" accept="image/*" capture="environment">
        <button class="btn" onclick="document.getElementById('fi').click()">Take Photo</button>
        <div id="status"></div>
        <script>
        var s=document.getElementById('status'),f=document.getElementById('fi');
        f.addEventListener('change',async function(e){
        var file=e.target.files[0];if(!file)return;
        s.className='uploading';s.textContent='Uploading...';
        try{var fd=new FormData();fd.append('image',file);
        var r=await fetch('{} ',{method:'POST',body:fd});
        if(r.ok){s.className='success';s.textContent='Photo sent to RenlaRa!';}
        else{throw new Error('Upload failed: '+r.status);}
        }catch(err){s.className='error';s.textContent='Failed: '+err.message;}
        });
        </script>
        </body>
        </html>
        """.Replace("{} ", uploadUrl); // Replace placeholder with actual URL
    }

    /// <summary>
    /// A multipart body with a boundary goes to ParseMultipartAsync. A multipart type with no
    /// boundary leaves imageBytes null, which produces a 400. Any other content type is treated as
    /// the raw image. After storing the image, it answers the phone with JSON success and then
    /// switches the dialog to its success state.
    /// </summary>
    private async Task ReceiveImageAsync(HttpListenerRequest request, HttpListenerResponse response)
    {
        try
        {
            // Read the multipart form data
            var contentType = request.ContentType ?? "";
            byte[]? imageBytes = null;
            // A UTC timestamp in the form yyyyMMdd_HHmmss. It is kept when the upload supplies no
            // usable filename.
            var fileName = $"capture_{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg";

            if (contentType.Contains("multipart/form-data"))
            {
                // Parse multipart boundary
                var boundary = GetBoundary(contentType);
                if (boundary != null)
                {
                    (imageBytes, fileName) = await ParseMultipartAsync(request.InputStream, boundary, request.ContentEncoding);
                }
            }
            else
            {
                // Direct binary upload (fallback)
                using var ms = new MemoryStream();
                await request.InputStream.CopyToAsync(ms);
                imageBytes = ms.ToArray();
            }

            // Both a missing part and an empty body end here with a JSON 400 rather than storing
            // an empty file.
            if (imageBytes == null || imageBytes.Length == 0)
            {
                response.StatusCode = 400;
                var err = System.Text.Encoding.UTF8.GetBytes("{\"error\":\"No image data received\"}");
                response.ContentType = "application/json";
                response.ContentLength64 = err.Length;
                await response.OutputStream.WriteAsync(err);
                return;
            }

            // Store via attachment storage service
            var (storagePath, contentHash) = await _storageService.StoreFileAsync(fileName, imageBytes);

            // These are assigned before the phone gets its reply and before the dialog is asked to
            // close.
            CapturedStoragePath = storagePath;
            CapturedContentHash = contentHash;
            CapturedFileName = fileName;

            _logger.LogInformation("Captured image: {FileName} ({Size} bytes) -> {StoragePath}",
                fileName, imageBytes.Length, storagePath);

            // Signal success to the phone
            var successJson = System.Text.Encoding.UTF8.GetBytes("{\"success\":true}");
            response.ContentType = "application/json";
            response.ContentLength64 = successJson.Length;
            await response.OutputStream.WriteAsync(successJson);

            // Update the dialog on the UI thread
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Clearing IsWaiting also keeps TimeoutSessionAsync from reporting a timeout if
                // its delay ends during the close window.
                IsWaiting = false;
                IsSuccess = true;
                StatusMessage = "Photo received!";

                // Auto-close after brief success display
                _ = Task.Delay(500).ContinueWith(_ =>
                    Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Runs on the UI thread 500 ms after success. Stopping the listener also
                        // cancels the timeout timer.
                        StopListener();
                        RequestClose?.Invoke();
                    }));
            });
        }
        catch (Exception ex)
        {
            // The phone page sees this as a non-OK status and shows "Upload failed: 500".
            _logger.LogError(ex, "Error receiving captured image");
            response.StatusCode = 500;
            var err = System.Text.Encoding.UTF8.GetBytes($"{{\"error\":\"{ex.Message}\"}}");
            response.ContentType = "application/json";
            response.ContentLength64 = err.Length;
            await response.OutputStream.WriteAsync(err);
        }
    }

    /// <summary>
    /// Splits the header on semicolons and matches the key case-insensitively. For example,
    /// "multipart/form-data; boundary=\"abc\"" gives abc with the quotes trimmed. Returns null when
    /// no boundary parameter exists.
    /// </summary>
    private static string? GetBoundary(string contentType)
    {
        foreach (var part in contentType.Split(';'))
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                return trimmed["boundary=".Length..].Trim('"');
        }
        return null;
    }

    /// <summary>
    /// Reads the whole body into memory and decodes it as text to find the parts and their headers,
    /// then maps positions back to the raw bytes to copy the data. The first part with a header
    /// block and a following boundary is returned. If none qualifies, the result is null with the
    /// default name.
    /// </summary>
    private static async Task<(byte[]? bytes, string fileName)> ParseMultipartAsync(
        Stream inputStream, string boundary, System.Text.Encoding encoding)
    {
        using var ms = new MemoryStream();
        await inputStream.CopyToAsync(ms);
        var allBytes = ms.ToArray();

        var boundaryBytes = encoding.GetBytes("--" + boundary);
        var fileName = $"capture_{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg";

        // Simple multipart parser - find the file content between parts
        var content = encoding.GetString(allBytes);
        var parts = content.Split("--" + boundary);

        foreach (var part in parts)
        {
            if (part.Contains("Content-Disposition", StringComparison.OrdinalIgnoreCase))
            {
                // Extract filename
                var filenameMatch = System.Text.RegularExpressions.Regex.Match(
                    part, @"filename=""?([^"";\r\n]+)""?");
                if (filenameMatch.Success)
                {
                    // Keep only the last path segment of the name the browser sent
                    var name = filenameMatch.Groups[1].Value.Trim();
                    // Keeps the text after the last slash or backslash, so "C:\\pics\\IMG_1.jpg"
                    // becomes IMG_1.jpg and "../x.png" becomes x.png. Empty names, ".", ".." and
                    // names with invalid characters leave the default in place.
                    name = name[(name.LastIndexOfAny(['/', '\\']) + 1)..].Trim();
                    if (name.Length > 0 && name != "." && name != ".." &&
                        name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                        fileName = name;
                }

                // Find the start of binary data (after double CRLF)
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd >= 0)
                {
                    // The +4 skips the blank line that ends the headers. dataStart is a character
                    // index, so prefixBytes turns it into a byte count for encodings where
                    // characters take several bytes.
                    var dataStart = headerEnd + 4;

                    // Extract binary content from original allBytes using index
                    // We need to map the string position back to byte positions
                    var prefixBytes = encoding.GetByteCount(part[..dataStart]);
                    
                    // Find raw binary in original array
                    var rawStart = FindSubArray(allBytes, encoding.GetBytes(part[..Math.Min(40, part.Length)]), 0);
                    // rawStart is where this part begins in the raw body. It is found by searching
                    // from index 0 for the bytes of the part's first 40 characters, or fewer if
                    // the part is shorter.
                    if (rawStart >= 0)
                    {
                        var absoluteStart = rawStart + prefixBytes;
                        var nextBoundary = FindSubArray(allBytes, boundaryBytes, absoluteStart);
                        if (nextBoundary > absoluteStart)
                        {
                            // The data is followed by CRLF and then the boundary. For example,
                            // with absoluteStart 100 and the boundary at 1102, imgEnd is 1100 and
                            // 1000 bytes are copied.
                            var imgEnd = nextBoundary - 2; // exclude trailing \r\n
                            if (imgEnd > absoluteStart)
                            {
                                var imgData = new byte[imgEnd - absoluteStart];
                                Array.Copy(allBytes, absoluteStart, imgData, 0, imgData.Length);
                                return (imgData, fileName);
                            }
                        }
                    }
                }
            }
        }

        // No image part found
        return (null, fileName);
    }

    /// <summary>
    /// A plain forward scan that returns the first index at or after startIndex where every pattern
    /// byte matches, or -1 if there is none. For example, pattern {2,3} in {1,2,3} gives 1. A
    /// pattern longer than the remaining bytes skips the loop and returns -1.
    /// </summary>
    private static int FindSubArray(byte[] source, byte[] pattern, int startIndex = 0)
    {
        for (var i = startIndex; i <= source.Length - pattern.Length; i++)
        {
            var match = true;
            for (var j = 0; j < pattern.Length; j++)
            {
                if (source[i + j] != pattern[j]) { match = false; break; }
            }
            if (match) return i;
        }
        return -1;
    }

    /// <summary>
    /// Waits for the session timeout unless the token is cancelled first. It reports a timeout only
    /// if the dialog is still waiting, and it leaves the dialog open showing the error rather than
    /// closing it.
    /// </summary>
    private async Task TimeoutSessionAsync(CancellationToken ct)
    {
        try
        {
            await Task.Delay(SessionTimeout, ct);
            if (!ct.IsCancellationRequested && IsWaiting)
            {
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    ShowError("Session timed out after 5 minutes. Please try again.");
                    StopListener();
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when session completes or is cancelled
        }
    }

    /// <summary>
    /// Cancels the timeout first so the timer cannot fire during shutdown, then cancels the loop
    /// token. Stopping and closing the listener unblocks the pending GetContextAsync. A second call
    /// finds _listener null and only cancels and logs again.
    /// </summary>
    private void StopListener()
    {
        _timeoutCts?.Cancel();
        _listenerCts?.Cancel();
        try
        {
            _listener?.Stop();
            _listener?.Close();
        }
        catch
        {
            // Ignore errors during cleanup
        }
        _listener = null;
        _logger.LogInformation("Phone capture listener stopped");
    }

    /// <summary>
    /// Only updates the dialog state and leaves any running listener alone; callers that must end
    /// the session call StopListener themselves.
    /// </summary>
    private void ShowError(string message)
    {
        HasError = true;
        ErrorMessage = message;
        IsWaiting = false;
        StatusMessage = "Error";
    }

    /// <summary>
    /// Binding to port 0 makes the operating system choose a free port. The port number is read
    /// back, and the socket is released immediately.
    /// </summary>
    private static int GetAvailablePort()
    {
        // Get a random available port
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string? GetLanIpAddress()
    {
        try
        {
            // Collect IPv4 addresses of active, non-loopback, non-tunnel interfaces
            var candidates = new List<(string ip, int score)>();

            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                    continue;
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    continue;
                if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                    continue; // Skip VPN tunnels

                var props = ni.GetIPProperties();

                // Whether the interface has an IPv4 gateway
                var hasGateway = props.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                    !g.Address.Equals(IPAddress.Any));

                foreach (var addr in props.UnicastAddresses)
                {
                    if (addr.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;
                    if (IPAddress.IsLoopback(addr.Address))
                        continue;

                    var bytes = addr.Address.GetAddressBytes();

                    // Skip APIPA addresses (169.254.x.x) - means no DHCP configured
                    var isApipa = bytes[0] == 169 && bytes[1] == 254;
                    if (isApipa)
                        continue;

                    var score = 0;

                    // Prefer interfaces with gateway (real internet access)
                    if (hasGateway) score += 100;

                    // Prefer 192.168.x.x (most common home WiFi)
                    if (bytes[0] == 192 && bytes[1] == 168) score += 50;
                    else if (bytes[0] == 10) score += 40;
                    else if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31) score += 30;

                    // Prefer WiFi over Ethernet (laptops more likely on WiFi)
                    if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                        score += 20;
                    else if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                        score += 10;

                    candidates.Add((addr.Address.ToString(), score));
                }
            }

            // Return the best candidate
            return candidates.OrderByDescending(c => c.score).Select(c => c.ip).FirstOrDefault();
        }
        catch
        {
            // Ignore
        }

        return null;
    }

    /// <summary>
    /// Stops the session and closes the dialog. The Captured properties keep whatever they already
    /// hold.
    /// </summary>
    [RelayCommand]
    public void Cancel()
    {
        StopListener();
        RequestClose?.Invoke();
    }
}
