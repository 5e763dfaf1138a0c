/*
 * Stages one batch of bank-connector transactions for one internal account as Downloaded
 * transactions, skipping rows whose external ID the account already holds. The remaining rows go
 * through the matching pipeline against the account's entries from the last 180 days. Each match
 * then has one of three outcomes: it links the bank ID onto an existing entry, it is dropped as
 * already recorded, or it becomes a Downloaded row that carries match details for review. Rows
 * with no match become plain Downloaded rows. When the account looks like it is being synced for
 * the first time, the handler returns review items and stages nothing. Balances, the sync cursor
 * time and the account's sync time are then updated and saved in a single unit-of-work call.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Handler that creates Transaction entities with Downloaded status from connector data.
/// Uses external_transaction_id for duplicate detection and fuzzy matching for import review.
/// Returns enriched result with match details for DuplicateReview dialog multi-match UX.
///
/// SimpleFin same-day duplicates are resolved by replacing the old ExternalTransactionId.
/// </summary>
public class StagePendingTransactionsCommandHandler : IRequestHandler<StagePendingTransactionsCommand, StagePendingTransactionsResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly ITransactionMatchingPipeline _matchingPipeline;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional logger. Every log call uses ?., so the handler runs the same without one.
    /// </summary>
    private readonly ILogger<StagePendingTransactionsCommandHandler>? _logger;

    /// <summary>
    /// The logger defaults to null, so callers can build the handler without logging.
    /// </summary>
    public StagePendingTransactionsCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ILinkedBankAccountRepository linkedAccountRepository,
        ITransactionMatchingPipeline matchingPipeline,
        IInvoicePaymentRepository invoicePaymentRepository,
        IUnitOfWork unitOfWork,
        ILogger<StagePendingTransactionsCommandHandler>? logger = null)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _linkedAccountRepository = linkedAccountRepository;
        _matchingPipeline = matchingPipeline;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Returns Ok with staged, skipped, matched and auto-linked counts. It returns NeedsReview when
    /// a first sync is detected. It returns Failed when the account is missing or when anything
    /// inside the try block throws. The empty-batch path runs outside the try, so exceptions there
    /// reach the caller.
    /// </summary>
    public async Task<StagePendingTransactionsResult> Handle(
        StagePendingTransactionsCommand request,
        CancellationToken cancellationToken)
    {
        // An empty batch stages nothing. When a balance was reported, it only refreshes the linked
        // account's balance and sync time. Without a reported balance, nothing is loaded or saved.
        // Zero counts are returned in both cases.
        if (request.Transactions.Count == 0)
        {
            if (request.BankReportedBalance != null)
            {
                var linkedAccountId = new LinkedBankAccountId(request.LinkedBankAccountId);
                var linkedAccount = await _linkedAccountRepository.GetByIdAsync(linkedAccountId, cancellationToken);
                if (linkedAccount != null)
                {
                    linkedAccount.UpdateBalances(request.BankReportedBalance, null);
                    // The cursor is written back unchanged, or as an empty string when it had
                    // none, so only the last-sync time moves forward.
                    linkedAccount.UpdateSyncCursor(linkedAccount.SyncCursor ?? string.Empty, DateTime.UtcNow);
                    await _unitOfWork.SaveChangesAsync(cancellationToken);
                }
            }

            return StagePendingTransactionsResult.Ok(0, 0, 0, 0);
        }

        try
        {
            // Both IDs are wrapped once and reused for every repository call and entity update
            // below.
            var linkedAccountId = new LinkedBankAccountId(request.LinkedBankAccountId);
            var internalAccountId = new AccountId(request.InternalAccountId);

            _logger?.LogInformation(
                "[StagePending] Creating {Count} Downloaded transactions for LinkedAccount={LinkedId}, InternalAccount={InternalId}",
                request.Transactions.Count, request.LinkedBankAccountId, request.InternalAccountId);

            // A missing account returns Failed before any entity is touched or saved.
            var account = await _accountRepository.GetByIdAsync(internalAccountId, cancellationToken);
            if (account == null)
            {
                return StagePendingTransactionsResult.Failed($"Account {request.InternalAccountId} not found");
            }

            // externalIds keeps batch order and any repeats. batchExternalIds is used later to
            // tell whether a matched entry's current ID also arrives in this same batch.
            var externalIds = request.Transactions.Select(t => t.ExternalTransactionId).ToList();
            var batchExternalIds = externalIds.ToHashSet();

            // Dedup check scoped to internalAccountId only.
            // The ExternalTransactionId is unique per account, not globally.
            var existingIdSet = new HashSet<string>();
            // Runs one repository query per row, so a batch of 50 makes 50 calls. These checks are
            // not limited to the 180-day window used for matching.
            foreach (var externalId in externalIds)
            {
                if (await _transactionRepository.ExistsWithExternalIdByAccountAsync(internalAccountId, externalId, cancellationToken))
                {
                    existingIdSet.Add(externalId);
                }
            }

            _logger?.LogInformation(
                "[StagePending] ExternalId dedup: {Found} of {Total} already exist in account {AccountId} (checked by AccountId)",
                existingIdSet.Count, externalIds.Count, internalAccountId.Value);

            // Log which ExternalIds are NEW (not found in DB)
            var newExternalIds = externalIds.Where(id => !existingIdSet.Contains(id)).ToList();
            if (newExternalIds.Count > 0)
            {
                // Sample a few new ones for debugging
                foreach (var newId in newExternalIds.Take(10))
                {
                    // First cannot throw here, because every newId was taken from this same batch.
                    var txn = request.Transactions.First(t => t.ExternalTransactionId == newId);
                    _logger?.LogDebug(
                        "[StagePending] NEW ExternalId (not in DB): {ExtId} — Date={Date}, Amount={Amount}, Payee={Payee}",
                        newId, txn.Date, txn.Amount, txn.PayeeName);
                }
                if (newExternalIds.Count > 10)
                {
                    _logger?.LogDebug("[StagePending] ... and {More} more new ExternalIds", newExternalIds.Count - 10);
                }
            }

            // Uses a window of 180 days before today's UTC date. Older entries are neither match
            // targets nor counted by the first-sync check below.
            var sinceDate = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-180));
            var existingTransactions = await _transactionRepository.GetByAccountAsync(internalAccountId, false, cancellationToken);
            var recentExistingTransactions = existingTransactions.Where(t => t.Date >= sinceDate).ToList();

            // Maps each match result's transaction ID back to the tracked entity, which the
            // auto-link and relink steps then modify in place.
            var existingTxnEntityLookup = recentExistingTransactions.ToDictionary(t => t.Id.Value, t => t);
            // Projects each entity into the pipeline's input shape. For example, an entry with no
            // original payee uses its display name, and it falls back to an empty string when both
            // are missing.
            var existingTxnList = recentExistingTransactions.Select(t => new ExistingTransaction
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeOriginalName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? string.Empty,
                PayeeDisplayName = t.PayeeDisplayName ?? string.Empty,
                ImportId = t.ImportId,
                CheckNumber = t.CheckNumber,
                Memo = t.Memo,
                CategoryId = t.CategoryId?.Value,
                ExternalTransactionId = t.ExternalTransactionId,
                IsTransfer = t.IsTransfer
            }).ToList();

            // Enrich with invoice-payment links so the matching pipeline can detect
            // that a Downloaded SimpleFin row is the bank-statement image of an already-
            // entered InvoicePayment (avoids the user seeing duplicate-review prompts).
            existingTxnList = (await existingTxnList.WithInvoicePaymentLinksAsync(_invoicePaymentRepository, cancellationToken)).ToList();

            // Built after the invoice-payment enrichment and only from entries that have a
            // category. A matched Downloaded row inherits its category from this lookup.
            var existingTxnCategoryLookup = existingTxnList
                .Where(t => t.CategoryId != null)
                .ToDictionary(t => t.Id, t => t.CategoryId!.Value);

            _logger?.LogInformation("[StagePending] Loaded {TotalCount} existing transactions for matching (since {SinceDate})",
                recentExistingTransactions.Count, sinceDate);

            // Rows with known external IDs are left out. CandidateId is the external ID, so match
            // results come back keyed by it, and both the review loop and TryGetValue below rely
            // on that key.
            var candidates = request.Transactions
                .Where(t => !existingIdSet.Contains(t.ExternalTransactionId))
                .Select(t => new MatchCandidate
                {
                    CandidateId = t.ExternalTransactionId,
                    AccountId = request.InternalAccountId,
                    Date = DateOnly.FromDateTime(t.Date),
                    Amount = t.Amount,
                    PayeeName = t.PayeeName,
                    Memo = t.Memo ?? t.MerchantName,
                    ImportId = t.ExternalTransactionId,
                    ExternalTransactionId = t.ExternalTransactionId,
                    Source = "SimpleFin"
                })
                .ToList();

            // The same options object supplies AutoLinkConfidenceThreshold for the staging loop.
            var options = MatchingOptions.Default;

            // Results are read by candidate external ID, and each one names one existing
            // transaction.
            var matchResults = await _matchingPipeline.FindMatchesAsync(candidates, existingTxnList, options, cancellationToken);

            _logger?.LogInformation(
                "[StagePending] Matching complete: {Matched} matches found for {Total} candidates against {ExistingCount} existing transactions",
                matchResults.Count, candidates.Count, existingTxnList.Count);

            // ========================================
            // FIRST SYNC DETECTION
            // If account already has local transactions (from manual entry, file import,
            // or any prior saves) but none have external IDs, this is the first SimpleFin sync.
            // Build complete match picture and return for DuplicateReview.
            // ========================================
            if (recentExistingTransactions.Count > 0 &&
                !recentExistingTransactions.Any(t => t.ExternalTransactionId != null) &&
                matchResults.Count > 0)
            {
                // The first-sync path runs only when all three conditions hold: recent entries
                // exist, none of them carries an external ID, and at least one match was found. If
                // any condition fails, normal staging runs.
                _logger?.LogInformation(
                    "[StagePending] FIRST SYNC DETECTED: {MatchCount} matches found for account with {ExistingCount} existing transactions (none linked). Returning for user review.",
                    matchResults.Count, recentExistingTransactions.Count);

                // Each item pairs an incoming row with the existing entry it matched. A result is
                // dropped without notice when either side cannot be found.
                var reviewItems = new List<DuplicateReviewItem>();
                foreach (var (externalId, matchResult) in matchResults)
                {
                    var stagedTxn = request.Transactions
                        .FirstOrDefault(t => t.ExternalTransactionId == externalId);
                    if (stagedTxn == null) continue;

                    var existingTxn = existingTxnList.FirstOrDefault(e => e.Id == matchResult.MatchedTransactionId);
                    if (existingTxn == null) continue;

                    reviewItems.Add(new DuplicateReviewItem
                    {
                        ExternalTransactionId = externalId,
                        IncomingDate = DateOnly.FromDateTime(stagedTxn.Date),
                        IncomingAmount = stagedTxn.Amount,
                        IncomingPayee = stagedTxn.PayeeName,
                        IncomingMemo = stagedTxn.Memo,
                        ExistingTransactionId = existingTxn.Id,
                        ExistingDate = existingTxn.Date,
                        ExistingAmount = existingTxn.Amount,
                        ExistingPayee = existingTxn.PayeeOriginalName,
                        ExistingMemo = existingTxn.Memo,
                        ConfidencePercent = matchResult.ConfidencePercent,
                        MatchType = matchResult.MatchType,
                        MatchReasons = matchResult.MatchReasons
                    });
                }

                // No transaction is added or linked on this path. Only the linked account's
                // balance and sync time change, so a later call with the same rows still finds
                // their IDs absent.
                var firstSyncAccount = await _linkedAccountRepository.GetByIdAsync(linkedAccountId, cancellationToken);
                if (firstSyncAccount != null)
                {
                    if (request.BankReportedBalance != null)
                        firstSyncAccount.UpdateBalances(request.BankReportedBalance, null);
                    firstSyncAccount.UpdateSyncCursor(firstSyncAccount.SyncCursor ?? string.Empty, DateTime.UtcNow);
                }
                // Saves even when the linked account was not found, in which case nothing has
                // changed.
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                // The first count is how many batch IDs already existed in the account.
                return StagePendingTransactionsResult.NeedsReview(existingIdSet.Count, reviewItems);
            }

            // staged counts every row added, including matched ones. matched counts added rows
            // that carry match info. autoLinked counts rows that were attached to, or absorbed by,
            // an existing entry without a new row.
            int staged = 0;
            int matched = 0;
            int autoLinked = 0;
            // Walks the batch in order. Rows whose ID the account already holds are passed over
            // without counting here; they are reported through existingIdSet.Count.
            foreach (var stagedTxn in request.Transactions)
            {
                if (!existingIdSet.Contains(stagedTxn.ExternalTransactionId))
                {
                    if (matchResults.TryGetValue(stagedTxn.ExternalTransactionId, out var matchResult))
                    {
                        // Auto-linking needs three things: confidence at or above the threshold, a
                        // match type other than InvoicePaymentDeposit, and the matched entry
                        // present in the 180-day lookup. If any check fails, the row becomes a
                        // Downloaded row with match info.
                        if (matchResult.ConfidencePercent >= options.AutoLinkConfidenceThreshold &&
                            matchResult.MatchType != "InvoicePaymentDeposit" &&
                            existingTxnEntityLookup.TryGetValue(matchResult.MatchedTransactionId, out var matchedEntity))
                        {
                            // An entry with no bank ID can take this row's ID directly, unless it
                            // is reconciled.
                            if (matchedEntity.ExternalTransactionId == null)
                            {
                                // A reconciled entry is left untouched, and the incoming row falls
                                // through to a Downloaded row with match info.
                                if (matchedEntity.IsReconciled)
                                {
                                    _logger?.LogWarning(
                                        "[StagePending] SKIP AUTO-LINK: existing {MatchId} is reconciled, creating Downloaded instead",
                                        matchResult.MatchedTransactionId);
                                }
                                else
                                {
                                    // Writes the linked account and the new external ID onto the
                                    // existing entity, which the final save persists. No new row
                                    // is created, so staged does not change.
                                    matchedEntity.SetBankSyncInfo(linkedAccountId, stagedTxn.ExternalTransactionId, null, false);
                                    autoLinked++;

                                    _logger?.LogInformation(
                                        "[StagePending] AUTO-LINKED: SimpleFin {ExternalId} → existing {MatchId} ({Confidence}% {Type}, payee: {Payee})",
                                        stagedTxn.ExternalTransactionId, matchResult.MatchedTransactionId,
                                        matchResult.ConfidencePercent, matchResult.MatchType, stagedTxn.PayeeName);
                                    // Skips row creation for this bank row.
                                    continue;
                                }
                            }
                            else
                            {
                                // Same-date relink: matched transaction has a different ExternalTransactionId.
                                // This happens when the user re-enters a transaction or SimpleFin assigns
                                // a new ID on re-import. Replace the old ExternalTransactionId with the new one.
                                // Allow re-linking unless the transaction is already finalized
                                // (prevents overwriting manually-linked transactions).
                                var incomingDateOnly = DateOnly.FromDateTime(stagedTxn.Date);
                                var existingDateOnly = matchedEntity.Date;
                                // DayNumber gives whole days, and Abs makes the order of the two
                                // dates irrelevant.
                                var dateDiff = Math.Abs(incomingDateOnly.DayNumber - existingDateOnly.DayNumber);

                                // A difference of at most one day counts as the same transaction
                                // under a new external ID. For example, the 3rd against the 4th
                                // gives a dateDiff of 1 and is relinked. The 3rd against the 10th
                                // gives 7 and falls through to create a new Downloaded row. When the
                                // entry's current external ID is also in this batch, both are real
                                // transactions and a new Downloaded row is created as well.
                                if (dateDiff <= 1 && !batchExternalIds.Contains(matchedEntity.ExternalTransactionId))
                                {
                                    // An entry that is not finalized takes the new external ID in
                                    // place of its old one.
                                    if (!matchedEntity.Status.IsFinalized())
                                    {
                                        matchedEntity.SetBankSyncInfo(linkedAccountId, stagedTxn.ExternalTransactionId, null, false);
                                        autoLinked++;

                                        _logger?.LogInformation(
                                            "[StagePending] RELINKED: SimpleFin {ExternalId} → existing {MatchId} (replaced old ExtId={OldExtId}, same date {Date}, {Confidence}% {Type})",
                                            stagedTxn.ExternalTransactionId, matchResult.MatchedTransactionId,
                                            matchedEntity.ExternalTransactionId,
                                            incomingDateOnly, matchResult.ConfidencePercent, matchResult.MatchType);
                                        continue;
                                    }

                                    // Already linked or finalized — don't create a duplicate
                                    autoLinked++;
                                    // A finalized entry keeps its old ID. The incoming row is
                                    // dropped without a new row, yet it still counts toward
                                    // autoLinked.
                                    _logger?.LogInformation(
                                        "[StagePending] SKIP-FINALIZED: SimpleFin {ExternalId} matches finalized {MatchId} (Status={Status}, same date {Date}, {Confidence}% {Type}) — skipping",
                                        stagedTxn.ExternalTransactionId, matchResult.MatchedTransactionId,
                                        matchedEntity.Status, incomingDateOnly, matchResult.ConfidencePercent, matchResult.MatchType);
                                    continue;
                                }

                                // Different date, or the linked ID is still in this batch: a separate charge — create as Downloaded
                                _logger?.LogInformation(
                                    "[StagePending] RECURRING-CHARGE: incoming {ExtId} ({Date}) matched already-linked {MatchId} ({ExistingDate}), dateDiff={DateDiff} days — creating Downloaded",
                                    stagedTxn.ExternalTransactionId, incomingDateOnly,
                                    matchResult.MatchedTransactionId, matchedEntity.Date, dateDiff);
                            }
                        }

                        // Reached by every match that was neither linked nor dropped. That covers
                        // low confidence, InvoicePaymentDeposit, an entry missing from the lookup,
                        // a reconciled entry, and a date gap over one day or a current ID present
                        // in this batch. The amount takes the account's currency.
                        var money = new Money(stagedTxn.Amount, account.Currency);
                        var transaction = Transaction.CreateFromBankDownload(
                            internalAccountId,
                            DateOnly.FromDateTime(stagedTxn.Date),
                            money,
                            stagedTxn.PayeeName,
                            linkedAccountId,
                            stagedTxn.ExternalTransactionId,
                            stagedTxn.MerchantName,
                            stagedTxn.Memo,
                            stagedTxn.Category,
                            stagedTxn.IsPending);

                        // Joins the pipeline's reasons with "; ", so "Same amount" and "Payee
                        // similar" become "Same amount; Payee similar". With no reasons, it names
                        // the handler that produced the match.
                        var matchReason = matchResult.MatchReasons.Count > 0
                            ? string.Join("; ", matchResult.MatchReasons)
                            : $"Matched by {matchResult.HandlerName}";

                        // Stores the matched ID, confidence, type and reason on the new row, so
                        // review can show both sides.
                        transaction.SetMatchInfo(
                            new TransactionId(matchResult.MatchedTransactionId),
                            matchResult.ConfidencePercent,
                            matchResult.MatchType,
                            matchReason);

                        matched++;

                        _logger?.LogDebug(
                            "[StagePending] Transaction {ExternalId} matched to {MatchId} ({Confidence}% {Type}) - created for review",
                            stagedTxn.ExternalTransactionId, matchResult.MatchedTransactionId,
                            matchResult.ConfidencePercent, matchResult.MatchType);

                        // Copies the matched entry's category, tagged as Recent and
                        // "MatchedTransaction". This happens only when that entry had a category.
                        if (existingTxnCategoryLookup.TryGetValue(matchResult.MatchedTransactionId, out var categoryId))
                        {
                            transaction.Categorize(
                                new CategoryId(categoryId),
                                CategorySource.Recent,
                                "MatchedTransaction");

                            _logger?.LogDebug(
                                "[StagePending] Transaction {ExternalId} auto-assigned category from match: {CategoryId}",
                                stagedTxn.ExternalTransactionId, categoryId);
                        }

                        // Added to the repository here and persisted by the single save near the
                        // end.
                        await _transactionRepository.AddAsync(transaction, cancellationToken);
                        staged++;
                    }
                    else
                    {
                        // An unmatched row becomes a plain Downloaded row with no match info or
                        // category.
                        var money = new Money(stagedTxn.Amount, account.Currency);
                        var transaction = Transaction.CreateFromBankDownload(
                            internalAccountId,
                            DateOnly.FromDateTime(stagedTxn.Date),
                            money,
                            stagedTxn.PayeeName,
                            linkedAccountId,
                            stagedTxn.ExternalTransactionId,
                            stagedTxn.MerchantName,
                            stagedTxn.Memo,
                            stagedTxn.Category,
                            stagedTxn.IsPending);

                        await _transactionRepository.AddAsync(transaction, cancellationToken);
                        staged++;
                    }
                }
            }

            // Runs only when the account has no transactions at any date, its opening balance is
            // zero, and a balance was reported. The sum covers every row in the request. For
            // example, a reported 1,000 with rows of +400 and −150 sums to 250, giving an opening
            // balance of 750.
            if (!existingTransactions.Any() && account.OpeningBalance.Amount == 0 && request.BankReportedBalance.HasValue && request.Transactions.Count > 0)
            {
                var stagedSum = request.Transactions.Sum(t => t.Amount);
                var calculatedOpeningBalance = request.BankReportedBalance.Value - stagedSum;

                account.UpdateOpeningBalance(new Money(calculatedOpeningBalance, account.Currency));
                // The account's current balance is set to the bank-reported figure, not derived
                // from the rows.
                account.UpdateBalance(new Money(request.BankReportedBalance.Value, account.Currency));
                await _accountRepository.UpdateAsync(account, cancellationToken);

                _logger?.LogInformation(
                    "[StagePending] Auto-calculated opening balance for new account {AccountId}: BankReported={BankBal}, StagedSum={StagedSum}, OpeningBalance={OpenBal}",
                    internalAccountId.Value, request.BankReportedBalance.Value, stagedSum, calculatedOpeningBalance);
            }

            // The linked account is reloaded after staging. When it is missing, the balance and
            // cursor refresh is skipped without notice.
            var linkedAccount = await _linkedAccountRepository.GetByIdAsync(linkedAccountId, cancellationToken);
            if (linkedAccount != null)
            {
                if (request.BankReportedBalance != null)
                {
                    linkedAccount.UpdateBalances(request.BankReportedBalance, null);
                    _logger?.LogDebug(
                        "[StagePending] Updated LinkedBankAccount {Id} balance to {Balance}",
                        linkedAccountId.Value, request.BankReportedBalance);
                }
                // As on the other paths, the cursor value stays the same and only the sync time is
                // updated.
                linkedAccount.UpdateSyncCursor(linkedAccount.SyncCursor ?? string.Empty, DateTime.UtcNow);
            }

            // Records the sync time on the internal account as well, and marks the account updated
            // for the save below.
            account.RecordSync(DateTime.UtcNow);
            await _accountRepository.UpdateAsync(account, cancellationToken);

            // This one save commits the new rows, the relinked entities, the opening balance, and
            // the account and linked-account updates together.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger?.LogInformation(
                "[StagePending] Complete: {Staged} Downloaded created, {Skipped} skipped (duplicates), {Matched} with matches for review, {AutoLinked} auto-linked to existing",
                staged, existingIdSet.Count, matched, autoLinked);

            // The skipped count is the number of distinct batch IDs that the account already held.
            return StagePendingTransactionsResult.Ok(staged, existingIdSet.Count, matched, autoLinked);
        }
        catch (Exception ex)
        {
            // Any exception, including one from the save, becomes a Failed result instead of
            // propagating. No further save is attempted after a failure.
            _logger?.LogError(ex, "[StagePending] Failed to stage transactions: {Message}", ex.Message);
            return StagePendingTransactionsResult.Failed($"Failed to stage transactions: {ex.Message}");
        }
    }
}
