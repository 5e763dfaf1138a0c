using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Banking;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.Views.BankSync;
using Avalonia.Controls;
using Async = System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    [RelayCommand]
    private async Async.Task UpdateAllAsync()
    {
        // Re-entrancy guard: a second invocation while a sync is running returns at once. The
        // finally block always clears IsUpdating, including on the early returns below.
        if (IsUpdating) return;
        IsUpdating = true;
        // Yielding and then pausing briefly gives the UI a chance to render the busy state before
        // the sync work starts.
        await Async.Task.Yield();
        await Async.Task.Delay(50);

        var syncStopwatch = System.Diagnostics.Stopwatch.StartNew();
        _logger?.LogInformation("[BankSync] UpdateAllAsync started at {Time}", DateTime.Now.ToString("HH:mm:ss.fff"));

        IsLoading = true;
        LoadingStatusMessage = "Starting bank sync...";
        ClearError();

        try
        {
            var totalNew = 0;
            var totalSkipped = 0;
            var errors = new List<string>();
            var hasAnyConnection = false;

            // Check for SimpleFIN connection first - use SimpleFinSyncService for mapping support
            if (_simpleFinSyncService != null && !_simpleFinSyncService.IsSyncing)
            {
                _logger?.LogDebug("[BankSync] Starting SimpleFin sync via shared service... ({Elapsed}ms)", syncStopwatch.ElapsedMilliseconds);
                LoadingStatusMessage = "Connecting to SimpleFin...";

                var callbacks = new SimpleFinSyncCallbacks
                {
                    ShowAccountMappingDialog = ShowSimpleFinAccountMappingDialogAsync,
                    ShowBrokenLinksDialog = ShowBrokenLinksWarningDialogAsync,
                    ShowProgressDialog = OnShowSyncProgressDialog,
                    HideProgressDialog = OnHideSyncProgressDialog,
                    OnSyncCompleted = OnSimpleFinSyncCompleted,
                    ShowDuplicateReviewDialog = (reviewItems, _, _, internalAccountId) => ShowDuplicateReviewDialogAsync(reviewItems, internalAccountId)!
                };

                var simpleFinResult = await _simpleFinSyncService.SyncAsync(callbacks);
                // ErrorMessage is logged as "(none)" when it is null, so successful runs still
                // produce a complete log line.
                _logger?.LogInformation("[BankSync] SimpleFin sync completed in {Elapsed}ms - Success={Success}, New={New}, Skipped={Skipped}, RequiresReauth={RequiresReauth}, Error={Error}",
                    syncStopwatch.ElapsedMilliseconds, simpleFinResult.Success, simpleFinResult.NewTransactions, simpleFinResult.SkippedTransactions, simpleFinResult.RequiresReauthentication, simpleFinResult.ErrorMessage ?? "(none)");

                if (simpleFinResult.Success)
                {
                    hasAnyConnection = true;
                    totalNew += simpleFinResult.NewTransactions;
                    totalSkipped += simpleFinResult.SkippedTransactions;

                    // P010: Show broken remote link warnings
                    if (simpleFinResult.ConnectionErrors.Count > 0)
                    {
                        var warningMsg = string.Join(", ", simpleFinResult.ConnectionErrors);
                        _notificationService?.Show(new NotificationMessage
                        {
                            Title = "Bank Connection Issue",
                            Message = warningMsg,
                            Severity = NotificationSeverity.Warning,
                            Duration = TimeSpan.Zero,
                            ActionUrl = "https://beta-bridge.simplefin.org",
                            ActionText = "Fix on SimpleFin"
                        });
                    }

                    // P009: Show stale data warnings
                    if (simpleFinResult.StaleDataWarnings.Count > 0)
                    {
                        _notificationService?.Show(new NotificationMessage
                        {
                            Title = "Bank Data May Be Out of Date",
                            Message = string.Join(Environment.NewLine, simpleFinResult.StaleDataWarnings),
                            Severity = NotificationSeverity.Warning,
                            Duration = TimeSpan.Zero,
                            ActionUrl = "https://beta-bridge.simplefin.org",
                            ActionText = "Fix on SimpleFin"
                        });
                    }
                }
                else if (!simpleFinResult.WasCancelled && !string.IsNullOrEmpty(simpleFinResult.ErrorMessage) &&
                         !simpleFinResult.ErrorMessage.Contains("not configured"))
                {
                    // Check if this is a re-auth error - show as single error, not per-connection
                    if (simpleFinResult.RequiresReauthentication)
                    {
                        _logger?.LogWarning("[BankSync] Setting error due to RequiresReauthentication: {Error}", simpleFinResult.ErrorMessage);
                        SetError(simpleFinResult.ErrorMessage);
                        OnPropertyChanged(nameof(ShowEmptyState));
                        // A re-authentication failure ends the whole update with this single
                        // message. Other connections are not synced and the accounts are not
                        // reloaded.
                        return;
                    }
                    errors.Add($"SimpleFin: {simpleFinResult.ErrorMessage}");
                }

                // Don't proceed if we have unmapped accounts or broken links
                if (simpleFinResult.HasUnmappedAccounts || simpleFinResult.HasBrokenLinks)
                {
                    // Stops before the BankConnection loop and the data reload when accounts are
                    // unmapped or links are broken. The finally block still resets IsLoading and
                    // IsUpdating.
                    return;
                }
            }

            // Check for Bank Connections - skip SimpleFIN as already handled
            _logger?.LogDebug("[BankSync] Checking for BankConnection records...");
            var connections = await _mediator.Send(new GetActiveBankConnectionsQuery());
            _logger?.LogDebug("[BankSync] Found {Count} BankConnection records", connections.Count());
            if (connections.Any())
            {
                hasAnyConnection = true;

                foreach (var connection in connections)
                {
                    // Skip SimpleFIN connections - already synced via SimpleFinSyncService above
                    if (connection.Provider.IsSimpleFin())
                    {
                        _logger?.LogDebug("[BankSync] Skipping SimpleFIN connection {Id} - already synced via SimpleFinSyncService", connection.Id);
                        continue;
                    }

                    _logger?.LogDebug("[BankSync] Syncing connection: {Institution} ({Id})", connection.InstitutionName, connection.Id);
                    var bankSyncResult = await _mediator.Send(new SyncBankTransactionsCommand(connection.Id, null, null));

                    if (bankSyncResult.Success)
                    {
                        totalNew += bankSyncResult.NewTransactions;
                        totalSkipped += bankSyncResult.SkippedTransactions;
                        _logger?.LogDebug("[BankSync] Banking transactions: {New} new, {Skipped} skipped", bankSyncResult.NewTransactions, bankSyncResult.SkippedTransactions);
                    }
                    else
                    {
                        errors.Add($"{connection.InstitutionName}: {bankSyncResult.ErrorMessage}");
                        _logger?.LogWarning("[BankSync] Banking sync failed: {Error}", bankSyncResult.ErrorMessage);
                    }

                    // Sync investment holdings for this connection
                    // Note: SimpleFIN connections already sync investments via SimpleFinSyncService above,
                    // so this only affects non-SimpleFIN connections.
                    _logger?.LogDebug("[BankSync] Starting investment sync for {Institution}...", connection.InstitutionName);
                    var investmentResult = await _mediator.Send(new RenlaRa.Application.Investments.Commands.SyncInvestments.SyncInvestmentsCommand(
                        connection.Id, null, null));
                    if (investmentResult.Success)
                    {
                        // Duplicate investment transactions are added to the same skipped total as
                        // bank transactions. Investment new counts are not added to totalNew.
                        totalSkipped += investmentResult.TransactionsSkipped; // Track duplicates in skipped count
                    }
                    else if (!string.IsNullOrEmpty(investmentResult.ErrorMessage) &&
                             !investmentResult.ErrorMessage.Contains("does not support investment"))
                    {
                        // Only log errors for operations that supported investments
                        errors.Add($"{connection.InstitutionName} investments: {investmentResult.ErrorMessage}");
                    }
                }
            }

            // If no connections at all, show setup message
            if (!hasAnyConnection)
            {
                _logger?.LogWarning("[BankSync] No bank connections found (SimpleFin or BankConnection)");
                SetError("No bank connections found. Please connect a bank in Settings > Bank Sync.");
                OnPropertyChanged(nameof(ShowEmptyState));
                return;
            }

            // Show result
            var summary = totalNew > 0 ? $"Synced {totalNew} transactions" : "No new transactions";
            if (totalSkipped > 0)
            {
                summary += $" ({totalSkipped} skipped)";
            }
            LastSyncText = $"Last sync: {DateTime.Now:g} - {summary}";
            _logger?.LogInformation("[BankSync] {Summary}", summary);

            // Wait for progress dialog to close before refreshing data
            // This prevents hiding a window that was just opened
            if (_syncDialogCloseTcs != null)
            {
                _logger?.LogDebug("[BankSync] Waiting for sync progress dialog to close before refreshing...");
                // This is set only when a progress dialog was shown. It completes when
                // OnSyncProgressCompleted receives the dialog's totals, so the reload waits until
                // the dialog is gone.
                var dialogResult = await _syncDialogCloseTcs.Task;
                _syncDialogCloseTcs = null;

                // Update LastSyncText with actual transaction counts from the dialog
                if (!dialogResult.wasCancelled)
                {
                    // Pluralisation follows the dialog's count, for example 1 gives "Synced 1
                    // transaction" and 3 gives "Synced 3 transactions". A cancelled dialog keeps
                    // the summary built from the service results.
                    LastSyncText = $"Last sync: {DateTime.Now:g} - Synced {dialogResult.totalNew} transaction{(dialogResult.totalNew == 1 ? "" : "s")}";
                }
            }

            // Clear filters and reload ALL accounts after sync to ensure new accounts appear
            // and transaction counts are refreshed from the database
            ClearAllFilters();
            // Cancel any pending search debounce timer before reload
            // This prevents the timer from firing later and wiping out newly loaded accounts
            _searchDebounceTimer?.Stop();
            await LoadDataAsync();

            // Auto-expand first account with new transactions
            if (totalNew > 0)
            {
                // This runs after LoadDataAsync, so the search covers the freshly loaded cards.
                // The selection is skipped when that card is already selected.
                var firstWithNew = AccountCards.FirstOrDefault(a => a.HasPendingTransactions);
                if (firstWithNew != null && firstWithNew != SelectedAccount)
                {
                    await SelectAccountAsync(firstWithNew);
                }
            }

            // Per-connection failures are reported only after the reload, so successfully synced
            // data is still shown alongside the error.
            if (errors.Any())
            {
                SetError($"Some syncs failed: {string.Join("; ", errors)}");
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to sync: {ex.Message}");
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        finally
        {
            IsLoading = false;
            IsUpdating = false;
        }
    }

    /// <summary>
    /// Shows the sync progress dialog for bank sync operations.
    /// </summary>
    private void OnShowSyncProgressDialog(SyncProgressDialogViewModel progressDialog)
    {
        SyncProgressDialog = progressDialog;

        // Create TCS to coordinate refresh after dialog closes
        _syncDialogCloseTcs = new Async.TaskCompletionSource<(int totalNew, int totalSkipped, bool wasCancelled)>();

        // Set up completion handler to close dialog when done
        SyncProgressDialog.OnCompleted = OnSyncProgressCompleted;

        IsSyncProgressDialogOpen = true;
        _logger?.LogDebug("[BankSync] Sync progress dialog shown");
    }

    /// <summary>
    /// Hides the sync progress dialog.
    /// </summary>
    private void OnHideSyncProgressDialog()
    {
        IsSyncProgressDialogOpen = false;
        SyncProgressDialog = null;
    }

    /// <summary>
    /// Called when SimpleFin sync completes - LastSyncText will be updated after refresh.
    /// </summary>
    private Async.Task OnSimpleFinSyncCompleted()
    {
        // LastSyncText is now updated after data refresh in UpdateAllAsync
        return Async.Task.CompletedTask;
    }

    /// <summary>
    /// Called when sync progress dialog completes.
    /// </summary>
    private void OnSyncProgressCompleted(int totalNew, int totalSkipped, bool wasCancelled)
    {
        _logger?.LogInformation("[BankSync] Sync progress dialog closed: {New} new, {Skipped} skipped, cancelled={Cancelled}",
            totalNew, totalSkipped, wasCancelled);

        // Close the dialog
        IsSyncProgressDialogOpen = false;
        SyncProgressDialog = null;

        // Signal that dialog has closed and sync results so data refresh can proceed
        _syncDialogCloseTcs?.TrySetResult((totalNew, totalSkipped, wasCancelled));
    }

    /// <summary>
    /// Shows the SimpleFin account mapping dialog for unmapped accounts.
    /// Returns accounts to sync (both new mappings and existing mappings that may be new), or null if user cancels.
    /// </summary>
    private async Async.Task<List<SyncAccountInfo>?> ShowSimpleFinAccountMappingDialogAsync(
        List<RenlaRa.Application.Banking.Records.ExternalAccount> unmappedAccounts,
        Guid? existingConnectionId)
    {
        _logger?.LogDebug("[BankSync] ShowSimpleFinAccountMappingDialogAsync with {Count} accounts, existingConnectionId: {ConnectionId}",
            unmappedAccounts.Count, existingConnectionId);

        // Returning null here is handled the same way as a user cancelling the mapping.
        if (_scopedMediator == null)
        {
            _logger?.LogWarning("[BankSync] ScopedMediator not available for account mapping dialog");
            SetError("Unable to show account mapping dialog. Please map accounts in Settings > Bank Sync.");
            return null;
        }

        // Get the access URL for refreshing accounts in the dialog
        string? accessUrl = null;
        if (_settingsService != null && _encryptionService != null)
        {
            var encryptedAccessUrl = _settingsService.SimpleFinAccessUrl;
            if (!string.IsNullOrEmpty(encryptedAccessUrl))
            {
                // The access URL is stored encrypted. When either service is missing or no URL is
                // stored, the dialog receives null.
                accessUrl = _encryptionService.Decrypt(encryptedAccessUrl);
                _logger?.LogDebug("[BankSync] Retrieved SimpleFIN access URL for mapping dialog");
            }
        }

        var tcs = new Async.TaskCompletionSource<List<SyncAccountInfo>?>();

        try
        {
            // Create the dialog ViewModel using a scoped mediator (singleton must not depend on scoped services)
            SimpleFinAccountMappingDialog = new SimpleFinAccountMappingDialogViewModel(
                _scopedMediator,
                unmappedAccounts,
                accessUrl,
                _encryptionService,
                logger: _logger as ILogger<SimpleFinAccountMappingDialogViewModel>,
                existingBankConnectionId: existingConnectionId)
            {
                OnCompleted = (created, mapped, accountsToSync) =>
                {
                    _logger?.LogInformation("[BankSync] Account mapping completed: {Created} created, {Mapped} mapped, {ToSync} to sync",
                        created, mapped, accountsToSync.Count);
                    IsSimpleFinMappingDialogOpen = false;
                    SimpleFinAccountMappingDialog = null;

                    // Convert to SyncAccountInfo and return to continue sync
                    var syncAccounts = accountsToSync.Select(a => new SyncAccountInfo(a.Item1, a.Item2, a.Item3, a.Item4, null, null)).ToList();
                    // TrySetResult makes a repeated completion or cancellation callback harmless.
                    // Only the first result is returned.
                    tcs.TrySetResult(syncAccounts);
                },
                OnCancelled = () =>
                {
                    _logger?.LogInformation("[BankSync] Account mapping cancelled by user");
                    IsSimpleFinMappingDialogOpen = false;
                    SimpleFinAccountMappingDialog = null;
                    tcs.TrySetResult(null); // null signals cancelled
                }
            };

            // Initialize the dialog (fetches reference data) before showing
            await SimpleFinAccountMappingDialog.InitializeAsync();

            IsSimpleFinMappingDialogOpen = true;
            _logger?.LogDebug("[BankSync] Account mapping dialog opened");

            // Suspends until OnCompleted or OnCancelled runs. Both of those clear the dialog state
            // before setting the result.
            return await tcs.Task;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankSync] Failed to show account mapping dialog: {Message}", ex.Message);
            SetError($"Failed to show account mapping: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Shows the broken bank links warning dialog.
    /// Returns true if user wants to continue with sync, false if cancelled.
    /// </summary>
    private async Async.Task<bool> ShowBrokenLinksWarningDialogAsync(List<LinkedBankAccountDto> brokenLinks)
    {
        _logger?.LogDebug("[BankSync] ShowBrokenLinksWarningDialogAsync with {Count} broken links", brokenLinks.Count);

        if (_scopedMediator == null)
        {
            _logger?.LogWarning("[BankSync] ScopedMediator not available for broken links dialog");
            SetError("Unable to show broken links dialog.");
            return false;
        }

        var tcs = new Async.TaskCompletionSource<bool>();

        try
        {
            // Get SimpleFIN connection ID (may be empty if none is active)
            var simpleFinConnections = await _mediator.Send(new GetActiveBankConnectionsQuery());
            var simpleFinConnectionId = simpleFinConnections
                .FirstOrDefault(c => c.Provider.IsSimpleFin())?.Id ?? Guid.Empty;

            var viewModel = new BrokenLinksWarningDialogViewModel(
                _scopedMediator,
                simpleFinConnectionId,
                brokenLinks,
                _logger as ILogger<BrokenLinksWarningDialogViewModel>);

            var dialog = new BrokenLinksWarningDialog
            {
                DataContext = viewModel
            };

            viewModel.OnContinue = () =>
            {
                _logger?.LogInformation("[BankSync] Broken links resolved, continuing with sync");
                // Errors while closing are swallowed so the result is still delivered to the
                // waiting caller.
                try { dialog.Close(); } catch { }
                tcs.TrySetResult(true);
            };

            viewModel.OnCancelled = () =>
            {
                _logger?.LogInformation("[BankSync] Broken links dialog cancelled by user");
                try { dialog.Close(); } catch { }
                tcs.TrySetResult(false);
            };

            _logger?.LogDebug("[BankSync] Broken links dialog opened");

            // Show the dialog - use ShowDialog when there is a main window, fall back to Show otherwise
            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            if (mainWindow != null)
            {
                // With a main window the dialog is modal and this await lasts until it closes.
                // Without one, Show returns at once and only the callbacks complete the task.
                await dialog.ShowDialog(mainWindow);
            }
            else
            {
                dialog.Show();
            }

            // The result comes from OnContinue or OnCancelled, not from the window closing.
            return await tcs.Task;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankSync] Failed to show broken links dialog: {Message}", ex.Message);
            SetError($"Failed to show broken links dialog: {ex.Message}");
            // Any failure while opening the dialog returns false, which is the same outcome as the
            // user cancelling.
            return false;
        }
    }

    /// <summary>
    /// Auto-dismisses the info message after 5 seconds.
    /// </summary>
    private async Async.Task AutoDismissInfoMessageAsync(System.Threading.CancellationToken ct)
    {
        try
        {
            // Cancellation during the delay throws TaskCanceledException, which is caught below.
            // The check after the delay guards against cancellation that happens once the delay
            // has finished.
            await Async.Task.Delay(5000, ct);
            if (!ct.IsCancellationRequested)
            {
                InfoMessage = null;
            }
        }
        catch (Async.TaskCanceledException)
        {
            // Expected if cancelled
        }
    }

}
