namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for holdings sync progress updates.
/// </summary>
public class HoldingsSyncProgressEventArgs : EventArgs
{
    /// <summary>
    /// CompletedAccounts counts accounts already finished out of TotalAccounts, so 2 of 5 means 40
    /// percent done; guard the division when TotalAccounts is zero.
    /// </summary>
    public int CompletedAccounts { get; init; }
    public int TotalAccounts { get; init; }
    /// <summary>
    /// Starts empty rather than null, so bindings can show it before any account name arrives.
    /// </summary>
    public string CurrentAccountName { get; init; } = string.Empty;
    public int TotalHoldingsUpdated { get; init; }
    public int TotalNewSecurities { get; init; }
}

/// <summary>
/// Event args for holdings sync completion.
/// </summary>
public class HoldingsSyncCompletedEventArgs : EventArgs
{
    public bool Success { get; init; }
    public int HoldingsUpdated { get; init; }
    public int NewSecurities { get; init; }
    public int DeletedHoldings { get; init; }
    public bool WasCancelled { get; init; }
    public string? ErrorMessage { get; init; }
}
