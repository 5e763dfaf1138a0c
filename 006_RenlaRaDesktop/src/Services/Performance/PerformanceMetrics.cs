/*
 * Measures application startup and named operations. MarkStartupBegin starts a stopwatch and
 * MarkStartupComplete stops it, so they are meant to be called in that order; a Complete with no
 * Begin records zero. TimeOperation hands out a timer whose Dispose feeds RecordOperation, which
 * keeps a rolling window of durations per operation name under _lock. GetOperationStats and
 * GetAllStats compute statistics on demand from those windows, and LogSummary writes them out
 * through the logger.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services.Performance;

/// <summary>
/// Collects performance metrics for application operations.
/// </summary>
public class PerformanceMetrics : IPerformanceMetrics
{
    private readonly ILogger<PerformanceMetrics> _logger;
    private readonly Stopwatch _appStartupWatch = new();
    /// <summary>
    /// Per-name duration windows, oldest first, each capped at 100 samples; only touched while
    /// holding _lock.
    /// </summary>
    private readonly Dictionary<string, List<TimeSpan>> _operationHistory = new();
    private readonly object _lock = new();
    private DateTime? _appStartTime;
    private TimeSpan? _startupDuration;

    public PerformanceMetrics(ILogger<PerformanceMetrics> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public void MarkStartupBegin()
    {
        _appStartTime = DateTime.UtcNow;
        _appStartupWatch.Start();
        _logger.LogInformation("Application startup began at {StartTime}", _appStartTime);
    }

    /// <inheritdoc />
    public void MarkStartupComplete()
    {
        _appStartupWatch.Stop();
        _startupDuration = _appStartupWatch.Elapsed;

        // The threshold is inclusive: exactly 3.00s reports PASS, and 3.01s reports FAIL.
        string status = _startupDuration.Value.TotalSeconds <= 3 ? "PASS" : "FAIL";
        _logger.LogInformation(
            "Application startup completed in {Duration:F2}s [{Status}] (Target: < 3s)",
            _startupDuration.Value.TotalSeconds,
            status);
    }

    /// <inheritdoc />
    public TimeSpan? StartupDuration => _startupDuration;

    /// <inheritdoc />
    public IDisposable TimeOperation(string operationName, int? itemCount = null)
    {
        return new OperationTimer(this, operationName, itemCount);
    }

    internal void RecordOperation(string operationName, TimeSpan duration, int? itemCount)
    {
        lock (_lock)
        {
            if (!_operationHistory.TryGetValue(operationName, out var history))
            {
                history = new List<TimeSpan>();
                _operationHistory[operationName] = history;
            }

            history.Add(duration);

            // Keep only last 100 samples per operation
            if (history.Count > 100)
            {
                // Dropping index 0 removes the oldest sample, keeping the window at 100 once it
                // has filled.
                history.RemoveAt(0);
            }
        }

        // Logging happens after the lock is released, so slow log output never holds up other
        // recorders.
        if (itemCount.HasValue)
        {
            // With a zero duration this division yields Infinity, or NaN for zero items, rather
            // than throwing.
            double itemsPerSecond = itemCount.Value / duration.TotalSeconds;
            _logger.LogDebug(
                "Operation '{Operation}' completed: {Duration:F3}s for {Count} items ({Rate:F0} items/sec)",
                operationName,
                duration.TotalSeconds,
                itemCount.Value,
                itemsPerSecond);
        }
        else
        {
            _logger.LogDebug(
                "Operation '{Operation}' completed: {Duration:F3}s",
                operationName,
                duration.TotalSeconds);
        }
    }

    /// <inheritdoc />
    public OperationStats? GetOperationStats(string operationName)
    {
        lock (_lock)
        {
            if (!_operationHistory.TryGetValue(operationName, out var history) || history.Count == 0)
            {
                return null;
            }

            // The sort runs on a copy, so the history keeps arrival order for the oldest-first
            // trimming.
            var sorted = history.OrderBy(t => t).ToList();

            // Indexes are taken from the sorted copy. With 4 samples the median is index 2, the
            // upper middle value. P95 is index (int)(n × 0.95), which gives 95 for 100 samples and
            // 9 (the maximum) for 10; it is always below n, so it stays in range.
            return new OperationStats
            {
                OperationName = operationName,
                SampleCount = history.Count,
                Min = sorted[0],
                Max = sorted[^1],
                Average = TimeSpan.FromTicks((long)history.Average(t => t.Ticks)),
                Median = sorted[sorted.Count / 2],
                P95 = sorted[(int)(sorted.Count * 0.95)]
            };
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<OperationStats> GetAllStats()
    {
        lock (_lock)
        {
            // GetOperationStats takes _lock again on this same thread, and C# locks are reentrant.
            // ToList forces the whole enumeration to finish while the lock is held.
            return _operationHistory.Keys
                .Select(GetOperationStats)
                .Where(s => s != null)
                .Cast<OperationStats>()
                .ToList();
        }
    }

    /// <inheritdoc />
    public void LogSummary()
    {
        _logger.LogInformation("=== Performance Summary ===");

        if (_startupDuration.HasValue)
        {
            string status = _startupDuration.Value.TotalSeconds <= 3 ? "PASS" : "FAIL";
            _logger.LogInformation(
                "Startup: {Duration:F2}s [{Status}]",
                _startupDuration.Value.TotalSeconds,
                status);
        }

        var allStats = GetAllStats();
        foreach (var stats in allStats)
        {
            _logger.LogInformation(
                "{Operation}: avg={Avg:F3}s, p95={P95:F3}s, min={Min:F3}s, max={Max:F3}s (n={Count})",
                stats.OperationName,
                stats.Average.TotalSeconds,
                stats.P95.TotalSeconds,
                stats.Min.TotalSeconds,
                stats.Max.TotalSeconds,
                stats.SampleCount);
        }
    }

    /// <summary>
    /// Starts timing when constructed and reports the elapsed time when disposed, so a using block
    /// around the work measures exactly that block.
    /// </summary>
    private class OperationTimer : IDisposable
    {
        private readonly PerformanceMetrics _metrics;
        private readonly string _operationName;
        private readonly int? _itemCount;
        private readonly Stopwatch _stopwatch;

        public OperationTimer(PerformanceMetrics metrics, string operationName, int? itemCount)
        {
            _metrics = metrics;
            _operationName = operationName;
            _itemCount = itemCount;
            _stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            // Each call records a sample, so disposing the same timer twice adds a second sample.
            _metrics.RecordOperation(_operationName, _stopwatch.Elapsed, _itemCount);
        }
    }
}
