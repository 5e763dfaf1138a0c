/*
 * Finds recurring payments in a set of transactions and reconciles them with stored subscriptions.
 * Detect groups transactions by account and similar normalized payee, then clusters each group by
 * amount within 5%. It scores each cluster whose average gap falls in a weekly-to-annual window,
 * and the group's leftover transactions get one more try as a single variable-amount series. Each
 * accepted cluster becomes a DetectedSubscriptionPattern with averages, a confidence score and its
 * transaction ids. Reconcile then updates the stored subscription with the same account and payee
 * name, or creates one, and may pause or cancel stored ones it did not match.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Subscriptions.Services;

public class SubscriptionDetectionService : ISubscriptionDetectionService
{
    /// <summary>Amount tolerance for fixed-amount subscriptions (5%).</summary>
    private static readonly decimal FixedAmountTolerance = 0.05m;
    /// <summary>Amount tolerance for variable-amount subscriptions (25%).</summary>
    private static readonly decimal VariableAmountTolerance = 0.25m;
    /// <summary>
    /// Highest allowed coefficient of variation (sample standard deviation over mean) of a
    /// cluster's day intervals; CalculateConfidence also uses it as the point where the regularity
    /// score falls to zero.
    /// </summary>
    private const double MaxIntervalCoefficient = 0.3;

    /// <summary>Frequency detection windows (day ranges).</summary>
    private static readonly (int MinDays, int MaxDays, ScheduleFrequency Frequency)[] FrequencyWindows =
    [
        (5, 9, ScheduleFrequency.Weekly),
        (12, 16, ScheduleFrequency.BiWeekly),
        (26, 35, ScheduleFrequency.Monthly),
        (80, 100, ScheduleFrequency.Quarterly),
        (340, 395, ScheduleFrequency.Annually),
    ];

    /// <summary>Minimum occurrences per frequency level.</summary>
    private static readonly Dictionary<ScheduleFrequency, int> MinOccurrences = new()
    {
        [ScheduleFrequency.Weekly] = 4,
        [ScheduleFrequency.BiWeekly] = 3,
        [ScheduleFrequency.Monthly] = 3,
        [ScheduleFrequency.Quarterly] = 2,
        [ScheduleFrequency.Annually] = 2,
    };

    /// <summary>
    /// Returns an empty list for no input; otherwise a group can yield several fixed-amount
    /// patterns plus at most one variable-amount pattern.
    /// </summary>
    public List<DetectedSubscriptionPattern> Detect(IEnumerable<Transaction> transactions)
    {
        var candidates = new List<DetectedSubscriptionPattern>();
        var txnList = transactions.ToList();
        if (txnList.Count == 0) return candidates;

        var grouped = GroupByAccountAndPayee(txnList);

        foreach (var ((normalizedPayee, accountId), txns) in grouped)
        {
            // A lone transaction has no interval, so it cannot form a pattern.
            if (txns.Count < 2) continue;

            // Pass 1: Fixed-amount (±5% tolerance)
            var fixedClusters = ClusterByAmount(txns, FixedAmountTolerance);
            foreach (var cluster in fixedClusters)
            {
                var pattern = AnalyzeCluster(cluster, normalizedPayee, accountId, isVariable: false);
                if (pattern is not null) candidates.Add(pattern);
            }

            // Pass 2: Variable-amount for unclustered transactions
            var fixedTxnIds = new HashSet<Guid>(fixedClusters.SelectMany(c => c).Select(t => t.Id.Value));
            // Transactions left over here include both those in size-one amount clusters and those
            // whose fixed cluster AnalyzeCluster rejected are not among them, since rejected
            // clusters still count as clustered.
            var remainingTxns = txns.Where(t => !fixedTxnIds.Contains(t.Id.Value)).ToList();

            // Four is the weekly minimum, the largest value in MinOccurrences, so smaller
            // leftovers are never analyzed.
            if (remainingTxns.Count >= MinOccurrences[ScheduleFrequency.Weekly])
            {
                var pattern = AnalyzeCluster(remainingTxns, normalizedPayee, accountId, isVariable: true);
                if (pattern is not null) candidates.Add(pattern);
            }
        }

        return candidates;
    }

    // ── Private: Grouping ──────────────────────────────────────────

    private static Dictionary<(string PayeeName, Guid AccountId), List<Transaction>> GroupByAccountAndPayee(
        List<Transaction> transactions)
    {
        // Keys are (payee, account id); the payee part is the first normalized name seen for that
        // group.
        var result = new Dictionary<(string, Guid), List<Transaction>>();

        foreach (var t in transactions)
        {
            var normalized = PayeeNormalizer.Normalize(t.PayeeDisplayName);
            // Empty names and excluded payees (transfers, Zelle, interest, deposits) never join a
            // group.
            if (string.IsNullOrEmpty(normalized) || IsExcludedPayee(normalized)) continue;

            var key = (normalized, t.AccountId.Value);

            // Try to find a similar existing group key
            (string, Guid) matchKey = default;
            var found = false;
            // Linear scan over all keys, so the first similar key on the same account wins; no new
            // group is started for a name that resembles an existing one.
            foreach (var existingKey in result.Keys)
            {
                if (existingKey.Item2 == key.Item2 && PayeeNormalizer.AreSimilar(existingKey.Item1, key.Item1))
                {
                    matchKey = existingKey;
                    found = true;
                    break;
                }
            }

            if (found)
                result[matchKey].Add(t);
            else
                result[key] = [t];
        }

        return result;
    }

    // ── Private: Amount Clustering ─────────────────────────────────

    private static List<List<Transaction>> ClusterByAmount(List<Transaction> transactions, decimal tolerance)
    {
        var clusters = new List<List<Transaction>>();
        // Holds list indexes, so each transaction lands in at most one cluster.
        var assigned = new HashSet<int>();

        for (int i = 0; i < transactions.Count; i++)
        {
            if (assigned.Contains(i)) continue;

            var cluster = new List<Transaction> { transactions[i] };
            // Later amounts are compared with this first amount, not with a running mean, so
            // cluster membership depends on input order.
            var baseAmount = Math.Abs(transactions[i].Amount.Amount);
            assigned.Add(i);

            for (int j = i + 1; j < transactions.Count; j++)
            {
                if (assigned.Contains(j)) continue;

                var amount = Math.Abs(transactions[j].Amount.Amount);

                // A zero base would divide by zero; it only gathers other zero amounts.
                if (baseAmount == 0)
                {
                    if (amount == 0)
                    {
                        cluster.Add(transactions[j]);
                        assigned.Add(j);
                    }
                    continue;
                }

                // Relative difference to the base, e.g. base 10.00: 10.40 gives 0.04 and joins at
                // 5%, 10.60 gives 0.06 and does not.
                var diff = Math.Abs(amount - baseAmount) / baseAmount;
                if (diff <= tolerance)
                {
                    cluster.Add(transactions[j]);
                    assigned.Add(j);
                }
            }

            // Size-one clusters are dropped, leaving their transactions for the variable-amount
            // pass.
            if (cluster.Count >= 2)
                clusters.Add(cluster);
        }

        return clusters;
    }

    // ── Private: Cluster Analysis ──────────────────────────────────

    private static DetectedSubscriptionPattern? AnalyzeCluster(
        List<Transaction> cluster, string normalizedPayee, Guid accountId, bool isVariable)
    {
        // Sorting by date makes consecutive differences the gaps between charges and fixes first
        // and last seen dates.
        var sorted = cluster.OrderBy(t => t.Date).ToList();

        // Compute intervals between consecutive transactions
        var intervals = new List<int>();
        for (int i = 1; i < sorted.Count; i++)
        {
            var days = sorted[i].Date.DayNumber - sorted[i - 1].Date.DayNumber;
            // Same-day duplicates give zero-day gaps, which are skipped but still count toward
            // occurrences.
            if (days > 0) intervals.Add(days);
        }

        if (intervals.Count == 0) return null;

        // E.g. gaps 30, 31, 29 average 30, which falls in the monthly window.
        var avgInterval = intervals.Average();

        // Detect frequency
        var frequency = DetectFrequency(avgInterval);
        // Averages between windows, such as 20 or 60 days, match no frequency and reject the
        // cluster.
        if (frequency is null) return null;

        // Check interval regularity (coefficient of variation)
        if (intervals.Count >= 2)
        {
            // With one interval there is no spread to measure, so the regularity check is skipped.
            var stdDev = CalculateStdDev(intervals);
            // For gaps 30, 31, 29 the sample deviation is 1, so cv is about 0.033 and passes the
            // 0.3 limit.
            var cv = stdDev / avgInterval;
            if (cv > MaxIntervalCoefficient) return null;
        }

        // Check minimum occurrences for this frequency
        var minCount = MinOccurrences.GetValueOrDefault(frequency.Value, 2);
        // Counts transactions, not intervals, e.g. three monthly charges pass and two do not.
        if (sorted.Count < minCount) return null;

        // Amount analysis
        var amounts = sorted.Select(t => Math.Abs(t.Amount.Amount)).ToList();
        var avgAmount = amounts.Average();
        // Coefficient of variation of the absolute amounts; zero when the mean is zero.
        var amountVariance = avgAmount > 0
            ? (decimal)CalculateStdDev(amounts.Select(a => (double)a).ToList()) / avgAmount
            : 0m;

        // For variable-amount subscriptions, check reasonable variance
        var isVariableAmount = isVariable && amountVariance > 0.05m;

        // For variable subscriptions, reject if the amounts spread more than 50% of the mean.
        if (isVariable)
        {
            var minAmt = amounts.Min();
            var maxAmt = amounts.Max();
            // E.g. amounts 40, 50, 50, 60 average 50 with spread 20, a ratio of 0.4, so they are
            // kept.
            if (avgAmount > 0 && ((maxAmt - minAmt) / avgAmount) > 0.50m)
                return null;
        }

        // Confidence scoring
        var confidence = CalculateConfidence(
            sorted.Count, intervals, avgInterval, amountVariance, frequency.Value);

        // Most common category across matching transactions
        var mostCommonCategoryId = sorted
            .Where(t => t.CategoryId is not null)
            .GroupBy(t => t.CategoryId!.Value)
            .OrderByDescending(g => g.Count())
            .Select(g => (Guid?)g.Key)
            .FirstOrDefault();

        // Check business flag
        var isBusiness = sorted.Count(t => t.BusinessType is not BusinessType.Personal) > sorted.Count / 2;

        // Pick the most common raw payee name across matching transactions
        var rawPayeeName = sorted
            .GroupBy(t => t.PayeeDisplayName)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefault();

        // Currency comes from the earliest transaction. The category and raw payee are the most
        // frequent values, with ties going to the value seen first in date order. IsBusiness needs
        // a strict majority of non-personal transactions, e.g. 3 of 5. AverageIntervalDays rounds
        // 30.2 to 30.
        return new DetectedSubscriptionPattern
        {
            NormalizedPayeeName = normalizedPayee,
            RawPayeeName = rawPayeeName,
            AccountId = accountId,
            AverageAmount = Math.Round(avgAmount, 2),
            CurrencyCode = sorted[0].Amount.Currency.Code,
            AmountVariance = Math.Round(amountVariance, 4),
            IsVariableAmount = isVariableAmount,
            Frequency = frequency.Value,
            AverageIntervalDays = (int)Math.Round(avgInterval),
            FirstSeenDate = sorted[0].Date,
            LastSeenDate = sorted[^1].Date,
            OccurrenceCount = sorted.Count,
            ConfidenceScore = Math.Round(confidence, 2),
            MatchingTransactionIds = sorted.Select(t => t.Id.Value).ToList(),
            CategoryId = mostCommonCategoryId,
            IsBusiness = isBusiness,
        };
    }

    private static ScheduleFrequency? DetectFrequency(double avgInterval)
    {
        // Windows are checked in order and do not overlap, so at most one matches.
        foreach (var (minDays, maxDays, frequency) in FrequencyWindows)
        {
            if (avgInterval >= minDays && avgInterval <= maxDays)
                return frequency;
        }
        return null;
    }

    // ── Private: Confidence Scoring ────────────────────────────────

    private static decimal CalculateConfidence(
        int occurrenceCount, List<int> intervals, double avgInterval,
        decimal amountVariance, ScheduleFrequency frequency)
    {
        // 1. Occurrence count score (0.0–1.0), scaled by frequency level
        var minCount = MinOccurrences.GetValueOrDefault(frequency, 2);
        // Scaled by how far the count exceeds the frequency minimum, e.g. monthly with 6 charges:
        // (6 - 3 + 1) / 5 = 0.8.
        var countScore = Math.Min(1.0, (occurrenceCount - minCount + 1) / 5.0);

        // 2. Interval regularity contribution (weighted)
        double regularityWeighted;
        if (intervals.Count >= 2)
        {
            var stdDev = CalculateStdDev(intervals);
            var cv = stdDev / avgInterval;
            // Clusters reaching here have cv at most 0.3, so this term lies between 0 and 0.35; cv
            // 0.028 gives about 0.318.
            regularityWeighted = Math.Max(0, 1.0 - cv / MaxIntervalCoefficient) * 0.35;
        }
        else
        {
            // Fixed middle value when a single interval leaves regularity unmeasured.
            regularityWeighted = 0.15;
        }

        // 3. Amount consistency score (0.0–1.0)
        // 1.0 when variance=0, 0.0 at 50% variance
        var amountScore = Math.Max(0, 1.0 - (double)amountVariance * 2.0);

        // 4. Billing cycle bonus: stronger pattern evidence
        double cycleBonus = 0;
        // With every part at its maximum the sum is 0.35 + 0.35 + 0.20 + 0.10 = 1.0.
        if (occurrenceCount >= 6) cycleBonus = 0.10;
        else if (occurrenceCount >= 4) cycleBonus = 0.05;

        // Weighted combination
        var raw = (countScore * 0.35)
                + regularityWeighted
                + (amountScore * 0.20)
                + cycleBonus;

        // Worked example: monthly, 6 charges, gaps 30, 31, 29, 30, 31, equal amounts give 0.28 +
        // 0.318 + 0.20 + 0.10 ≈ 0.90.
        return (decimal)Math.Min(1.0, Math.Max(0.0, raw));
    }

    private static double CalculateStdDev(List<int> values)
    {
        // Sample standard deviation divides by n - 1, so zero or one value returns 0 instead of
        // dividing by zero.
        if (values.Count <= 1) return 0;
        var avg = values.Average();
        var sumSquares = values.Sum(v => (v - avg) * (v - avg));
        return Math.Sqrt(sumSquares / (values.Count - 1));
    }

    private static double CalculateStdDev(List<double> values)
    {
        // Same sample formula as the integer overload, used for amounts.
        if (values.Count <= 1) return 0;
        var avg = values.Average();
        var sumSquares = values.Sum(v => (v - avg) * (v - avg));
        return Math.Sqrt(sumSquares / (values.Count - 1));
    }

    // ── Reconciliation ─────────────────────────────────────────────

    public SubscriptionReconciliationResult Reconcile(
        List<DetectedSubscriptionPattern> detectedPatterns,
        List<DetectedSubscription> existingSubscriptions)
    {
        // The three result lists hold new, updated and unmatched subscriptions.
        var newSubs = new List<DetectedSubscription>();
        var updatedSubs = new List<DetectedSubscription>();
        var missedSubs = new List<DetectedSubscription>();
        // Records every stored subscription matched in this run so the lifecycle pass skips it.
        var matchedIds = new HashSet<DetectedSubscriptionId>();

        foreach (var pattern in detectedPatterns)
        {
            // Converts the pattern's raw values into domain types before matching or creating.
            var accountId = new RenlaRa.Domain.Accounts.AccountId(pattern.AccountId);
            var averageAmount = RenlaRa.Domain.Common.Money.FromCode(pattern.AverageAmount, pattern.CurrencyCode);
            var matchingIds = pattern.MatchingTransactionIds
                .Select(id => new Domain.Transactions.TransactionId(id))
                .ToList();
            var categoryId = pattern.CategoryId is not null
                ? new Domain.Transactions.CategoryId(pattern.CategoryId.Value)
                : null;

            // Try to match existing subscription
            var existing = existingSubscriptions.FirstOrDefault(s =>
                s.AccountId == accountId &&
                string.Equals(s.PayeeName, pattern.NormalizedPayeeName, StringComparison.OrdinalIgnoreCase));

            // Matches on account and case-insensitive normalized payee name, taking the first
            // stored hit; the update leaves the stored frequency as it was.
            if (existing is not null)
            {
                existing.UpdateFromDetection(
                    averageAmount, pattern.LastSeenDate,
                    pattern.OccurrenceCount, pattern.ConfidenceScore, pattern.AverageIntervalDays,
                    matchingIds, pattern.AmountVariance, categoryId, pattern.IsBusiness);
                updatedSubs.Add(existing);
                matchedIds.Add(existing.Id);
            }
            else
            {
                // A new subscription prefers the enriched payee name when one is set.
                var subscription = DetectedSubscription.Create(
                    payeeName: pattern.EnrichedPayeeName ?? pattern.NormalizedPayeeName,
                    accountId: accountId,
                    amount: averageAmount,
                    frequency: pattern.Frequency,
                    averageIntervalDays: pattern.AverageIntervalDays,
                    firstSeenDate: pattern.FirstSeenDate,
                    lastSeenDate: pattern.LastSeenDate,
                    occurrenceCount: pattern.OccurrenceCount,
                    confidenceScore: pattern.ConfidenceScore,
                    matchingTransactionIds: matchingIds,
                    isVariableAmount: pattern.IsVariableAmount,
                    amountVariance: pattern.AmountVariance,
                    categoryId: categoryId,
                    isBusiness: pattern.IsBusiness,
                    rawPayeeName: pattern.RawPayeeName
                );
                // Dismissed subscriptions are still returned as new so they are stored.
                if (pattern.ShouldDismiss)
                    subscription.Dismiss();
                newSubs.Add(subscription);
            }
        }

        // Detect lifecycle changes: 1.5x expected interval = paused, 3x = cancelled
        // Confirmed, cancelled, and dismissed subscriptions are only touched, not changed
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Runs after matching so that only stored subscriptions not seen in this run are checked.
        foreach (var existing in existingSubscriptions)
        {
            if (matchedIds.Contains(existing.Id)) continue;

            if (existing.Status is not (SubscriptionStatus.Active
                or SubscriptionStatus.Cancelled
                or SubscriptionStatus.Dismissed))
            {
                // Positive when today is past the next expected date; DateTime.Today uses local
                // time.
                var daysOverdue = today.DayNumber - existing.NextExpectedDate.DayNumber;
                // A stored interval of zero or less falls back to 30 days.
                var intervalDays = existing.AverageIntervalDays > 0
                    ? existing.AverageIntervalDays
                    : 30; // fallback when no interval is known

                // With a 30-day interval, 95 days overdue exceeds 90 and cancels, while 50 exceeds
                // 45 and pauses.
                if (daysOverdue > intervalDays * 3)
                {
                    // 3x+ overdue → auto-cancel
                    existing.MarkAsCancelled();
                }
                else if (daysOverdue > intervalDays * 1.5)
                {
                    // >1.5x overdue → auto-pause
                    existing.MarkAsPaused();
                }
            }

            // Every unmatched subscription is touched and returned, whether or not its status
            // changed.
            existing.TouchDetectionRun();
            missedSubs.Add(existing);
        }

        return new SubscriptionReconciliationResult
        {
            NewSubscriptions = newSubs,
            UpdatedSubscriptions = updatedSubs,
            LifecycleChangedSubscriptions = missedSubs
        };
    }

    // ── Private: Exclusion Heuristics ──────────────────────────────

    private static bool IsExcludedPayee(string normalizedPayee)
    {
        // Payees with these prefixes or exact names never form a group.
        if (normalizedPayee.StartsWith("transfer to", StringComparison.OrdinalIgnoreCase) ||
            normalizedPayee.StartsWith("transfer from", StringComparison.OrdinalIgnoreCase))
            return true;

        if (normalizedPayee.StartsWith("zelle", StringComparison.OrdinalIgnoreCase))
            return true;

        if (normalizedPayee.Equals("interest charge", StringComparison.OrdinalIgnoreCase) ||
            normalizedPayee.Equals("interest", StringComparison.OrdinalIgnoreCase))
            return true;

        if (normalizedPayee.StartsWith("customer deposit", StringComparison.OrdinalIgnoreCase) ||
            normalizedPayee.StartsWith("direct deposit", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }
}
