/*
 * Pulls bank accounts and recent transactions from SimpleFin and stages them against internal
 * accounts. It asks the UI, through optional callbacks, to repair broken links, map new accounts
 * and review possible duplicates. SyncAsync is the entry point: it gets a decrypted access URL,
 * recovering it from the stored bank connection when settings lack it, and calls PrepareSyncAsync
 * to sort upstream accounts into syncable, unmapped and broken. It calls PrepareSyncAsync again
 * after each dialog, then hands the syncable list to SyncAccountsAsync. SyncAccountsAsync fetches
 * every transaction in one call, splits them by account and passes each slice to
 * SyncAccountTransactionsAsync, which sends staging and duplicate-decision commands through the
 * mediator. A shared _isSyncing flag turns away a second SyncAsync while one is running, and
 * results reach callers through events, the progress view model and the callbacks.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services.Banking;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Domain.Banking;
using RenlaRa.Infrastructure.Banking.SimpleFin;
using System.Diagnostics;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for synchronizing SimpleFin bank accounts with RenlaRa transactions.
/// This is the core sync logic that can be invoked from:
/// - Manual sync button in Bank Register
/// - Auto-sync on app startup
/// - Background auto-sync timer
/// </summary>
public class SimpleFinSyncService : ISimpleFinSyncService
{
    /// <summary>
    /// Supplies the SimpleFIN setup-token adapter. SyncAsync and SyncAccountsAsync each ask for it
    /// separately, and both treat a null adapter as unavailable.
    /// </summary>
    private readonly IBankConnectionFactory _bankConnectionFactory;
    private readonly IDesktopSettingsService _settingsService;
    /// <summary>
    /// Encrypts and decrypts the access URL as it is kept in desktop settings.
    /// GetSimpleFinAccessUrl decrypts with it, and the recovery path re-encrypts with it before
    /// writing back.
    /// </summary>
    private readonly IApiKeyEncryptionService _encryptionService;
    /// <summary>
    /// Decrypts the access token stored on the bank connection. That value is encrypted differently
    /// from the settings copy, so recovery decrypts with this service and re-encrypts with
    /// _encryptionService.
    /// </summary>
    private readonly ITokenEncryptionService _tokenEncryption;
    private readonly IScopedMediator _mediator;
    /// <summary>
    /// Optional. When it is null, the cache invalidation after a successful sync is silently
    /// skipped.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly ILogger<SimpleFinSyncService> _logger;

    /// <summary>
    /// Set at the start of SyncAsync and cleared in its outer finally. While it is true, any
    /// further SyncAsync call returns "Sync already in progress" at once.
    /// </summary>
    private bool _isSyncing;

    /// <summary>
    /// Raised when sync progress changes. Use this to update UI.
    /// </summary>
    public event EventHandler<SyncProgressEventArgs>? SyncProgressChanged;

    /// <summary>
    /// Raised when sync completes (success or failure).
    /// </summary>
    public event EventHandler<SyncCompletedEventArgs>? SyncCompleted;

    /// <summary>
    /// Returns true if a sync is currently in progress.
    /// </summary>
    public bool IsSyncing => _isSyncing;

    /// <summary>
    /// The cache invalidation service is the only optional dependency. Every other argument is
    /// stored as given, with no null checks.
    /// </summary>
    public SimpleFinSyncService(
        IBankConnectionFactory bankConnectionFactory,
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService,
        IScopedMediator mediator,
        ILogger<SimpleFinSyncService> logger,
        ITokenEncryptionService tokenEncryption,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _tokenEncryption = tokenEncryption;
        _bankConnectionFactory = bankConnectionFactory;
        _settingsService = settingsService;
        _encryptionService = encryptionService;
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        _logger = logger;
    }

    /// <summary>
    /// Performs a full SimpleFin sync.
    /// Returns a result with transaction counts and status.
    /// </summary>
    public async Task<SimpleFinSyncResult> SyncAsync(SimpleFinSyncCallbacks callbacks, CancellationToken cancellationToken = default)
    {
        // Used only to put elapsed milliseconds into the debug logs that trace how long each setup
        // step takes.
        var stopwatch = Stopwatch.StartNew();
        _logger.LogInformation("[SimpleFinSync] SyncAsync started at {Time}", DateTime.Now.ToString("HH:mm:ss.fff"));

        // This check and its early return sit before the try, so a rejected call never reaches the
        // finally that resets the flag. The sync already running stays the only one that clears
        // it.
        if (_isSyncing)
        {
            _logger.LogWarning("[SimpleFinSync] Sync already in progress");
            return new SimpleFinSyncResult { Success = false, ErrorMessage = "Sync already in progress" };
        }

        // Set just before the try so that every later exit, including returns and exceptions, goes
        // through the finally that resets it.
        _isSyncing = true;

        try
        {
            _logger.LogDebug("[SimpleFinSync] Getting access URL... ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);
            // Auto-recover SimpleFin access URL from BankConnection if missing from settings
            var accessUrl = await GetOrRecoverSimpleFinAccessUrlAsync(cancellationToken);
            // A missing URL after the recovery attempt ends the sync with a failure result. Like
            // the other early returns inside the try, it raises no SyncCompleted event.
            if (string.IsNullOrEmpty(accessUrl))
            {
                _logger.LogWarning("[SimpleFinSync] No SimpleFin access URL configured");
                return new SimpleFinSyncResult
                {
                    Success = false,
                    ErrorMessage = "SimpleFin not configured. Please connect in Settings."
                };
            }
            _logger.LogDebug("[SimpleFinSync] Access URL retrieved ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);

            // The adapter is looked up on every sync. A null here means the factory has no
            // SimpleFIN adapter registered.
            var adapter = _bankConnectionFactory.GetSetupTokenAdapter(BankProvider.SimpleFIN);
            if (adapter == null)
            {
                _logger.LogWarning("[SimpleFinSync] SimpleFin adapter not available");
                return new SimpleFinSyncResult
                {
                    Success = false,
                    ErrorMessage = "SimpleFin service not available"
                };
            }
            _logger.LogDebug("[SimpleFinSync] Adapter ready ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);

            // Prepare sync (fetch accounts, check existing mapping)
            _logger.LogDebug("[SimpleFinSync] Calling PrepareSyncAsync... ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);
            // PrepareSyncAsync returns null for the syncable and unmapped lists when they are
            // empty. Broken links are null only when no SimpleFin connection exists, which is why
            // each list below is checked for both null and Count.
            var (accountsToSync, unmappedAccounts, brokenLinks, connectionId, connectionErrors) =
                await PrepareSyncAsync(adapter, accessUrl, cancellationToken);
            _logger.LogDebug("[SimpleFinSync] PrepareSyncAsync complete ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);

            // Handle broken links first
            if (brokenLinks != null && brokenLinks.Count > 0)
            {
                _logger.LogInformation("[SimpleFinSync] Found {Count} broken links", brokenLinks.Count);

                // With no broken-links callback, the broken links are ignored and the sync goes on
                // with whatever accounts are still mapped.
                if (callbacks.ShowBrokenLinksDialog != null)
                {
                    // True means the user relinked the accounts. Because the links changed in
                    // storage, everything is re-prepared, which fetches accounts from SimpleFin
                    // again. The fresh broken-links list is not checked a second time.
                    var relinked = await callbacks.ShowBrokenLinksDialog(brokenLinks);

                    // A false answer stops the whole sync before any transactions are fetched, and
                    // the result marks both the cancellation and the broken links.
                    if (!relinked)
                    {
                        // User cancelled - don't sync
                        return new SimpleFinSyncResult
                        {
                            Success = false,
                            WasCancelled = true,
                            HasBrokenLinks = true
                        };
                    }

                    // Re-prepare sync after repair
                    (accountsToSync, unmappedAccounts, brokenLinks, connectionId, connectionErrors) =
                        await PrepareSyncAsync(adapter, accessUrl, cancellationToken);
                }
            }

            // Handle unmapped accounts - show mapping dialog
            if (unmappedAccounts != null && unmappedAccounts.Count > 0)
            {
                // Reached with the unmapped list from the most recent PrepareSyncAsync, so
                // accounts relinked in the broken-links step are no longer counted here.
                _logger.LogInformation("[SimpleFinSync] Found {Count} unmapped accounts", unmappedAccounts.Count);

                // Without a mapping callback, unmapped accounts are left out and only
                // already-mapped accounts sync.
                if (callbacks.ShowAccountMappingDialog != null)
                {
                    // Pass the connection ID explicitly to ensure account linking uses the correct connection
                    var mappings = await callbacks.ShowAccountMappingDialog(unmappedAccounts, connectionId);

                    // Only null versus non-null matters here. The returned mappings are not read,
                    // and the new links are picked up by the following PrepareSyncAsync.
                    if (mappings == null)
                    {
                        // User cancelled
                        return new SimpleFinSyncResult
                        {
                            Success = false,
                            WasCancelled = true,
                            HasUnmappedAccounts = true
                        };
                    }

                    // Re-prepare sync after mapping
                    (accountsToSync, unmappedAccounts, brokenLinks, connectionId, connectionErrors) =
                        await PrepareSyncAsync(adapter, accessUrl, cancellationToken);
                }
            }

            // Deduplicate accounts by ExternalId so the same external account
            // is never synced twice; the first entry for each ExternalId is kept.
            if (accountsToSync != null)
            {
                // This step also guards SyncAccountsAsync, which builds a dictionary keyed by
                // ExternalId, and ToDictionary throws on a repeated key. For example, entries with
                // ExternalIds A, A, B become A, B, and the warning logs 3 → 2.
                var beforeCount = accountsToSync.Count;
                accountsToSync = accountsToSync
                    .GroupBy(a => a.ExternalId)
                    .Select(g => g.First())
                    .ToList();
                // The warning fires only when something was actually removed.
                if (accountsToSync.Count < beforeCount)
                {
                    _logger.LogWarning(
                        "[SimpleFinSync] Deduplicated sync list: {Before} → {After} accounts",
                        beforeCount, accountsToSync.Count);
                }
            }

            // Having nothing to sync still counts as success. In that case the last-sync time is
            // not updated and no SyncCompleted event is raised.
            if (accountsToSync == null || accountsToSync.Count == 0)
            {
                _logger.LogWarning("[SimpleFinSync] No accounts to sync");
                return new SimpleFinSyncResult { Success = true, NewTransactions = 0, SkippedTransactions = 0 };
            }

            // Check for stale data and log warnings
            var staleDataWarnings = BankDataStalenessDetector.GetStaleDataWarnings(accountsToSync, DateTime.UtcNow);
            // The warnings are only logged here. They are also returned to the caller in
            // StaleDataWarnings on success.
            foreach (var warning in staleDataWarnings)
            {
                _logger.LogWarning("[SimpleFinSync] Stale bank data: {Warning}", warning);
            }

            // Start the sync UI
            _logger.LogDebug("[SimpleFinSync] Creating progress dialog... ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);
            // The progress view model is created per sync and starts with one row per account,
            // keyed by ExternalId, which later progress updates use to find the row.
            var progressDialog = new SyncProgressDialogViewModel(_logger as ILogger<SyncProgressDialogViewModel>);
            progressDialog.Initialize(accountsToSync.Select(a =>
                (a.ExternalId, a.DisplayName, a.InternalAccountId)));

            _logger.LogDebug("[SimpleFinSync] Showing progress dialog... ({Elapsed}ms)", stopwatch.ElapsedMilliseconds);
            // The dialog is optional to show, but it is updated and completed either way, and its
            // WasCancelled flag feeds the result.
            callbacks.ShowProgressDialog?.Invoke(progressDialog);

            // Sync each account
            int newTxns, skippedTxns, autoLinkedTxns;
            // The inner finally marks the dialog complete even when syncing throws. The exception
            // then goes on to the outer catch blocks.
            try
            {
                (newTxns, skippedTxns, autoLinkedTxns) = await SyncAccountsAsync(accountsToSync, progressDialog, cancellationToken, callbacks);
            }
            finally
            {
                progressDialog.Complete();
            }

            // Update settings
            _settingsService.SimpleFinLastSync = DateTime.UtcNow;

            // Reached even when the account loop stopped early on cancellation, because that loop
            // breaks rather than throwing. The last-sync time and cache invalidation therefore
            // apply to partial syncs too.
            _logger.LogInformation("[SimpleFinSync] Sync complete. Invalidating all caches.");
            // Runs after the last-sync time is stored, so anything rebuilding from the invalidated
            // caches sees the new data.
            _cacheInvalidationService?.InvalidateAll("SimpleFinSync");

            var completedArgs = new SyncCompletedEventArgs
            {
                Success = true,
                NewTransactions = newTxns,
                SkippedTransactions = skippedTxns,
                WasCancelled = progressDialog.WasCancelled
            };

            // The event fires before the awaited completion callback, so event listeners hear of
            // the sync first.
            SyncCompleted?.Invoke(this, completedArgs);

            // The completion callback runs only on the success path. Failure paths raise the event
            // but never call it.
            if (callbacks.OnSyncCompleted != null)
            {
                await callbacks.OnSyncCompleted();
            }

            // Connection errors come from the last PrepareSyncAsync call, so they reflect the
            // account fetch that followed any dialog.
            return new SimpleFinSyncResult
            {
                Success = true,
                NewTransactions = newTxns,
                SkippedTransactions = skippedTxns,
                AutoLinkedTransactions = autoLinkedTxns,
                WasCancelled = progressDialog.WasCancelled,
                ConnectionErrors = connectionErrors,
                StaleDataWarnings = staleDataWarnings
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation raises no SyncCompleted event, unlike the three other catch blocks.
            _logger.LogInformation("[SimpleFinSync] Sync cancelled");
            return new SimpleFinSyncResult { Success = false, WasCancelled = true };
        }
        catch (SimpleFinAuthenticationException authEx)
        {
            // This handler is listed before the SimpleFinException handler, so it is matched
            // first. It is the only path that sets RequiresReauthentication.
            _logger.LogWarning("[SimpleFinSync] SimpleFin authentication failed - token expired or revoked: {Message}", authEx.Message);

            SyncCompleted?.Invoke(this, new SyncCompletedEventArgs
            {
                Success = false,
                ErrorMessage = authEx.Message
            });

            return new SimpleFinSyncResult
            {
                Success = false,
                ErrorMessage = authEx.Message,
                RequiresReauthentication = true
            };
        }
        catch (SimpleFinException sfEx)
        {
            // Logged as an error with the exception, whereas the authentication case above logs
            // only a warning with the message.
            _logger.LogError(sfEx, "[SimpleFinSync] SimpleFin error: {Message}", sfEx.Message);

            SyncCompleted?.Invoke(this, new SyncCompletedEventArgs
            {
                Success = false,
                ErrorMessage = sfEx.Message
            });

            return new SimpleFinSyncResult
            {
                Success = false,
                ErrorMessage = sfEx.Message
            };
        }
        catch (Exception ex)
        {
            // Catch-all for anything else, including the InvalidOperationException that
            // SyncAccountsAsync throws when settings or the adapter are missing.
            _logger.LogError(ex, "[SimpleFinSync] Sync failed: {Message}", ex.Message);

            SyncCompleted?.Invoke(this, new SyncCompletedEventArgs
            {
                Success = false,
                ErrorMessage = ex.Message
            });

            return new SimpleFinSyncResult
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
        finally
        {
            // Runs on every path that entered the try, so a failed or cancelled sync never leaves
            // the service stuck in the syncing state.
            _isSyncing = false;
        }
    }

    /// <summary>
    /// Syncs transactions for the specified accounts.
    /// </summary>
    /// <param name="accountsToSync">List of accounts to sync.</param>
    /// <param name="progressDialog">Progress dialog to update with sync progress.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="callbacks">Optional callbacks for advanced scenarios like duplicate review.</param>
    /// <returns>A tuple of (new transactions, skipped transactions, auto-linked transactions).</returns>
    public async Task<(int NewTransactions, int SkippedTransactions, int AutoLinkedTransactions)> SyncAccountsAsync(
        IReadOnlyList<SyncAccountInfo> accountsToSync,
        SyncProgressDialogViewModel progressDialog,
        CancellationToken cancellationToken = default,
        SimpleFinSyncCallbacks? callbacks = null)
    {
        // This method reads only the settings copy of the URL and does no recovery. It relies on
        // SyncAsync having already restored the URL to settings when needed, and it throws instead
        // of returning a failure result.
        var accessUrl = GetSimpleFinAccessUrl();
        if (string.IsNullOrEmpty(accessUrl))
            throw new InvalidOperationException("SimpleFin access URL not configured");

        // Fetched again here rather than passed in, because this method is public and can be
        // called without SyncAsync.
        var adapter = _bankConnectionFactory.GetSetupTokenAdapter(BankProvider.SimpleFIN);
        if (adapter == null)
            throw new InvalidOperationException("SimpleFin adapter not available");

        // Times the whole multi-account run, from the batched fetch through the last account.
        var accountStopwatch = Stopwatch.StartNew();
        _logger.LogInformation("[SimpleFinSync] Starting sync for {Count} accounts at {Time}",
            accountsToSync.Count, DateTime.Now.ToString("HH:mm:ss.fff"));

        // Step 1: Fetch ALL transactions in ONE batched API call
        // This avoids an O(n²) problem where some banks return all transactions regardless of account_id filter
        progressDialog.SetFetchingFromSimpleFin();
        _logger.LogDebug("[SimpleFinSync] SetFetchingFromSimpleFin called ({Elapsed}ms)", accountStopwatch.ElapsedMilliseconds);

        // A fixed 90-day window measured from now in UTC. The same cutoff applies to every account
        // in the batch.
        var since = DateTime.UtcNow.AddDays(-90);
        _logger.LogDebug("[SimpleFinSync] Calling GetAllTransactionsAsync since {Since}... ({Elapsed}ms)",
            since, accountStopwatch.ElapsedMilliseconds);

        // One network call returns transactions for all accounts. It is turned into a list at once
        // so the filtering and grouping that follow do not enumerate the source again.
        var allTransactions = (await adapter.GetAllTransactionsAsync(accessUrl, since, cancellationToken)).ToList();

        // After this, transactions with no AccountId, or for accounts not in accountsToSync, are
        // dropped. The rest are grouped by AccountId.
        _logger.LogInformation("[SimpleFinSync] GetAllTransactionsAsync completed: {Count} transactions in {Elapsed}ms",
            allTransactions.Count, accountStopwatch.ElapsedMilliseconds);

        // Step 2: Partition transactions by account in memory
        progressDialog.SetProcessingAccounts();

        // Create mapping from external account ID to internal account GUID
        var accountDbIdMap = accountsToSync.ToDictionary(a => a.ExternalId, a => a.InternalAccountId);

        // Partition transactions by their account ID for O(1) lookup per account
        var transactionsByAccount = allTransactions
            .Where(t => !string.IsNullOrEmpty(t.AccountId) && accountDbIdMap.ContainsKey(t.AccountId!))
            .GroupBy(t => t.AccountId!)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Running totals across accounts. They feed both the progress events and the tuple
        // returned at the end.
        int totalNew = 0;
        int totalSkipped = 0;
        int totalAutoLinked = 0;

        // Step 3: Sync each account using pre-fetched transactions (no additional API calls)
        foreach (var account in accountsToSync)
        {
            // Cancellation is checked only between accounts. Breaking here returns the totals
            // gathered so far instead of throwing.
            if (cancellationToken.IsCancellationRequested)
            {
                _logger.LogInformation("[SimpleFinSync] Sync cancelled by user");
                break;
            }

            // The dialog finds the account's row by ExternalId, the same key used when it was
            // initialized.
            progressDialog.SetAccountSyncing(account.ExternalId);

            // Get pre-fetched transactions for this account (O(1) lookup)
            var accountTransactions = transactionsByAccount.GetValueOrDefault(account.ExternalId) ?? [];

            // Sync using shared logic - stages transactions for review
            var (newCount, skippedCount, autoLinkedCount) = await SyncAccountTransactionsAsync(
                account.LinkedBankAccountId,
                account.InternalAccountId,
                accountTransactions,
                account.CurrentBalance,
                cancellationToken,
                callbacks);

            // Accounts with no fetched transactions still get an empty slice and are marked
            // complete, with zero counts.
            progressDialog.SetAccountComplete(account.ExternalId, newCount, skippedCount);
            totalNew += newCount;
            totalSkipped += skippedCount;
            totalAutoLinked += autoLinkedCount;

            // The event carries running totals, not per-account counts. For example, if the first
            // account stages 3 and the second stages 2, the second event reports
            // TotalNewTransactions 5.
            SyncProgressChanged?.Invoke(this, new SyncProgressEventArgs
            {
                CurrentAccountName = account.DisplayName,
                TotalNewTransactions = totalNew,
                TotalSkippedTransactions = totalSkipped
            });
        }

        // The auto-linked count appears only in this log and the returned tuple. The progress
        // event does not carry it.
        _logger.LogInformation("[SimpleFinSync] Sync complete: {New} new, {Skipped} skipped, {AutoLinked} auto-linked to existing",
            totalNew, totalSkipped, totalAutoLinked);

        return (totalNew, totalSkipped, totalAutoLinked);
    }

    /// <summary>
    /// Syncs transactions for a single linked account.
    /// This is the shared sync logic used by both manual and automatic sync paths.
    /// Transactions are staged for review instead of directly imported.
    /// </summary>
    /// <param name="linkedBankAccountId">The linked bank account ID.</param>
    /// <param name="internalAccountId">The internal account ID where transactions will be tracked.</param>
    /// <param name="transactions">Pre-fetched transactions from external bank.</param>
    /// <param name="bankReportedBalance">The bank-reported current balance (from account.Balance) if available.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="callbacks">Optional callbacks for showing duplicate review dialog.</param>
    /// <returns>Tuple of (stagedCount, skippedCount, autoLinkedCount).</returns>
    private async Task<(int StagedCount, int SkippedCount, int AutoLinkedCount)> SyncAccountTransactionsAsync(
        Guid linkedBankAccountId,
        Guid internalAccountId,
        List<RenlaRa.Application.Banking.Records.ExternalTransaction> transactions,
        decimal? bankReportedBalance,
        CancellationToken cancellationToken,
        SimpleFinSyncCallbacks? callbacks = null)
    {
        // With no transactions, a staging command is still sent with an empty list when the bank
        // reported a balance, so the balance is recorded. Its result is not checked, and the
        // method returns zeros.
        if (transactions.Count == 0)
        {
            // Even without transactions, report the bank balance
            if (bankReportedBalance != null)
            {
                await _mediator.Send(new StagePendingTransactionsCommand(
                    linkedBankAccountId,
                    internalAccountId,
                    [],
                    BankReportedBalance: bankReportedBalance), cancellationToken);
            }
            return (0, 0, 0);
        }

        // Past this point the list is non-empty, and every transaction goes through one staging
        // command for this linked account.
        _logger.LogInformation("[SimpleFinSync] Staging {Count} transactions for review (LinkedAccount={LinkedId}, InternalAccount={InternalId}, BankBalance={Balance})",
            transactions.Count, linkedBankAccountId, internalAccountId, bankReportedBalance);

        // Log transactions with NULL ExternalId - this would cause issues!
        var nullExtIdCount = transactions.Count(t => string.IsNullOrEmpty(t.ExternalId));
        // Counted up front so a single summary warning shows how many transactions will be given
        // generated IDs.
        if (nullExtIdCount > 0)
        {
            _logger.LogWarning("[SimpleFinSync] {Count} of {Total} transactions have NULL/empty ExternalId — will generate random GUIDs (causes duplicate imports on re-sync!)",
                nullExtIdCount, transactions.Count);
        }

        // Convert external transactions to staged transaction DTOs
        var stagedTransactions = transactions.Select(t =>
        {
            // Generate ExternalId if the adapter didn't provide one — prevents empty ExternalId entries
            var externalId = t.ExternalId;
            // The lambda runs only once per transaction, because the Select is turned into a list.
            // The same generated IDs are therefore used by the staging command and by any later
            // duplicate-decision command.
            if (string.IsNullOrEmpty(externalId))
            {
                externalId = Guid.NewGuid().ToString();
                _logger.LogWarning(
                    "[SimpleFinSync] Generated random ExternalId {ExtId} for transaction: Date={Date}, Amount={Amount}, Payee={Payee}",
                    externalId, t.Date, t.Amount, t.PayeeName);
            }

            // A blank payee becomes "Unknown". The transaction type is always null and IsPending
            // is always false for SimpleFin rows built here.
            return new StagedTransactionDto(
                externalId,
                t.Date,
                t.Amount,
                string.IsNullOrWhiteSpace(t.PayeeName) ? "Unknown" : t.PayeeName,
                // Use the MerchantName provided by the transaction
                t.MerchantName,
                null, // TransactionType
                false, // IsPending
                t.Memo);
        }).ToList();

        // Stage the transactions for review
        var result = await _mediator.Send(new StagePendingTransactionsCommand(
            linkedBankAccountId,
            internalAccountId,
            stagedTransactions,
            BankReportedBalance: bankReportedBalance), cancellationToken);

        // If staging fails, the whole batch is reported as skipped. For example, 12 fetched
        // transactions return (0, 12, 0).
        if (!result.Success)
        {
            _logger.LogError("[SimpleFinSync] Failed to stage transactions: {Error}", result.ErrorMessage);
            return (0, transactions.Count, 0);
        }

        // Check if first-sync detection found potential duplicates that need user review
        if (result.RequiresUserReview && result.ReviewItems?.Count > 0)
        {
            // Review is needed only when staging flags it and sends back at least one review item.
            // Otherwise the plain staging counts are returned further down.
            _logger.LogInformation("[SimpleFinSync] First-sync requires user review: {Count} potential duplicates", result.ReviewItems.Count);

            // Show duplicate review dialog if callback is provided
            if (callbacks?.ShowDuplicateReviewDialog != null)
            {
                // The dialog gets the review items along with the same staged list, so its
                // decisions can point to staged transactions by their IDs.
                var decisions = await callbacks.ShowDuplicateReviewDialog(
                    result.ReviewItems,
                    stagedTransactions,
                    linkedBankAccountId,
                    internalAccountId);

                // A null answer means the user cancelled. Non-null decisions are sent together
                // with the staged list, which the finalize command needs to build the transactions
                // it keeps.
                if (decisions != null)
                {
                    // User made decisions - apply them
                    var finalizeResult = await _mediator.Send(new ApplyDuplicateDecisionsCommand(
                        linkedBankAccountId,
                        internalAccountId,
                        decisions,
                        stagedTransactions), cancellationToken);

                    if (finalizeResult.Success)
                    {
                        _logger.LogInformation("[SimpleFinSync] Duplicate decisions applied: {Staged} new, {AutoLinked} linked",
                            finalizeResult.StagedCount, finalizeResult.AutoLinkedCount);

                        // Staged and auto-linked counts come from the finalize step, while the
                        // skipped count still comes from the first staging result.
                        return (
                            finalizeResult.StagedCount,
                            result.SkippedCount,
                            finalizeResult.AutoLinkedCount);
                    }
                    else
                    {
                        _logger.LogError("[SimpleFinSync] Failed to apply duplicate decisions: {Error}", finalizeResult.ErrorMessage);
                        // If applying decisions fails, the whole batch counts as skipped, just
                        // like a failed staging step.
                        return (0, transactions.Count, 0);
                    }
                }
                else
                {
                    // User cancelled the dialog - no sync happened
                    _logger.LogInformation("[SimpleFinSync] User cancelled duplicate review");
                    // On cancellation nothing from the review is applied. Only the initial skipped
                    // count is reported.
                    return (0, result.SkippedCount, 0);
                }
            }
            else
            {
                _logger.LogWarning("[SimpleFinSync] No duplicate review dialog callback - auto-processing {Count} review items", result.ReviewItems.Count);

                // Auto-process with conservative defaults: link high-confidence, keep both for low-confidence
                var autoDecisions = result.ReviewItems.Select(r => new DuplicateReviewDecision(
                    r.ExternalTransactionId,
                    r.ExistingTransactionId,
                    r.ConfidencePercent >= 85 ? DuplicateAction.Link : DuplicateAction.KeepBoth)).ToList();

                // Without a dialog, items at 85 percent confidence or more are linked to the
                // existing transaction, and the rest keep both. For example, 85 links and 84 keeps
                // both.
                var autoResult = await _mediator.Send(new ApplyDuplicateDecisionsCommand(
                    linkedBankAccountId,
                    internalAccountId,
                    autoDecisions,
                    stagedTransactions), cancellationToken);

                if (autoResult.Success)
                {
                    _logger.LogInformation("[SimpleFinSync] Auto-processed duplicate decisions: {Staged} new, {AutoLinked} linked",
                        autoResult.StagedCount, autoResult.AutoLinkedCount);
                    // The same count mix as the dialog path: staged and auto-linked from the apply
                    // step, skipped from the first staging.
                    return (autoResult.StagedCount, result.SkippedCount, autoResult.AutoLinkedCount);
                }
                else
                {
                    _logger.LogError("[SimpleFinSync] Failed to auto-process duplicate decisions: {Error}", autoResult.ErrorMessage);
                    return (0, transactions.Count, 0);
                }
            }
        }

        // Only the normal staging path logs MatchedCount. It is not part of the returned tuple.
        _logger.LogInformation("[SimpleFinSync] Staging complete: {Staged} staged for review, {Skipped} already exist, {Matched} have matches, {AutoLinked} auto-linked to existing",
            result.StagedCount, result.SkippedCount, result.MatchedCount, result.AutoLinkedCount);

        return (result.StagedCount, result.SkippedCount, result.AutoLinkedCount);
    }

    /// <summary>
    /// Prepares for sync by fetching accounts and checking existing mapping.
    /// Always queries SimpleFin for fresh balance data to ensure accurate pre-sync checks.
    /// </summary>
    private async Task<(List<SyncAccountInfo>? Accounts, List<RenlaRa.Application.Banking.Records.ExternalAccount>? Unmapped, List<LinkedBankAccountDto>? BrokenLinks, Guid? ConnectionId, IReadOnlyList<string> ConnectionErrors)> PrepareSyncAsync(
        ISetupTokenAdapter adapter,
        string accessUrl,
        CancellationToken cancellationToken)
    {
        // Times the account fetch. Each call to this method fetches again, and SyncAsync can call
        // it up to three times per sync.
        var prepareStopwatch = Stopwatch.StartNew();

        // Always fetch fresh accounts to get current balance data
        // This MUST happen before showing any sync dialog
        _logger.LogDebug("[SimpleFinSync] PrepareSyncAsync: Calling GetAccountsAsync (this happens BEFORE dialog shows)...");
        // Runs before any dialog, so broken-link and mapping decisions are made against the
        // current upstream account list and balances.
        var accounts = await adapter.GetAccountsAsync(accessUrl, default);
        var externalAccountList = accounts.ToList();
        _logger.LogInformation(
            "[SimpleFinSync] PrepareSyncAsync: GetAccountsAsync completed in {Elapsed}ms - retrieved {Count} accounts",
            prepareStopwatch.ElapsedMilliseconds,
            externalAccountList.Count);

        // Capture connection errors (stale data warning) from the adapter
        var simpleFinAdapter = adapter as SimpleFinAdapter;
        // Connection errors can be read only when the adapter is the concrete SimpleFinAdapter.
        // Any other adapter yields an empty list. They are read right after the account fetch.
        var connectionErrors = simpleFinAdapter?.LastConnectionErrors ?? Array.Empty<string>();
        if (connectionErrors.Count > 0)
        {
            _logger.LogWarning("[SimpleFinSync] SimpleFin reported {Count} connection error(s): {Errors}",
                connectionErrors.Count,
                string.Join("; ", connectionErrors));
        }

        // Check existing mapping
        var existingConnection = (await _mediator.Send(new GetActiveBankConnectionsQuery(), cancellationToken))
            .FirstOrDefault(c => c.Provider.IsSimpleFin());

        // The first active connection whose provider is SimpleFin is the only one consulted. Any
        // others are ignored.
        var syncAccounts = new List<SyncAccountInfo>();
        var unmappedAccounts = new List<RenlaRa.Application.Banking.Records.ExternalAccount>();
        // Stays null when there is no SimpleFin connection. With a connection it becomes a list,
        // possibly empty.
        List<LinkedBankAccountDto>? brokenLinks = null;
        // Passed to the mapping dialog. It stays null when no connection exists, so the dialog has
        // no connection to link to.
        Guid? connectionId = null;

        if (existingConnection != null)
        {
            connectionId = existingConnection.Id;
            _logger.LogDebug("[SimpleFinSync] Found existing SimpleFin BankConnection: {Id} with {Count} linked accounts", existingConnection.Id, existingConnection.LinkedAccounts?.Count ?? 0);

            // A set of upstream account IDs, used for the broken-link test below.
            var externalAccountIds = externalAccountList.Select(a => a.ExternalId).ToHashSet();

            // Broken links: linked accounts whose external account no longer exists upstream
            brokenLinks = (existingConnection.LinkedAccounts ?? [])
                .Where(la => !string.IsNullOrEmpty(la.ExternalAccountId) &&
                             !externalAccountIds.Contains(la.ExternalAccountId))
                .ToList();

            // A link is broken when it names a non-empty external ID that SimpleFin no longer
            // returns. For example, links to A and C with upstream A and B leave C broken.
            if (brokenLinks.Count > 0)
            {
                _logger.LogWarning("[SimpleFinSync] Found {Count} broken links", brokenLinks.Count);
            }

            // Counted only for the status log. Skipped accounts are neither synced nor treated as
            // unmapped.
            var skippedAccounts = 0;

            foreach (var extAccount in externalAccountList)
            {
                // The first link whose ExternalAccountId matches decides how this upstream account
                // is handled.
                var link = (existingConnection.LinkedAccounts ?? [])
                    .FirstOrDefault(la => la.ExternalAccountId == extAccount.ExternalId);

                if (link != null)
                {
                    // A syncable link must carry an InternalAccountId, because .Value on a null
                    // nullable would throw.
                    if (link.CanSync)
                    {
                        // Account is mapped and enabled - add to sync
                        var displayName = link.InternalAccountName ?? extAccount.Name;
                        // The display name prefers the internal account's name and falls back to
                        // the upstream name. The upstream balance and its date travel with the
                        // entry for the staleness checks.
                        syncAccounts.Add(new SyncAccountInfo(
                            extAccount.ExternalId,
                            displayName,
                            link.InternalAccountId!.Value,
                            link.Id,
                            extAccount.Balance,
                            extAccount.BalanceDate));

                        _logger.LogDebug("[SimpleFinSync] Account '{Name}' (internal: {DisplayName}) will sync, balance={Balance}",
                            extAccount.Name, displayName, extAccount.Balance);
                    }
                    else if (link.IsSkipped)
                    {
                        // Account is explicitly skipped - ignore it
                        skippedAccounts++;
                        // Explicit skips are silent apart from the debug log and the counter.
                        _logger.LogDebug("[SimpleFinSync] Account '{Name}' is SKIPPED, ignoring", extAccount.Name);
                    }
                    else
                    {
                        // Linked but not syncable and not skipped: the account is dropped from
                        // this sync without going to the mapping dialog.
                        _logger.LogWarning("[SimpleFinSync] Account '{Name}' is linked but disabled (not skipped)", extAccount.Name);
                    }
                }
                else
                {
                    // Account is not mapped - needs user attention
                    unmappedAccounts.Add(extAccount);
                    // Upstream accounts with no link at all go to the mapping dialog.
                    _logger.LogDebug("[SimpleFinSync] Account '{Name}' is NEW/UNMAPPED", extAccount.Name);
                }
            }

            // brokenLinks is never null in this branch, so the null check in the log argument
            // never changes the count.
            _logger.LogInformation("[SimpleFinSync] Account status: {Mapped} to sync, {Skipped} skipped, {Unmapped} new/unmapped, {Broken} broken",
                syncAccounts.Count, skippedAccounts, unmappedAccounts.Count, brokenLinks?.Count ?? 0);
        }
        else
        {
            // With no SimpleFin connection, every upstream account counts as unmapped and there is
            // nothing to sync.
            _logger.LogDebug("[SimpleFinSync] No existing SimpleFin BankConnection found, all accounts are unmapped");
            // Both the syncable list and brokenLinks stay empty or null here, so SyncAsync goes
            // straight to the mapping step.
            unmappedAccounts.AddRange(externalAccountList);
            _logger.LogInformation("[SimpleFinSync] Account status: 0 to sync, 0 skipped, {Unmapped} new/unmapped, 0 broken",
                unmappedAccounts.Count);
        }

        // Prefer the freshest SimpleFin mapping when multiple mappings link the
        // same internal account, so the same transactions are not imported twice.
        var dedupedSyncAccounts = BankDataStalenessDetector.PreferFreshestMapping(syncAccounts).ToList();
        // Dropped entries are found by comparing ExternalIds. An entry whose ExternalId is still
        // in the kept list is not logged as dropped, even if it was removed.
        var keptExternalIds = dedupedSyncAccounts.Select(a => a.ExternalId).ToHashSet();
        foreach (var dropped in syncAccounts.Where(a => !keptExternalIds.Contains(a.ExternalId)))
        {
            _logger.LogWarning(
                "[SimpleFinSync] Skipping duplicate sync for account '{Name}' (InternalId={InternalId}, ExternalId={ExternalId}, BalanceDate={BalanceDate}) - a fresher SimpleFin connection maps to the same account",
                dropped.DisplayName,
                dropped.InternalAccountId,
                dropped.ExternalId,
                dropped.BalanceDate);
        }

        // The summary log appears only when entries were removed.
        if (dedupedSyncAccounts.Count < syncAccounts.Count)
        {
            _logger.LogInformation(
                "[SimpleFinSync] Deduplicated {Original} → {Deduped} accounts (removed {Removed} duplicate mappings)",
                syncAccounts.Count,
                dedupedSyncAccounts.Count,
                syncAccounts.Count - dedupedSyncAccounts.Count);
        }

        // Empty syncable and unmapped lists are returned as null, while brokenLinks goes back as
        // built: null without a connection, and a list, possibly empty, with one.
        return (
            dedupedSyncAccounts.Count > 0 ? dedupedSyncAccounts : null,
            unmappedAccounts.Count > 0 ? unmappedAccounts : null,
            brokenLinks,
            connectionId,
            connectionErrors
        );
    }

    /// <summary>
    /// Gets the SimpleFin access URL from encrypted settings.
    /// </summary>
    private string? GetSimpleFinAccessUrl()
    {
        // Settings hold the URL only in encrypted form. An empty or missing value means it is not
        // configured.
        var encryptedUrl = _settingsService.SimpleFinAccessUrl;
        if (string.IsNullOrEmpty(encryptedUrl))
        {
            _logger.LogDebug("[SimpleFinSync] No SimpleFin access URL in settings");
            return null;
        }

        // Logs at most the first 10 characters of the encrypted value, or the whole value when it
        // is 10 characters or shorter.
        _logger.LogDebug("[SimpleFinSync] Encrypted URL starts with: {Prefix}", encryptedUrl.Length > 10 ? encryptedUrl[..10] + "..." : encryptedUrl);
        // The decrypted URL is never logged, only its length, which is 0 when decryption returns
        // null.
        var decrypted = _encryptionService.Decrypt(encryptedUrl);
        _logger.LogDebug("[SimpleFinSync] Decrypted URL length: {Length}",
            decrypted?.Length ?? 0);
        // This can return null or empty if decryption yields nothing. Callers treat both the same
        // as not configured.
        return decrypted;
    }

    /// <summary>
    /// Gets the SimpleFin access URL from settings, or attempts to recover it from the BankConnection.
    /// </summary>
    private async Task<string?> GetOrRecoverSimpleFinAccessUrlAsync(CancellationToken cancellationToken)
    {
        // Try settings first
        var url = GetSimpleFinAccessUrl();
        // The settings copy wins. The bank connection is consulted only when the settings URL is
        // missing or decrypts to empty.
        if (!string.IsNullOrEmpty(url))
        {
            return url;
        }

        // No access URL in settings - check if there's a linked BankConnection
        _logger.LogDebug("[SimpleFinSync] Attempting to recover access URL from BankConnection");

        // Uses the same rule as PrepareSyncAsync to pick the connection: the first active one
        // whose provider is SimpleFin.
        var existingConnection = (await _mediator.Send(new GetActiveBankConnectionsQuery(), cancellationToken))
            .FirstOrDefault(c => c.Provider.IsSimpleFin());

        // Recovery needs both a connection and a stored token. Otherwise the method falls through
        // and returns null.
        if (existingConnection != null && !string.IsNullOrEmpty(existingConnection.AccessTokenEncrypted))
        {
            _logger.LogInformation("[SimpleFinSync] Found access URL in BankConnection, restoring to global settings");

            // Decrypt (the connection's token is kept by the token encryption service) and restore
            // to global settings
            var decryptedUrl = _tokenEncryption.Decrypt(existingConnection.AccessTokenEncrypted);
            // An empty decryption result counts as nothing to recover, and settings are left
            // unchanged.
            if (!string.IsNullOrEmpty(decryptedUrl))
            {
                // The URL is re-encrypted with the settings encryption service because
                // GetSimpleFinAccessUrl decrypts with it. Later reads, including the one in
                // SyncAccountsAsync, then find it. SimpleFin is also marked enabled.
                _settingsService.SimpleFinAccessUrl = _encryptionService.Encrypt(decryptedUrl);
                _settingsService.SimpleFinEnabled = true;
                _logger.LogInformation("[SimpleFinSync] Access URL restored to global settings");
                // Returns the plain URL so the current sync can go ahead without reading settings
                // again.
                return decryptedUrl;
            }
        }

        // Reached when there is no connection, no stored token, or the token decrypts to empty.
        _logger.LogDebug("[SimpleFinSync] No SimpleFin access URL found in settings or BankConnection");
        return null;
    }
}
