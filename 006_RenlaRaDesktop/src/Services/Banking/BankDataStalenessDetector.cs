namespace RenlaRa.Desktop.Services.Banking;

/// <summary>
/// Detects when the configured SimpleFin connection is returning stale
/// balance data — the bank's underlying connection is dead and the
/// bridge is serving its last cached value.
/// </summary>
public static class BankDataStalenessDetector
{
    /// <summary>
    /// Days since last balance update before we treat it as stale.
    /// Banks normally refresh at least weekly.
    /// </summary>
    public const int StaleThresholdDays = 7;

    /// <summary>
    /// Per-account warnings for any mapped account whose balance date
    /// is older than <see cref="StaleThresholdDays"/>. Returns one
    /// string per stale account so each can be rendered separately in
    /// the sync diagnostic instead of bundled into one wall of text.
    /// </summary>
    public static IReadOnlyList<string> GetStaleDataWarnings(
        IEnumerable<SyncAccountInfo> accounts,
        DateTime utcNow)
    {
        var warnings = new List<string>();
        foreach (var account in accounts)
        {
            // Accounts with no balance date produce no warning rather than being counted as stale.
            if (account.BalanceDate is not { } balanceDate) continue;
            // The balance date is subtracted from utcNow as is, so both are expected in UTC; the
            // day count is fractional.
            var daysOld = (utcNow - balanceDate).TotalDays;
            // Exactly seven days is still fresh; 7.5 days warns, and the cast below reports it as
            // 7.
            if (daysOld <= StaleThresholdDays) continue;

            warnings.Add(
                $"{account.DisplayName}: bank data last updated {(int)daysOld} days ago ({balanceDate:MMM d}). " +
                $"The bank connection may need to be repaired on your SimpleFin bridge.");
        }
        return warnings;
    }

    /// <summary>
    /// Among accounts that map to the same internal account, pick the
    /// one with the most recent balance date.
    /// </summary>
    public static IReadOnlyList<SyncAccountInfo> PreferFreshestMapping(
        IEnumerable<SyncAccountInfo> accounts)
    {
        // Accounts with no balance date sort as DateTime.MinValue, so any dated mapping wins;
        // among equal dates the first in input order is kept.
        return accounts
            .GroupBy(a => a.InternalAccountId)
            .Select(g => g.OrderByDescending(a => a.BalanceDate ?? DateTime.MinValue).First())
            .ToList();
    }
}
