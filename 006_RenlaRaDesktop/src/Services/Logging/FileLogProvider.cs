/*
 * Serves log records read from the local log file. GetLogsAsync takes the tail of the file through
 * a cache keyed on path, row limit and last write time. It turns each line into a record by
 * scanning for a bracketed level token and a leading timestamp, then applies the query's error,
 * level and search filters in memory. A missing file or a failed read comes back as a single
 * message line rather than an exception.
 */
using System.IO;

namespace RenlaRa.Desktop.Services.Logging;

public class FileLogProvider : ILogProvider
{
    private readonly object _cacheLock = new();
    private string? _cachedPath;
    private DateTime _cachedLastWriteTimeUtc;
    private int _cachedMaxRows;
    private List<string>? _cachedRawLines;

    private const string NoLogFileMessage = "No log file found. The log file will be created when the application logs its first message.";

    /// <summary>
    /// A local file has no machine column, so filtering by machine is not offered.
    /// </summary>
    public bool SupportsMachineFilter => false;

    public string SourceDescription => "Local log file";

    public Task<IReadOnlyList<LogRecord>> GetLogsAsync(LogQuery query, CancellationToken ct = default)
    {
        var records = ReadRawLines(query.MaxRows)
            .Select(ParseLogLine);

        // ErrorsOnly overrides Levels, and its test is a plain substring match: any line
        // containing the word Error or Exception passes, including the error lines made by
        // ReadRawLines.
        if (query.ErrorsOnly)
        {
            records = records.Where(r =>
                r.RawLine.Contains("[ERR]") ||
                r.RawLine.Contains("[FTL]") ||
                r.RawLine.Contains("Exception") ||
                r.RawLine.Contains("Error"));
        }
        else if (query.Levels is not null)
        {
            // Lines with no recognized level token are kept whenever at least one level is
            // selected; an empty set drops every line.
            records = records.Where(r => r.Level == LogLevel.Unknown ? query.Levels.Count > 0 : query.Levels.Contains(r.Level));
        }

        if (!string.IsNullOrWhiteSpace(query.SearchText))
        {
            // Matches case-insensitively anywhere in the raw line, after any level filtering.
            records = records.Where(r => r.RawLine.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase));
        }

        // ToList runs the deferred parsing and filtering once, before the result is returned.
        return Task.FromResult<IReadOnlyList<LogRecord>>(records.ToList());
    }

    public Task<IReadOnlyList<string>> GetMachineNamesAsync(CancellationToken ct = default)
    {
        // No machine column to distinguish — all lines come from this process's log file.
        return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
    }

    public Task<LogSourceInfo> GetSourceInfoAsync(CancellationToken ct = default)
    {
        var fileInfo = LoggingConfiguration.GetLogFileInfo();
        // When the main log is missing, the log directory is reported with no size.
        if (fileInfo.MainLogExists && !string.IsNullOrEmpty(fileInfo.MainLogPath))
            return Task.FromResult(new LogSourceInfo(SourceDescription, fileInfo.MainLogSize, fileInfo.MainLogPath, true));

        return Task.FromResult(new LogSourceInfo(SourceDescription, null, LoggingConfiguration.LogDirectory, false));
    }

    private List<string> ReadRawLines(int maxRows)
    {
        try
        {
            var logFileInfo = LoggingConfiguration.GetLogFileInfo();
            if (logFileInfo.MainLogExists && !string.IsNullOrEmpty(logFileInfo.MainLogPath))
                return ReadLastLinesCached(logFileInfo.MainLogPath, maxRows);

            // This message is parsed like any log line and becomes an Unknown-level record.
            return new List<string> { NoLogFileMessage };
        }
        catch (Exception ex)
        {
            return new List<string> { $"Error reading log file: {ex.Message}" };
        }
    }

    private List<string> ReadLastLinesCached(string filePath, int maxRows)
    {
        // The write time is read outside the lock; any append changes it and forces a reread on
        // the next call.
        var lastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath);
        lock (_cacheLock)
        {
            // All four keys must match, so changing only maxRows rereads an unchanged file.
            if (_cachedRawLines is not null
                && _cachedMaxRows == maxRows
                && _cachedPath == filePath
                && _cachedLastWriteTimeUtc == lastWriteTimeUtc)
            {
                // Every cache hit returns the same list instance, which GetLogsAsync only reads.
                return _cachedRawLines;
            }

            // An error line from ReadLastLines is cached like real content until the write time or
            // row limit changes.
            var lines = ReadLastLines(filePath, maxRows);
            _cachedPath = filePath;
            _cachedMaxRows = maxRows;
            _cachedLastWriteTimeUtc = lastWriteTimeUtc;
            _cachedRawLines = lines;
            return lines;
        }
    }

    /// <summary>
    /// Tokens are checked in the order DBG, INF, WRN, ERR, FTL, and the first match wins.
    /// </summary>
    private static LogRecord ParseLogLine(string line)
    {
        // We parse the log level specifically from the serilog render template "[LVL]"
        // We look at the specific bracketed token to determine the level and avoid false positives from generic texts
        var level = line.Contains("[DBG]") ? LogLevel.Debug :
                    line.Contains("[INF]") ? LogLevel.Information :
                    line.Contains("[WRN]") ? LogLevel.Warning :
                    line.Contains("[ERR]") ? LogLevel.Error :
                    line.Contains("[FTL]") ? LogLevel.Fatal :
                    LogLevel.Unknown;

        var timestamp = TryParseLeadingTimestamp(line);

        // File lines are not split further, so Message and RawLine both hold the whole line.
        return new LogRecord(
            Timestamp: timestamp,
            Level: level,
            Message: line,
            SourceContext: null,
            MachineName: null,
            Exception: null,
            RawLine: line);
    }

    private static DateTimeOffset TryParseLeadingTimestamp(string line)
    {
        var bracket = line.IndexOf('[');
        // Text before the first '[' is tried as the timestamp; a line starting with '[' or without
        // one fails the bracket > 0 test.
        if (bracket > 0 && DateTimeOffset.TryParse(line[..bracket].Trim(), out var ts))
            return ts;

        // MinValue marks lines with no parsable timestamp.
        return DateTimeOffset.MinValue;
    }

    private static List<string> ReadLastLines(string filePath, int lineCount)
    {
        try
        {
            // FileShare.ReadWrite lets the file be read while another handle holds it open for
            // writing.
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(fileStream);
            var allLines = new List<string>();

            string? line;
            // The whole file is read into memory before the tail is taken.
            while ((line = reader.ReadLine()) != null)
            {
                allLines.Add(line);
            }

            // For 1200 lines and lineCount 500, skipCount is 700 and the last 500 lines are kept.
            var skipCount = Math.Max(0, allLines.Count - lineCount);
            var result = allLines.Skip(skipCount).ToList();
            if (allLines.Count > lineCount)
            {
                // The header makes the result one entry longer than lineCount.
                result.Insert(0, $"... (showing last {lineCount} lines of {allLines.Count} total) ...");
            }
            return result;
        }
        catch (Exception ex)
        {
            return new List<string> { $"Error reading file: {ex.Message}" };
        }
    }
}
