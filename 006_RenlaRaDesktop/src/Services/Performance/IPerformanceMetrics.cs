namespace RenlaRa.Desktop.Services.Performance;

/// <summary>
/// Times application startup and named operations.
/// </summary>
public interface IPerformanceMetrics
{
    /// <summary>
    /// Starts the startup stopwatch.
    /// </summary>
    void MarkStartupBegin();

    /// <summary>
    /// Stops the startup stopwatch and logs the startup duration.
    /// </summary>
    void MarkStartupComplete();

    /// <summary>
    /// Times an operation from this call until the returned handle is disposed.
    /// </summary>
    IDisposable TimeOperation(string operationName, int? itemCount = null);
}
