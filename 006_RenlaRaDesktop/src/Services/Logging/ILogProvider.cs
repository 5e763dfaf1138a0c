/*
 * Defines the contract for querying a log source, with immutable records for a query, a parsed log
 * line and a description of the source.
 */
namespace RenlaRa.Desktop.Services.Logging;

public record LogRecord(
    DateTimeOffset Timestamp,
    LogLevel Level,
    string Message,
    string? SourceContext,
    string? MachineName,
    string? Exception,
    string RawLine);

/// <summary>
/// Only MaxRows is required; every filter defaults to none.
/// </summary>
public record LogQuery(
    int MaxRows,
    string? SearchText = null,
    IReadOnlySet<LogLevel>? Levels = null,
    bool ErrorsOnly = false,
    string? MachineName = null,
    DateTimeOffset? Since = null);

/// <summary>
/// When Exists is false, SizeBytes may be null.
/// </summary>
public record LogSourceInfo(
    string Description,
    long? SizeBytes,
    string? Path,
    bool Exists);

public interface ILogProvider
{
    bool SupportsMachineFilter { get; }
    string SourceDescription { get; }

    Task<IReadOnlyList<LogRecord>> GetLogsAsync(LogQuery query, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetMachineNamesAsync(CancellationToken ct = default);
    Task<LogSourceInfo> GetSourceInfoAsync(CancellationToken ct = default);
}
