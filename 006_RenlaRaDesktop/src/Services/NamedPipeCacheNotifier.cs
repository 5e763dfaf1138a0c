using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Cache invalidations between running RenlaRa processes. Each process listens on its own named
/// pipe, "RenlaRa.CacheSync.{process id}"; a broadcast connects to the pipe of every other process
/// with the same process name and writes one line: cache type, sender id and source, separated by
/// '|'. A process that does not answer within the connect timeout is skipped.
/// </summary>
public sealed class NamedPipeCacheNotifier : IInterProcessCacheNotifier
{
    private const string PipePrefix = "RenlaRa.CacheSync.";
    private const int ConnectTimeoutMs = 250;

    private readonly ILogger<NamedPipeCacheNotifier> _logger;
    private readonly string _senderId = Environment.ProcessId.ToString();
    private CancellationTokenSource? _cts;
    private Task? _listenTask;

    public event EventHandler<RemoteCacheInvalidatedEventArgs>? RemoteCacheInvalidated;

    public NamedPipeCacheNotifier(ILogger<NamedPipeCacheNotifier> logger)
    {
        _logger = logger;
    }

    private static string PipeName(int processId) => PipePrefix + processId;

    public Task StartAsync(CancellationToken ct = default)
    {
        // Starting twice keeps the listener that is already running.
        if (_listenTask != null)
        {
            return Task.CompletedTask;
        }

        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _cts.Token;
        _listenTask = Task.Run(() => ListenLoopAsync(token), token);
        _logger.LogInformation("[CacheSync] Listening on pipe {Pipe}", PipeName(Environment.ProcessId));
        return Task.CompletedTask;
    }

    private async Task ListenLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(
                    PipeName(Environment.ProcessId),
                    PipeDirection.In,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(ct);

                using var reader = new StreamReader(server, Encoding.UTF8);
                var line = await reader.ReadLineAsync(ct);
                if (line != null)
                {
                    HandleMessage(line);
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // A broken connection from one sender must not stop the listener.
                _logger.LogDebug(ex, "[CacheSync] Error while receiving an invalidation");
            }
        }
    }

    private void HandleMessage(string line)
    {
        var parts = line.Split('|', 3);
        if (parts.Length < 2 || !Enum.TryParse<CacheType>(parts[0], out var cacheType))
        {
            _logger.LogDebug("[CacheSync] Ignored malformed message: {Message}", line);
            return;
        }

        // A message from this process itself is never acted on.
        if (parts[1] == _senderId)
        {
            return;
        }

        RemoteCacheInvalidated?.Invoke(this, new RemoteCacheInvalidatedEventArgs
        {
            CacheType = cacheType,
            SenderId = parts[1],
            Source = parts.Length > 2 && parts[2].Length > 0 ? parts[2] : null
        });
    }

    public async Task BroadcastInvalidationAsync(CacheType cacheType, string? source = null)
    {
        // Line breaks would end the one-line message early.
        var message = $"{cacheType}|{_senderId}|{source?.Replace('\n', ' ').Replace('\r', ' ')}";

        using var current = Process.GetCurrentProcess();
        foreach (var process in Process.GetProcessesByName(current.ProcessName))
        {
            using (process)
            {
                if (process.Id == current.Id)
                {
                    continue;
                }

                try
                {
                    await using var client = new NamedPipeClientStream(
                        ".", PipeName(process.Id), PipeDirection.Out, PipeOptions.Asynchronous);
                    await client.ConnectAsync(ConnectTimeoutMs);
                    await using var writer = new StreamWriter(client, new UTF8Encoding(false));
                    await writer.WriteLineAsync(message);
                    await writer.FlushAsync();
                }
                catch (Exception ex) when (ex is TimeoutException or IOException or UnauthorizedAccessException)
                {
                    _logger.LogDebug(ex, "[CacheSync] Process {ProcessId} did not take the invalidation", process.Id);
                }
            }
        }
    }

    public async Task StopAsync()
    {
        if (_cts == null || _listenTask == null)
        {
            return;
        }

        _cts.Cancel();
        try
        {
            await _listenTask;
        }
        catch (OperationCanceledException)
        {
        }

        _listenTask = null;
        _logger.LogInformation("[CacheSync] Listener stopped");
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
