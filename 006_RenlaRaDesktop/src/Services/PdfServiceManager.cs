/*
 * Keeps a local PDF extraction service reachable for the app. EnsureRunningAsync first probes the
 * health endpoint and accepts any service that answers there. Only when the probe fails does it
 * launch the installed program and poll health until it answers or the startup timeout passes.
 * IsRunning follows the latest health probe, while IsServiceUnavailable and StatusMessage report
 * the outcome of the last start attempt. A semaphore lets only one start attempt run at a time,
 * and Stop and Dispose kill only a process this class launched.
 */
using System.Diagnostics;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Starts and stops the local PDF extraction service. The service is reached at the address the
/// "PdfExtraction:ServiceUrl" setting gives (default http://localhost:8100); when nothing answers
/// there, the service program installed under the roaming "RenlaRa/pdf-service" folder is started
/// and polled until its health check answers.
/// </summary>
public sealed class PdfServiceManager : IPdfServiceManager, IDisposable
{
    /// <summary>
    /// With a 500 ms poll interval, this 30-second limit allows about 60 health probes before
    /// startup is declared failed.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

    private readonly string _serviceUrl;
    private readonly IChatAISettingsProvider? _aiSettings;
    private readonly ILogger<PdfServiceManager> _logger;
    /// <summary>
    /// The short timeout makes a probe of a dead or hung port fail within 3 seconds;
    /// CheckHealthAsync treats that timeout as not running.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(3) };
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private Process? _process;

    public PdfServiceManager(
        IConfiguration configuration,
        ILogger<PdfServiceManager> logger,
        IChatAISettingsProvider? aiSettings = null)
    {
        _logger = logger;
        _aiSettings = aiSettings;
        _serviceUrl = (configuration.GetSection("PdfExtraction")["ServiceUrl"] ?? "http://localhost:8100").TrimEnd('/');
    }

    /// <summary>With no AI settings provider the service counts as enabled.</summary>
    public bool IsEnabled => _aiSettings?.IsPdfExtractionServiceEnabled ?? true;

    public bool IsRunning { get; private set; }

    public bool IsServiceUnavailable { get; private set; }

    public string StatusMessage { get; private set; } = "Not started";

    /// <summary>Folder the service program is installed in.</summary>
    public static string ServiceDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenlaRa", "pdf-service");

    public async Task EnsureRunningAsync(CancellationToken ct = default)
    {
        // Concurrent callers wait here; a second caller then usually finds the service healthy at
        // its first probe and launches nothing.
        await _startLock.WaitAsync(ct);
        try
        {
            if (!IsEnabled)
            {
                IsRunning = false;
                StatusMessage = "Disabled in settings";
                return;
            }

            // A service that already answers, even one started outside this manager, is used as is
            // and no process is launched.
            if (await CheckHealthAsync(ct))
            {
                IsServiceUnavailable = false;
                StatusMessage = "Running";
                return;
            }

            var executable = FindServiceExecutable();
            if (executable == null)
            {
                IsServiceUnavailable = true;
                StatusMessage = $"Not installed (no service program in {ServiceDirectory})";
                _logger.LogWarning("PDF service is not running at {Url} and no service program was found in {Dir}",
                    _serviceUrl, ServiceDirectory);
                return;
            }

            StartProcess(executable);

            var deadline = DateTime.UtcNow + StartupTimeout;
            while (DateTime.UtcNow < deadline)
            {
                // Cancelling the token during this delay throws out of the method, and the finally
                // block still releases the lock.
                await Task.Delay(PollInterval, ct);
                // A process that has exited cannot answer, so polling stops early instead of
                // waiting out the full timeout.
                if (_process is { HasExited: true })
                {
                    break;
                }

                if (await CheckHealthAsync(ct))
                {
                    IsServiceUnavailable = false;
                    StatusMessage = "Running";
                    _logger.LogInformation("PDF service started at {Url}", _serviceUrl);
                    return;
                }
            }

            // Reached on timeout or early exit; the launched process is killed so a half-started
            // service does not keep running.
            StopProcess();
            IsServiceUnavailable = true;
            StatusMessage = "Failed to start";
            _logger.LogWarning("PDF service did not answer at {Url} within {Timeout}s", _serviceUrl, StartupTimeout.TotalSeconds);
        }
        finally
        {
            _startLock.Release();
        }
    }

    public void Stop()
    {
        StopProcess();
        IsRunning = false;
        StatusMessage = "Stopped";
    }

    public async Task<bool> CheckHealthAsync(CancellationToken ct = default)
    {
        try
        {
            using var response = await _httpClient.GetAsync($"{_serviceUrl}/health", ct);
            // Any non-success status, such as a 503 from a service still starting, counts as not
            // running.
            IsRunning = response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            IsRunning = false;
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            // The request timed out rather than being cancelled by the caller.
            IsRunning = false;
        }

        return IsRunning;
    }

    private static string? FindServiceExecutable()
    {
        // Only the Windows build of the program carries the .exe extension.
        var name = OperatingSystem.IsWindows() ? "pdf-service.exe" : "pdf-service";
        var path = Path.Combine(ServiceDirectory, name);
        return File.Exists(path) ? path : null;
    }

    private void StartProcess(string executable)
    {
        // Any earlier process is stopped first, so _process never loses track of a running child.
        StopProcess();
        var startInfo = new ProcessStartInfo(executable)
        {
            WorkingDirectory = ServiceDirectory,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // The service learns where to listen from the same setting the clients use.
        startInfo.Environment["PDF_SERVICE_URL"] = _serviceUrl;
        // Process.Start can return null, which is why the log line reads the id through a null
        // check.
        _process = Process.Start(startInfo);
        _logger.LogInformation("Started PDF service process {Path} (pid {Pid})", executable, _process?.Id);
    }

    /// <summary>Only a process this manager started is stopped; a service started elsewhere keeps running.</summary>
    private void StopProcess()
    {
        if (_process == null)
        {
            return;
        }

        try
        {
            if (!_process.HasExited)
            {
                // Killing the whole tree also ends child processes; the wait is capped at 5
                // seconds.
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit(5000);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to stop the PDF service process");
        }
        finally
        {
            // The handle is disposed and cleared even when Kill throws, so later calls see no
            // tracked process.
            _process.Dispose();
            _process = null;
        }
    }

    public void Dispose()
    {
        StopProcess();
        _httpClient.Dispose();
        _startLock.Dispose();
    }
}
