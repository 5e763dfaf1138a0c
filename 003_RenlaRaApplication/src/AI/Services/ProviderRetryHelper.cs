using System.Net.Http;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Static helper that executes an HTTP-based async operation with transient-error retry.
/// Used by AI categorization providers (Local, External) to recover from momentary
/// network failures, timeouts, and server-side blips without forcing the caller to
/// fall back to heuristics or skip the item entirely.
///
/// Delays (hardcoded):
///   after attempt 1: 500 ms
///   after attempt 2: 1 s
///
/// Transient conditions that trigger retry:
///   - HttpRequestException (connection refused, DNS, network unreachable, unsuccessful status codes)
///   - IOException (socket-level failures)
///   - TaskCanceledException raised by HttpClient Timeout (not by CancellationToken)
///
/// NOT retried:
///   - OperationCanceledException from the caller's CancellationToken (honor cancellation)
///   - JSON parse errors (permanent failure)
/// </summary>
public static class ProviderRetryHelper
{
    /// <summary>
    /// Three attempts in total, which is two retries.
    /// </summary>
    private const int MaxAttempts = 3;

    private static readonly TimeSpan[] Delays =
    [
        TimeSpan.FromMilliseconds(500), // between attempt 1 and 2
        TimeSpan.FromSeconds(1),        // between attempt 2 and 3
        TimeSpan.FromSeconds(2),        // after attempt 3 (would only delay out of caller's exhaustion path)
    ];

    /// <summary>
    /// Executes <paramref name="action"/> up to 3 times with fixed backoff (500ms, 1s),
    /// retrying only on transient HTTP/network failures.
    /// </summary>
    public static async Task<T> ExecuteWithRetryAsync<T>(
        Func<CancellationToken, Task<T>> action,
        CancellationToken ct)
    {
        Exception? lastException = null;

        for (var attempt = 0; attempt < MaxAttempts; attempt++)
        {
            try
            {
                // The caller's token is passed on so that its cancellation can be told apart from
                // an HttpClient timeout.
                return await action(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Caller requested cancellation — honor it, never retry.
                throw;
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                lastException = ex;
                // Not waiting after the last attempt means that, e.g., three failures cost 1.5 s
                // of delay in total.
                if (attempt < MaxAttempts - 1)
                {
                    // Cancellation during the wait throws TaskCanceledException to the caller at
                    // once.
                    await Task.Delay(Delays[attempt], ct);
                }
            }
        }

        // All attempts exhausted with a transient error — surface the last one.
        // This rethrows the original exception type rather than wrapping it.
        throw lastException!;
    }

    /// <summary>
    /// Classifies an exception as transient (worth retrying) or permanent (fail fast).
    /// </summary>
    private static bool IsTransient(Exception ex) => ex switch
    {
        // Connection failures, DNS failures, network unreachable
        HttpRequestException => true,

        // Low-level I/O errors from HttpClient pipeline
        IOException => true,

        // HttpClient.Timeout fires a TaskCanceledException that is NOT tied to the caller's
        // CancellationToken. If the caller actually cancelled, the OperationCanceledException
        // handler above fires first (caller token is passed to this helper as `ct` and
        // propagated to the action delegate), so any TaskCanceledException reaching here is a timeout.
        TaskCanceledException => true,

        _ => false,
    };
}
