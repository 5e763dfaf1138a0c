using System.Data;
using System.Data.Common;
using System.Text.Json;
using System.Threading.Channels;
using RenlaRa.Application.Common.Interfaces;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;

namespace RenlaRa.Desktop.Services.Logging;

/// <summary>
/// Persists every Serilog log event into the database's <c>AppLogs</c> table. Write-only: connections come from the active database
/// provider configuration.
///
/// <para>
/// The sink is always registered in the Serilog pipeline, but does nothing until <see cref="Activate"/> is called (once the database has
/// been prepared and the provider is known) and never depends on any other service, so there is no DI or circular-dependency concern.
/// </para>
///
/// <para>
/// Writes go through a bounded channel drained by a dedicated background task: <see cref="Emit"/> never blocks the caller (notably the UI
/// thread), and a logging outage can never take down the application. If the database is unreachable or insert latency falls behind, the
/// oldest pending records are dropped rather than queuing without bound.
/// </para>
/// </summary>
public sealed class DatabaseLogSink : ILogEventSink, IDisposable
{
    /// <summary>
    /// Up to 10000 events wait in memory; when full, DropOldest evicts the oldest so that Emit
    /// never waits.
    /// </summary>
    private const int ChannelCapacity = 10000;
    private const int MaxBatchSize = 500;
    private static readonly TimeSpan BatchWindow = TimeSpan.FromMilliseconds(1500);

    internal const string InsertSql =
        "INSERT INTO \"AppLogs\"\r\n" +
        "    (\"Id\",\"Timestamp\",\"Level\",\"Message\",\"MessageTemplate\",\"Exception\",\"SourceContext\",\"MachineName\",\"UserName\",\"AppVersion\",\"ProcessId\",\"Properties\")\r\n" +
        "VALUES\r\n" +
        "    (@Id,@Timestamp,@Level,@Message,@MessageTemplate,@Exception,@SourceContext,@MachineName,@UserName,@AppVersion,@ProcessId,@Properties)";

    /// <summary>
    /// These properties are stored in their own columns (Application is simply left out) and are
    /// excluded from the Properties JSON so they are not stored twice.
    /// </summary>
    private static readonly HashSet<string> KnownPropertyNames = new(StringComparer.Ordinal)
    {
        "SourceContext", "MachineName", "UserName", "AppVersion", "ProcessId", "Application"
    };

    private readonly Channel<LogEvent> _channel;
    private readonly Task _writerTask;
    private readonly CancellationTokenSource _cts = new();

    // Volatile fields are only written at startup/shutdown (Activate/Deactivate/Dispose) while the background writer reads them.
    private volatile bool _isActive;
    /// <summary>True while a server database is open and the sink writes to it.</summary>
    public bool IsActive => _isActive;
    /// <summary>
    /// Set only while a batch is inside WriteBatchAsync; FlushAsync needs it because events already
    /// taken from the channel no longer appear in Reader.Count.
    /// </summary>
    private volatile bool _writeInProgress;
    private volatile IDatabaseProviderConfiguration? _providerConfig;
    private volatile string? _connectionString;
    private volatile bool _disposed;

    public DatabaseLogSink()
    {
        _channel = Channel.CreateBounded<LogEvent>(new BoundedChannelOptions(ChannelCapacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            SingleWriter = false
        });

        // The writer starts at construction and waits idle until events arrive; Emit drops
        // everything until Activate, so nothing is queued before then.
        _writerTask = Task.Run(() => ProcessQueueAsync(_cts.Token));
    }

    /// <summary>
    /// Activates the sink. Until this is called every event is silently discarded, so it is safe to call before the database has been
    /// prepared; call it as soon as both the provider and a prepared connection string are known (e.g. right after migrations).
    /// </summary>
    public void Activate(IDatabaseProviderConfiguration providerConfig, string connectionString)
    {
        ArgumentNullException.ThrowIfNull(providerConfig);
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentException("Connection string must not be empty.", nameof(connectionString));
        }

        // Provider and connection string are assigned before _isActive, so a writer that sees the
        // sink active also finds them set.
        _providerConfig = providerConfig;
        _connectionString = connectionString;
        _isActive = true;
    }

    /// <summary>
    /// Deactivates the sink and discards anything still queued (letting the background task skip, without writing, whatever batch it is
    /// already holding), so events logged from this point on go nowhere. Used when the user switches databases mid-session.
    /// </summary>
    public void Deactivate()
    {
        _isActive = false;
        _providerConfig = null;
        _connectionString = null;

        // Deactivate does not stop a batch already being written; WriteBatchAsync checks _isActive
        // only once before opening its connection.
        while (_channel.Reader.TryRead(out _))
        {
            // Drain anything still queued; the background task checks _isActive before writing.
        }
    }

    /// <inheritdoc />
    public void Emit(LogEvent logEvent)
    {
        if (!_isActive)
        {
            return;
        }

        // Never blocks the caller (UI thread included); the oldest pending record is dropped once the channel is full.
        _channel.Writer.TryWrite(logEvent);
    }

    /// <summary>
    /// Waits until every event queued so far has been written (or <paramref name="timeout"/> elapses, or the sink is Deactivated meanwhile,
    /// in which case queued events are discarded rather than written). Intended for tests and short-lived CLI invocations, which would
    /// otherwise exit before the background writer has drained the queue; the long-lived UI does not need to call this. Returns false on
    /// timeout.
    /// </summary>
    public async Task<bool> FlushAsync(TimeSpan? timeout = null)
    {
        var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(5));

        while (DateTime.UtcNow < deadline)
        {
            // An empty channel with no write running means done, but a batch taken between these
            // two reads can make this return true early.
            if (_channel.Reader.Count == 0 && !_writeInProgress)
            {
                return true;
            }

            await Task.Delay(20).ConfigureAwait(false);
        }

        return false;
    }

    private async Task ProcessQueueAsync(CancellationToken ct)
    {
        var batch = new List<LogEvent>(MaxBatchSize);

        try
        {
            // Block until the first event arrives, then collect what is already queued into one batch, up to MaxBatchSize or until
            // BatchWindow has elapsed. WaitToReadAsync returns false once the writer has been completed and everything has been read.
            while (await _channel.Reader.WaitToReadAsync(ct).ConfigureAwait(false))
            {
                batch.Clear();
                var windowEnd = DateTime.UtcNow + BatchWindow;

                // The window is checked only after each read succeeds, so a batch ends when the
                // queue is empty, at 500 events, or after 1.5s of continuous reading, whichever
                // comes first.
                while (batch.Count < MaxBatchSize && _channel.Reader.TryRead(out var next))
                {
                    batch.Add(next);

                    if (DateTime.UtcNow >= windowEnd)
                    {
                        break;
                    }
                }

                if (batch.Count > 0)
                {
                    _writeInProgress = true;
                    try
                    {
                        // One connection and one transaction per batch: a failure rolls back the
                        // whole batch, and those events are lost rather than retried.
                        await WriteBatchAsync(batch, ct).ConfigureAwait(false);
                    }
                    finally
                    {
                        _writeInProgress = false;
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Shutdown via Dispose.
        }
        catch (Exception ex)
        {
            SelfLog.WriteLine("DatabaseLogSink: queue processor terminated unexpectedly: {0}", ex);
        }
    }

    private async Task WriteBatchAsync(List<LogEvent> batch, CancellationToken ct)
    {
        // Fields are copied into locals once, so a concurrent Deactivate cannot null them halfway
        // through the batch.
        var providerConfig = _providerConfig;
        var connectionString = _connectionString;

        if (!_isActive || providerConfig == null || connectionString == null)
        {
            return;
        }

        try
        {
            await using var connection = providerConfig.CreateConnection(connectionString);
            await connection.OpenAsync(ct).ConfigureAwait(false);

            await using var transaction = await connection.BeginTransactionAsync(ct).ConfigureAwait(false);

            foreach (var logEvent in batch)
            {
                await using var command = connection.CreateCommand();
                command.CommandText = InsertSql;
                command.Transaction = transaction;
                AddParameters(command, logEvent);
                await command.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }

            await transaction.CommitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so ProcessQueueAsync ends quietly on Dispose instead of
            // logging it as a write failure.
            throw;
        }
        catch (Exception ex)
        {
            // Swallow rather than propagate: Serilog would otherwise route the failure to the other sinks as an ordinary
            // log event, or (worse) this task could die and silently stop draining the channel for the session.
            SelfLog.WriteLine("DatabaseLogSink: failed to write {0} log event(s) to AppLogs: {1}", batch.Count, ex);
        }
    }

    internal static void AddParameters(DbCommand command, LogEvent logEvent)
    {
        AddParameter(command, "@Id", DbType.Guid, Guid.NewGuid());
        // Stored in UTC; the reader renders zzz from this value, which typically shows +00:00.
        AddParameter(command, "@Timestamp", DbType.DateTimeOffset, logEvent.Timestamp.ToUniversalTime());
        AddParameter(command, "@Level", DbType.String, logEvent.Level.ToString());
        AddParameter(command, "@Message", DbType.String, logEvent.RenderMessage());
        AddParameter(command, "@MessageTemplate", DbType.String, logEvent.MessageTemplate.Text);
        AddParameter(command, "@Exception", DbType.String, logEvent.Exception?.ToString());
        AddParameter(command, "@SourceContext", DbType.String, GetStringProperty(logEvent, "SourceContext"));
        // Falls back to this process's machine name so that the viewer's machine filter can still
        // group events without the enricher property.
        AddParameter(command, "@MachineName", DbType.String, GetStringProperty(logEvent, "MachineName") ?? Environment.MachineName);
        AddParameter(command, "@UserName", DbType.String, GetStringProperty(logEvent, "UserName"));
        AddParameter(command, "@AppVersion", DbType.String, GetStringProperty(logEvent, "AppVersion"));
        // Only a boxed int is recognised; a ProcessId logged as any other numeric type is stored
        // as NULL.
        AddParameter(command, "@ProcessId", DbType.Int32, GetIntProperty(logEvent, "ProcessId"));
        AddParameter(command, "@Properties", DbType.String, BuildExtraPropertiesJson(logEvent));
    }

    private static void AddParameter(DbCommand command, string name, DbType dbType, object? value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.DbType = dbType;
        // A null value becomes DBNull because ADO.NET providers do not accept a CLR null as a
        // parameter value.
        parameter.Value = value ?? DBNull.Value;
        command.Parameters.Add(parameter);
    }

    private static string? GetStringProperty(LogEvent logEvent, string propertyName)
    {
        return logEvent.Properties.TryGetValue(propertyName, out var value)
            && value is ScalarValue { Value: string text }
                ? text
                : null;
    }

    private static int? GetIntProperty(LogEvent logEvent, string propertyName)
    {
        return logEvent.Properties.TryGetValue(propertyName, out var value)
            && value is ScalarValue { Value: int number }
                ? number
                : null;
    }

    private static string? BuildExtraPropertiesJson(LogEvent logEvent)
    {
        Dictionary<string, string>? extras = null;

        foreach (var property in logEvent.Properties)
        {
            if (KnownPropertyNames.Contains(property.Key))
            {
                continue;
            }

            extras ??= new Dictionary<string, string>();
            // ToString renders Serilog's own formatting, so string values keep their quotes, e.g.
            // "\"abc\"".
            extras[property.Key] = property.Value.ToString();
        }

        // Returns null instead of "{}" when there are no extra properties, so the column stays
        // NULL.
        return extras == null ? null : JsonSerializer.Serialize(extras);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Complete the channel and cancel the background task, then wait briefly for it.
        _channel.Writer.TryComplete();
        _cts.Cancel();

        try
        {
            // The wait is capped at 2s so shutdown cannot hang on a slow database, and any
            // exception is ignored.
            _writerTask.Wait(TimeSpan.FromSeconds(2));
        }
        catch
        {
            // Best effort.
        }

        _cts.Dispose();
    }
}
