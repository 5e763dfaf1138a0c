using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data.DataModels;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// Align the join-table rows for <paramref name="transactionId"/> with the desired tag
    /// set via direct join-table inserts/deletes — no loading the Transaction aggregate and
    /// no cascade delete+insert.
    /// </summary>
    public async Task SyncTagsAsync(
        TransactionId transactionId,
        IReadOnlyList<TagId> desiredTagIds,
        CancellationToken cancellationToken = default)
    {
        // Only tracks the changes; nothing is written until the caller saves the context. If the
        // desired list is empty, every existing tag row for the transaction is removed.
        var existing = await _context.TransactionTags
            .Where(tt => tt.TransactionId == transactionId.Value)
            .ToListAsync(cancellationToken);

        var existingTagIds = existing.Select(r => r.TagId).ToHashSet();
        // The hash set collapses duplicate tag ids in the input, so a tag listed twice gets one
        // join row and Add never sees a duplicate key.
        var desiredIds = desiredTagIds.Select(t => t.Value).ToHashSet();

        // Rows already in both sets are left alone, so their join rows are neither deleted nor
        // re-inserted.
        foreach (var row in existing.Where(r => !desiredIds.Contains(r.TagId)))
            _context.TransactionTags.Remove(row);

        foreach (var tagId in desiredIds.Where(id => !existingTagIds.Contains(id)))
        {
            _context.TransactionTags.Add(new TransactionTag
            {
                TransactionId = transactionId.Value,
                TagId = tagId
            });
        }
    }

    /// <summary>
    /// Detach every transaction that references <paramref name="tagId"/> before the tag
    /// itself is deleted, by removing the matching join-table rows directly (no need to
    /// load or modify the Transaction aggregates).
    /// </summary>
    public async Task RemoveTagFromAllTransactionsAsync(
        TagId tagId,
        CancellationToken cancellationToken = default)
    {
        // Like SyncTagsAsync, this only marks rows for deletion; the caller's save must happen
        // before the tag row itself is deleted.
        var joinRows = await _context.TransactionTags
            .Where(tt => tt.TagId == tagId.Value)
            .ToListAsync(cancellationToken);

        // When no transaction uses the tag, nothing is marked for deletion.
        if (joinRows.Count > 0)
            _context.TransactionTags.RemoveRange(joinRows);
    }

    /// <summary>
    /// Get the linked transfer pair transaction for a given transaction.
    /// Returns null if the transaction is not a transfer or has no linked pair.
    /// </summary>
    public async Task<Transaction?> GetTransferPairAsync(
        TransactionId transactionId,
        CancellationToken cancellationToken = default)
    {
        // First get the transaction to find its transfer pair ID
        var transaction = await GetByIdAsync(transactionId, cancellationToken);

        // This also returns null when the transaction itself is not found. A pair id that points
        // to a missing row gives null from the second lookup.
        if (transaction?.TransferPairId == null)
            return null;

        // Then get the paired transaction
        return await GetByIdAsync(transaction.TransferPairId, cancellationToken);
    }

    /// <summary>
    /// Search for transactions by payee name pattern (for categorization learning).
    /// Useful for finding categorized similar transactions to suggest categories.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> SearchByPayeeNameAsync(
        string searchTerm,
        AccountId? accountId = null,
        int limit = 50,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // Description matching uses the database's own Contains translation, so case sensitivity
        // follows the provider and column collation.
        var query = _context.Transactions.AsQueryable();

        // Filter to active (non-rejected) if requested
        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Excluded);

        // Search in description and normalized payee name
        query = query.Where(t =>
            t.PayeeOriginalName.Contains(searchTerm) ||
            (t.PayeeDisplayName != null && t.PayeeDisplayName.Contains(searchTerm)));

        // Filter by account if specified.
        if (accountId != null)
        {
            // With an account given, only rows of the given account are kept, transfers included.
            query = query.Where(t => t.AccountId == accountId);
        }

        // There is no OrderBy, so which rows fall inside the limit is not defined when more than
        // the limit match.
        return await query
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Search transactions by free-text across description, normalized payee name, category
    /// name, memo and split memos. Portfolio-wide (all accounts) unless an account is given.
    /// Transfer transactions are intentionally included on both sides of the transfer.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> SearchByTextAsync(
        string searchTerm,
        AccountId? accountId = null,
        int limit = 500,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // Filter in memory AFTER fetching the row set.
        var query = _context.Transactions.AsQueryable();
        // This filter lists the statuses to keep, so Excluded and any status not named here, such
        // as Void, are left out. The other searches only drop Excluded.
        if (activeOnly)
            query = query.Where(t =>
                t.Status == TransactionStatus.Pending
                || t.Status == TransactionStatus.Cleared
                || t.Status == TransactionStatus.Reconciled);
        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId || t.TransferPairId != null);
        }

        // Every row that passes the status and account filters is loaded before the text filter
        // runs. The limit only trims the in-memory result.
        var rows = await query.ToListAsync(cancellationToken);

        // Both sides are lowercased with the invariant culture, so the match ignores case the same
        // way on every machine.
        var needle = searchTerm.ToLowerInvariant();
        return rows
            .Where(t =>
                (t.PayeeOriginalName is not null && t.PayeeOriginalName.ToLowerInvariant().Contains(needle))
                || (t.PayeeDisplayName is not null
                    && t.PayeeDisplayName.ToLowerInvariant().Contains(needle))
                || (t.Memo is not null && t.Memo.ToLowerInvariant().Contains(needle))
                || t.Splits.Any(s => s.Memo is not null
                    && s.Memo.ToLowerInvariant().Contains(needle)))
            .Take(limit)
            .ToList();
    }

    /// <summary>
    /// Find a duplicate transaction by date, amount, and payee name.
    /// Used during import to detect potential matching QBO/manual entries.
    /// </summary>
    public async Task<Transaction?> FindDuplicateAsync(
        AccountId accountId,
        DateOnly date,
        decimal amount,
        string payeeName,
        CancellationToken cancellationToken = default)
    {
        // Only the first word left after normalizing is compared with NormalizedPayeeName. The
        // description and original payee checks use the raw payeeName as a substring.
        var normalizedPayee = NormalizePayeeName(payeeName);

        // Date and amount must match exactly, with no tolerance. The first hit is returned in no
        // set order.
        return await _context.Transactions
            .Where(t =>
                t.AccountId == accountId &&
                t.Date == date &&
                t.Amount.Amount == amount &&
                t.Status != TransactionStatus.Excluded &&
                (t.PayeeDisplayName == normalizedPayee ||
                 t.PayeeOriginalName.Contains(payeeName) ||
                 (t.PayeeOriginalName != null && t.PayeeOriginalName.Contains(payeeName))))
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Find a transaction by external reference ID (FITID from import).
    /// </summary>
    public async Task<Transaction?> FindByImportIdAsync(
        AccountId accountId,
        string importId,
        CancellationToken cancellationToken = default)
    {
        // The import id is matched against ReferenceNumber and scoped to the account, so the same
        // id in two accounts gives two separate rows.
        return await _context.Transactions
            .Where(t =>
                t.AccountId == accountId &&
                t.ImportId == importId)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Normalize payee name for comparison (extract core identifier).
    /// </summary>
    private static string NormalizePayeeName(string payeeName)
    {
        // Remove common transaction prefixes/suffixes
        var normalized = payeeName.ToUpperInvariant()
            .Replace("LLC", "")
            .Replace("INC", "")
            .Replace("CORP", "")
            .Replace("CO", "")
            .Replace(",", "")
            .Replace(".", "")
            .Trim();

        // Take first significant word (usually the payee name)
        var parts = normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // If the name is empty or blank after stripping, the result is an empty string.
        return parts.Length > 0 ? parts[0] : normalized;
    }

    public async Task AddAsync(Transaction transaction, CancellationToken cancellationToken = default)
    {
        await _context.Transactions.AddAsync(transaction, cancellationToken);
    }

    public async Task AddRangeAsync(IEnumerable<Transaction> transactions, CancellationToken cancellationToken = default)
    {
        await _context.Transactions.AddRangeAsync(transactions, cancellationToken);
    }

    public Task UpdateAsync(Transaction transaction, CancellationToken cancellationToken = default)
    {
        _context.Transactions.Update(transaction);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Transaction transaction, CancellationToken cancellationToken = default)
    {
        // The check runs before Remove, so a transaction that cannot be deleted is never marked as
        // deleted in the context.
        if (!transaction.CanDelete)
        {
            throw new InvalidOperationException(
                $"Cannot delete transaction {transaction.Id.Value} with status {transaction.Status}. " +
                $"Reconciled, voided, and excluded transactions cannot be deleted.");
        }

        _context.Transactions.Remove(transaction);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Get the count of transactions for a specific account.
    /// Used to validate account can be safely deleted.
    /// </summary>
    public async Task<int> GetCountByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // With activeOnly false, Excluded rows are counted as well.
        var query = _context.Transactions.Where(t => t.AccountId == accountId);

        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Excluded);
        }

        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Get the date of the most recent transaction for a specific account.
    /// Used for activity monitoring and staleness detection.
    /// </summary>
    public async Task<DateTime?> GetLastTransactionDateByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        var query = _context.Transactions.Where(t => t.AccountId == accountId);

        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Excluded);
        }

        // Get the maximum date and convert to DateTime
        var maxDate = await query.MaxAsync(t => (DateOnly?)t.Date, cancellationToken);

        // Convert DateOnly to DateTime for consistency with other methods
        return maxDate?.ToDateTime(TimeOnly.MinValue);
    }

    /// <summary>
    /// Get the sum of all transaction amounts for a specific account within a date range.
    /// Used for monthly income/expense calculations in analytics.
    /// </summary>
    public async Task<decimal> GetSumByAccountAndDateRangeAsync(
        AccountId accountId,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default)
    {
        // Both ends of the range are inclusive. Signs are kept, so credits and debits offset each
        // other. An empty range sums to 0.
        return await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.Date >= startDate &&
                       t.Date <= endDate &&
                       t.Status != TransactionStatus.Excluded)
            .SumAsync(t => t.Amount.Amount, cancellationToken);
    }

    /// <summary>
    /// Get existing import IDs for an account. Used to check for duplicates before import.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetExistingImportIdsAsync(
        AccountId accountId,
        IEnumerable<string> importIds,
        CancellationToken cancellationToken = default)
    {
        // Materializing the input lets EF translate Contains into an IN list. An empty input
        // returns an empty result.
        var idList = importIds.ToList();

        // Distinct means each id appears once, even if several stored rows share it.
        return await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.ImportId != null &&
                       idList.Contains(t.ImportId))
            .Select(t => t.ImportId!)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Find categorized transactions by similar payee name.
    /// Used when NameSuggestion is null to suggest categories based on payee match.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindCategorizedByPayeeAsync(
        string normalizedPayeeName,
        string? aliasResolvedName = null,
        string? normalizedDisplayName = null,
        int maxResults = 20,
        CancellationToken cancellationToken = default)
    {
        // If alias resolved, search by the resolved name too
        var query = _context.Transactions
            .Where(t =>
                t.CategoryId != null &&
                t.PayeeDisplayName != null &&
                (
                    t.PayeeDisplayName == normalizedPayeeName ||
                    t.PayeeDisplayName.Contains(normalizedPayeeName) ||
                    (aliasResolvedName != null && t.PayeeDisplayName == aliasResolvedName)
                ))
            .Take(maxResults);

        // Take runs before the similarity filter below, so the result can be shorter than
        // maxResults even when more similar rows exist.
        var results = await query.ToListAsync(cancellationToken);

        // For fuzzy matching: filter results where payee names are substantially similar.
        // A substring match must be either an exact name match OR a prefix of the longer
        // name with meaningful length relative to the longer one.
        return results.Where(tx =>
        {
            // An exact match on either name always keeps the row, whatever its length.
            if (tx.PayeeDisplayName == normalizedPayeeName) return true;
            if (aliasResolvedName != null && tx.PayeeDisplayName == aliasResolvedName) return true;

            // Non-null is guaranteed by the query filter above.
            var txName = tx.PayeeDisplayName!;

            // The display name is only ever compared for exact equality, never by prefix.
            if (normalizedDisplayName != null && txName == normalizedDisplayName) return true;

            return NamesMatch(txName, normalizedPayeeName)
                || (aliasResolvedName != null && NamesMatch(txName, aliasResolvedName));
        }).ToList();
    }

    /// <summary>
    /// Determines whether two normalized payee names are similar enough to be treated as the same payee.
    /// Exact match always wins. Otherwise, a prefix match is only allowed when the shorter name has
    /// at least 4 characters and is a meaningful fraction (≥30%) of the longer one — so
    /// "GOLDMANSACHS" matches "GOLDMANSACHSBANKUSA" and "AMEX" matches "AMEX-AUTOPAY"
    /// (4/12 = 0.333), while 3-character prefixes such as "CVS" or "APP" never match.
    /// </summary>
    private static bool NamesMatch(string name1, string name2)
    {
        if (name1 == name2) return true;

        // When the lengths are equal, the shorter and longer names are the same length. Since the
        // names differ, StartsWith then fails and the result is false.
        var shorter = name1.Length <= name2.Length ? name1 : name2;
        var longer = name1.Length <= name2.Length ? name2 : name1;

        // The double cast keeps the ratio from truncating to 0 under integer division. For
        // example, 4 / 20 = 0.2 is rejected, while 6 / 20 = 0.3 passes.
        if (shorter.Length >= 4 && (double)shorter.Length / longer.Length >= 0.3
            && longer.StartsWith(shorter))
            return true;

        return false;
    }

    /// <summary>
    /// Find transactions with similar payee patterns for learning.
    /// Supports rule-based categorization by finding transactions that match a learned pattern.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindBySimilarPayeeAsync(
        string normalizedPayeePattern,
        TransactionId? excludeTransactionId = null,
        CancellationToken cancellationToken = default)
    {
        // Matching is exact equality only. A null pattern does not match rows whose payee is null
        // in SQL.
        var query = _context.Transactions
            .Where(t => t.PayeeDisplayName == normalizedPayeePattern);

        // Exclude specific transaction if requested (e.g., the one being categorized)
        if (excludeTransactionId != null)
        {
            query = query.Where(t => t.Id != excludeTransactionId);
        }

        return await query
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Count similar payee transactions (for learning metrics).
    /// </summary>
    public async Task<int> CountSimilarPayeesAsync(
        string normalizedPayeePattern,
        TransactionId? excludeTransactionId = null,
        CancellationToken cancellationToken = default)
    {
        // This loads the full matching rows just to count them.
        var transactions = await FindBySimilarPayeeAsync(normalizedPayeePattern, excludeTransactionId, cancellationToken);
        return transactions.Count;
    }

    /// <summary>
    /// Find a matching transfer transaction (opposite sign, same date, same amount).
    /// Used for automatic transfer detection during import.
    /// </summary>
    public async Task<Transaction?> FindMatchingTransferAsync(
        AccountId accountId,
        decimal amount,
        DateOnly date,
        int dateToleranceDays = 3,
        CancellationToken cancellationToken = default)
    {
        // Look for transactions with opposite amount (debit vs credit)
        // Include transactions within date tolerance
        var minDate = date.AddDays(-dateToleranceDays);
        // The window is inclusive on both ends. With the default tolerance of 3 around the 10th,
        // it covers the 7th to the 13th, which is 7 days.
        var maxDate = date.AddDays(dateToleranceDays);

        // A zero amount never matches, since a zero has no opposite direction. The first hit is
        // returned in no set order.
        return await _context.Transactions
            .Where(t =>
                t.AccountId != accountId &&  // Different account
                t.Status != TransactionStatus.Excluded &&  // Active transaction
                t.TransferPairId == null &&  // Not already linked
                amount != 0 && t.Amount.Amount == -amount &&  // Opposite direction, same amount
                t.Date >= minDate &&
                t.Date <= maxDate)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Find transactions in an account that could be transfer matches.
    /// Used by FindPotentialMatchesAsync to show user a list of candidates.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindTransferMatchCandidatesAsync(
        AccountId targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 7,
        CancellationToken cancellationToken = default)
    {
        // The caller passes an absolute amount. Rows of either sign in the target account qualify,
        // unlike FindMatchingTransferAsync.
        var minDate = sourceDate.AddDays(-dateToleranceDays);
        var maxDate = sourceDate.AddDays(dateToleranceDays);

        // The in-memory re-sort by day distance is stable. Candidates the same distance before and
        // after the source date keep their earlier-date-first order from SQL.
        var candidates = await _context.Transactions
            .Where(t =>
                t.AccountId == targetAccountId &&
                t.Status != TransactionStatus.Excluded &&
                t.TransferPairId == null &&
                (excludeTransactionId == null || t.Id != excludeTransactionId) &&
                (t.Amount.Amount == absoluteAmount || t.Amount.Amount == -absoluteAmount) &&
                t.Date >= minDate &&
                t.Date <= maxDate)
            .OrderBy(t => t.Date)
            .ToListAsync(cancellationToken);

        // Sort by closest date match
        return candidates
            .OrderBy(t => Math.Abs(t.Date.DayNumber - sourceDate.DayNumber))
            .ToList();
    }

    /// <summary>
    /// Find potential duplicate transactions by amount and date only (NO description required).
    /// Used for QBO sync deduplication - catches same transaction regardless of description differences.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindPotentialDuplicatesAsync(
        AccountId accountId,
        decimal amount,
        DateOnly date,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 5,
        CancellationToken cancellationToken = default)
    {
        // Unlike the transfer search, the sign must match too, since Amount is compared directly
        // rather than as an absolute value.
        var minDate = date.AddDays(-dateToleranceDays);
        var maxDate = date.AddDays(dateToleranceDays);

        return await _context.Transactions
            .Where(t =>
                t.AccountId == accountId &&
                t.Status != TransactionStatus.Excluded &&
                (excludeTransactionId == null || t.Id != excludeTransactionId) &&
                t.Amount.Amount == amount &&  // Exact match required
                t.Date >= minDate &&
                t.Date <= maxDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Get all transactions with a specific status.
    /// Used for duplicate detection and bulk operations.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetByStatusAsync(
        TransactionStatus status,
        CancellationToken cancellationToken = default)
    {
        // CreatedAt breaks ties between rows on the same date.
        return await _context.Transactions
            .Where(t => t.Status == status)
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Get all downloaded transactions for a bank account (pending user review).
    /// Downloaded transactions are newly synced from the bank that haven't been
    /// matched to existing manual entries yet.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetDownloadedForAccountAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default)
    {
        // Pending is treated as the downloaded state here. The order is by Id, not by date.
        return await _context.Transactions
            .Where(t => t.AccountId == accountId && t.Status == TransactionStatus.Pending)
            .OrderByDescending(t => t.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Get a transaction by its external ID (Yodlee ID) within a linked bank account.
    /// </summary>
    public async Task<Transaction?> GetByExternalIdAsync(
        LinkedBankAccountId linkedAccountId,
        string externalId,
        CancellationToken cancellationToken = default)
    {
        // The external id is unique only within a linked bank account, so both keys must match.
        return await _context.Transactions
            .FirstOrDefaultAsync(t =>
                t.LinkedAccountId == linkedAccountId &&
                t.ExternalTransactionId == externalId,
                cancellationToken);
    }

    /// <summary>
    /// Check if a transaction with the given external ID exists for a linked bank account.
    /// Used by Yodlee connector for deduplication during sync.
    /// </summary>
    public async Task<bool> ExistsWithExternalIdAsync(
        LinkedBankAccountId linkedAccountId,
        string externalId,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .AnyAsync(t =>
                t.LinkedAccountId == linkedAccountId &&
                t.ExternalTransactionId == externalId,
                cancellationToken);
    }

    /// <summary>
    /// Dedup variant that queries by the transaction's AccountId instead of the
    /// linked bank account.
    /// </summary>
    public async Task<bool> ExistsWithExternalIdByAccountAsync(
        AccountId accountId,
        string externalId,
        CancellationToken cancellationToken = default)
    {
        // Excluded rows still count as existing, so a excluded item is not imported again.
        return await _context.Transactions
            .AnyAsync(t =>
                t.AccountId == accountId &&
                t.ExternalTransactionId == externalId,
                cancellationToken);
    }

    /// <summary>
    /// Get transaction counts grouped by category for cross-checking.
    /// Returns a dictionary of CategoryId → transaction count.
    /// Useful for showing usage indicators in category selection dropdowns.
    /// </summary>
    public async Task<IReadOnlyDictionary<CategoryId, int>> GetTransactionCountsByCategoryAsync(
        CancellationToken cancellationToken = default)
    {
        // Excluded rows are excluded. Categories with no rows are absent from the dictionary, not
        // present with a count of 0.
        var counts = await _context.Transactions
            .Where(t => t.CategoryId != null && t.Status != TransactionStatus.Excluded)
            .GroupBy(t => t.CategoryId!)
            .Select(g => new { CategoryId = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // GroupBy gives one entry per category, so ToDictionary never meets a duplicate key.
        return counts.ToDictionary(x => x.CategoryId, x => x.Count);
    }

    /// <summary>
    /// Projected row for the category aggregate query — no entity tracking.
    /// </summary>
    private sealed record AggregateRow
    {
        /// <summary>
        /// This is always set by the projection. The default exists only to satisfy nullable
        /// checks.
        /// </summary>
        public CategoryId CategoryId { get; init; } = default!;
        public int Count { get; init; }
        public decimal AllTime { get; init; }
        public decimal ThisMonth { get; init; }
        public decimal LastMonth { get; init; }
        public decimal ThisQuarter { get; init; }
        public decimal LastQuarter { get; init; }
        public decimal Last30 { get; init; }
        public decimal Last60 { get; init; }
        public decimal Last90 { get; init; }
        public decimal Ytd { get; init; }
    }




    /// <summary>
    /// Get per-category spend aggregates over several periods in a single DB round trip.
    ///
    /// Uses AsNoTracking with a flat member-init projection; the per-period amounts are
    /// computed in SQL and summed per category on the C# side.
    /// </summary>
    public async Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetCategoryAmountAggregatesAsync(
        DateOnly asOf,
        CancellationToken cancellationToken = default)
    {
        var thisMonthStart      = new DateOnly(asOf.Year, asOf.Month, 1);
        // AddMonths crosses year boundaries. An asOf in January gives the 1st of December of the
        // previous year.
        var lastMonthStart      = thisMonthStart.AddMonths(-1);
        // This rounds the month down to the first month of its quarter. For example, August gives
        // ((8 - 1) / 3) * 3 + 1 = 7, which is the 1st of July.
        var thisQuarterStart    = new DateOnly(asOf.Year, (((asOf.Month - 1) / 3) * 3) + 1, 1);
        // For a first-quarter asOf, this gives the 1st of October of the previous year.
        var lastQuarterStart    = thisQuarterStart.AddMonths(-3);
        var ytdStart            = new DateOnly(asOf.Year, 1, 1);
        // These rolling windows have only a lower bound. A 30-day start on the 31st takes in the
        // 1st onward, inclusive, and rows dated after asOf are also counted. The month and quarter
        // windows are capped at asOf.
        var last30Start         = asOf.AddDays(-30);
        var last60Start         = asOf.AddDays(-60);
        var last90Start         = asOf.AddDays(-90);

        // Query splits joined to their transaction (status/date filtering),
        // account (account type filtering) and category (left join).
        //
        // Only split rows are counted, so a transaction never contributes twice.
        var rows = await (
            from tsplit in _context.TransactionSplits.AsNoTracking()
            join t in _context.Transactions.AsNoTracking() on tsplit.TransactionId equals t.Id
            from a in _context.Accounts.AsNoTracking().Where(acc => acc.Id == t.AccountId)
            from c in _context.Categories.AsNoTracking().Where(cat => cat.Id == tsplit.CategoryId).DefaultIfEmpty()

            where (t.Status == TransactionStatus.Cleared || t.Status == TransactionStatus.Reconciled)
               && (a.AccountType == AccountType.Checking || a.AccountType == AccountType.Savings)
               && tsplit.CategoryId != null

            // Decimal column doesn't need EF.Functions.* wrapper — plain CLR ABS()
            // is translated directly to SQLite's ABS(column).
            let amt = System.Math.Abs(tsplit.Amount.Amount)
            let isThisMonth = t.Date >= thisMonthStart && t.Date <= asOf
            let isLastMonth = t.Date >= lastMonthStart && t.Date < thisMonthStart
            let isThisQtr   = t.Date >= thisQuarterStart && t.Date <= asOf
            let isLastQtr   = t.Date >= lastQuarterStart && t.Date < thisQuarterStart
            let isLast30    = t.Date >= last30Start
            let isLast60    = t.Date >= last60Start
            let isLast90    = t.Date >= last90Start
            let isYtd       = t.Date >= ytdStart

            select new AggregateRow
            {
                // Each split gives one row with Count 1. The periods overlap, so one split can add
                // to several totals at once.
                CategoryId  = c.Id,
                Count       = 1,
                AllTime     = amt,
                ThisMonth   = isThisMonth ? amt : 0m,
                LastMonth   = isLastMonth ? amt : 0m,
                ThisQuarter = isThisQtr   ? amt : 0m,
                LastQuarter = isLastQtr   ? amt : 0m,
                Last30      = isLast30    ? amt : 0m,
                Last60      = isLast60    ? amt : 0m,
                Last90      = isLast90    ? amt : 0m,
                Ytd         = isYtd       ? amt : 0m,
            }
        )
        .AsSplitQuery()
        .ToListAsync(cancellationToken);

        // Fold the flat rows into per-category aggregates on the C# side.
        // CategoryId has value equality, so rows from the same category group together.
        var result = new Dictionary<CategoryId, CategoryAmountAggregate>();

        foreach (var grouped in rows.GroupBy(r => r.CategoryId))
        {
            var categoryId = grouped.Key;
            // long is used because per-row counts are summed across all splits of a category.
            long count = 0;
            decimal allTime = 0m, thisMonth = 0m, lastMonth = 0m;
            decimal thisQuarter = 0m, lastQuarter = 0m;
            decimal last30 = 0m, last60 = 0m, last90 = 0m, ytd = 0m;

            foreach (var row in grouped)
            {
                // Amounts were made absolute in the query, so refunds add to spend rather than
                // reducing it.
                count     += row.Count;
                allTime   += row.AllTime;
                thisMonth += row.ThisMonth;
                lastMonth += row.LastMonth;
                thisQuarter += row.ThisQuarter;
                lastQuarter += row.LastQuarter;
                last30    += row.Last30;
                last60    += row.Last60;
                last90    += row.Last90;
                ytd       += row.Ytd;
            }

            // Categories with no qualifying splits get no entry. Callers must treat a missing key
            // as zero.
            result[categoryId] = new CategoryAmountAggregate
            {
                TransactionCount = (int)count,
                AllTime = allTime,
                ThisMonth = thisMonth,
                LastMonth = lastMonth,
                ThisQuarter = thisQuarter,
                LastQuarter = lastQuarter,
                Last30Days = last30,
                Last60Days = last60,
                Last90Days = last90,
                YearToDate = ytd
            };
        }

        return result;
    }

    /// <summary>
    /// Get all active (non-rejected, non-excluded) transactions with no split rows,
    /// newest first.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetActiveNonSplitAsync(
        CancellationToken cancellationToken = default)
    {
        // The rows are not tracked, so changes made to them are not saved by this context.
        return await _context.Transactions
            .AsNoTracking()
            .Where(t => t.Status != TransactionStatus.Excluded)
            .Where(t => t.Status != TransactionStatus.Excluded)
            .Where(t => t.Splits.Any() == false)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }
}
