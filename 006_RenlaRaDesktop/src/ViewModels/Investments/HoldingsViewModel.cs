/*
 * Backs the holdings screen by loading every holding with shares and a portfolio summary through
 * MediatR, keeping the unfiltered rows in _allHoldings and rebuilding the bound Holdings
 * collection whenever a filter, sort or search property changes. Commands open modal dialogs for
 * adding, editing, looking up securities, updating prices and connecting wallets, and most of them
 * reload holdings afterwards, some after invalidating all caches first. Three sync flows (the bank
 * investment sync dialog, a loop over wallet connections, and a callback-driven SnapTrade sync)
 * end by reloading holdings on success. A cache-invalidation event sets a reload flag that
 * navigation or cache restore consumes, and ShouldCache keeps the instance cached while any sync
 * or mapping dialog is open.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Investments.Commands.DeleteHolding;
using RenlaRa.Application.Investments.Commands.RecalculateInvestmentBalances;
using RenlaRa.Application.Investments.Commands.RefreshSecurityPrices;
using RenlaRa.Application.Investments.Commands.SyncInvestments;
using RenlaRa.Application.Investments.Commands.SyncWalletHoldings;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Queries.GetAllHoldings;
using RenlaRa.Application.Investments.Queries.GetPortfolioSummary;
using RenlaRa.Application.Investments.Queries.GetWalletConnections;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.Views.Investments;
using RenlaRa.Domain.Investments;
using Avalonia.Threading;
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for the Holdings/Investments screen.
/// </summary>
public partial class HoldingsViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
	/// <summary>
	/// Required mediator used for every query and command on this screen, including the holding
	/// dialogs that receive it.
	/// </summary>
	private readonly IMediator _mediator;
	/// <summary>
	/// Set only by OnCacheInvalidated for CacheType.All and cleared by OnNavigatedTo or
	/// OnRestoredFromCache, whichever runs first.
	/// </summary>
	private bool _needsReload;

	/// <summary>
	/// Options for the filter dropdown.
	/// </summary>
	public static HoldingsFilter[] FilterOptions { get; } = Enum.GetValues<HoldingsFilter>();

	/// <summary>
	/// Options for the sort dropdown.
	/// </summary>
	public static HoldingsSort[] SortOptions { get; } = Enum.GetValues<HoldingsSort>();

	/// <summary>
	/// Gets the holdings collection.
	/// </summary>
	public ObservableCollection<HoldingItemViewModel> Holdings { get; } = [];

	[ObservableProperty]
	private HoldingItemViewModel? _selectedHolding;

	/// <summary>
	/// Starts at the enum's default value; any value other than the five security types matched in
	/// ApplyFilterAndSort leaves the list unfiltered.
	/// </summary>
	[ObservableProperty]
	private HoldingsFilter _filter;

	/// <summary>
	/// Together with SortDescending = true, the first load lists the largest positions by current
	/// value first.
	/// </summary>
	[ObservableProperty]
	private HoldingsSort _sort = HoldingsSort.Value;

	[ObservableProperty]
	private bool _sortDescending = true;

	/// <summary>
	/// Matched case-insensitively against symbol and security name; whitespace-only text applies no
	/// search filter.
	/// </summary>
	[ObservableProperty]
	private string _searchText = string.Empty;

	/// <summary>
	/// Options for the account filter dropdown.
	/// </summary>
	public ObservableCollection<string> AccountFilterOptions { get; } = ["All Accounts"];

	/// <summary>
	/// The literal "All Accounts" acts as the no-filter sentinel and must match the same literal in
	/// UpdateAccountFilterOptions and ApplyFilterAndSort.
	/// </summary>
	[ObservableProperty]
	private string _selectedAccountFilter = "All Accounts";

	[ObservableProperty]
	private decimal _totalValue;

	[ObservableProperty]
	private decimal _totalCostBasis;

	[ObservableProperty]
	private decimal _totalGainLoss;

	[ObservableProperty]
	private decimal _totalGainLossPercent;

	[ObservableProperty]
	private decimal _dayChange;

	[ObservableProperty]
	private decimal _dayChangePercent;

	/// <summary>
	/// Comes from the portfolio summary rather than from Holdings.Count, so it does not shrink when
	/// filters hide rows.
	/// </summary>
	[ObservableProperty]
	private int _holdingsCount;

	[ObservableProperty]
	private bool _isRefreshingPrices;

	/// <summary>
	/// Shows the RefreshSecurityPricesCommand summary or error text; successful refreshes clear it
	/// about five seconds later.
	/// </summary>
	[ObservableProperty]
	private string _refreshPricesStatus = string.Empty;

	// Sync Dialog properties
	[ObservableProperty]
	private bool _isSyncDialogOpen;

	/// <summary>
	/// Guards SyncInvestmentsAsync against starting a second sync while one is running.
	/// </summary>
	[ObservableProperty]
	private bool _isSyncing;

	/// <summary>
	/// Gets the sync connections (investment-capable ones).
	/// </summary>
	public ObservableCollection<SyncConnectionItem> SyncConnections { get; } = [];

	/// <summary>
	/// Preselected to the first listed connection by OpenSyncDialogAsync; while null,
	/// SyncInvestmentsAsync does nothing.
	/// </summary>
	[ObservableProperty]
	private SyncConnectionItem? _selectedSyncConnection;

	[ObservableProperty]
	private string? _syncResultMessage;

	[ObservableProperty]
	private bool _syncSucceeded;

	[ObservableProperty]
	private bool _showSyncResults;

	/// <summary>
	/// These three counts hold the last SyncInvestmentsCommand result and are set even when that
	/// sync reports failure.
	/// </summary>
	[ObservableProperty]
	private int _syncedSecurities;

	[ObservableProperty]
	private int _syncedHoldings;

	[ObservableProperty]
	private int _syncedTransactions;

	// SnapTrade Sync properties
	[ObservableProperty]
	private bool _isSnapTradeSyncDialogOpen;

	/// <summary>
	/// Assigned by OnShowSnapTradeSyncProgress and reset to null when the service hides the
	/// progress dialog or the dialog reports completion.
	/// </summary>
	[ObservableProperty]
	private SyncProgressDialogViewModel? _snapTradeSyncProgress;

	[ObservableProperty]
	private bool _isSnapTradeSyncing;

	/// <summary>
	/// Non-null means the mapping dialog is showing; the attribute re-raises
	/// IsAccountMappingDialogOpen whenever this changes.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsAccountMappingDialogOpen))]
	private BrokerAccountMappingDialogViewModel? _accountMappingDialog;

	/// <summary>
	/// Whether the broker account mapping dialog is shown.
	/// </summary>
	public bool IsAccountMappingDialogOpen => AccountMappingDialog != null;

	/// <summary>
	/// Optional services: a null bank sync service disables OpenSyncDialogAsync, and a null scoped
	/// mediator makes account mapping return null.
	/// </summary>
	private readonly IBankSyncService? _bankSyncService;
	private readonly ISnapTradeSyncService? _snapTradeSyncService;
	private readonly ICacheInvalidationService? _cacheInvalidationService;
	private readonly IWalletBalanceProviderFactory? _walletProviderFactory;
	private readonly IScopedMediator? _scopedMediator;
	private readonly ILogger<HoldingsViewModel>? _logger;

	[ObservableProperty]
	private bool _isSyncingWallets;

	[ObservableProperty]
	private string _walletSyncStatus = string.Empty;

	/// <summary>
	/// Only the mediator is required; every other dependency defaults to null and switches off its
	/// feature instead of failing.
	/// </summary>
	public HoldingsViewModel(
		IMediator mediator,
		IBankSyncService? bankSyncService = null,
		ISnapTradeSyncService? snapTradeSyncService = null,
		ICacheInvalidationService? cacheInvalidationService = null,
		IWalletBalanceProviderFactory? walletProviderFactory = null,
		IScopedMediator? scopedMediator = null,
		ILogger<HoldingsViewModel>? logger = null)
	{
		_mediator = mediator;
		_bankSyncService = bankSyncService;
		_snapTradeSyncService = snapTradeSyncService;
		_cacheInvalidationService = cacheInvalidationService;
		_walletProviderFactory = walletProviderFactory;
		_scopedMediator = scopedMediator;
		_logger = logger;

		if (_cacheInvalidationService != null)
		{
			// Subscribing here lets invalidations raised while the page is cached or off-screen
			// mark this view model for reload.
			_cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
		}
	}

	/// <summary>
	/// Ignores every CacheType except All, so narrower invalidations never force a reload of this
	/// screen.
	/// </summary>
	private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
	{
		if (e.CacheType == CacheType.All)
		{
			_needsReload = true;
		}
	}

	/// <inheritdoc />
	public void OnNavigatedTo(object? parameter)
	{
		// Navigation reloads unconditionally below, so the flag only needs clearing here along
		// with the service's dirty marker for All.
		if (_needsReload)
		{
			_needsReload = false;
			_cacheInvalidationService?.ClearDirty(CacheType.All);
		}

		// Always reload holdings when the page is navigated to
		_ = LoadHoldingsAsync();
	}

	/// <inheritdoc />
	public void OnNavigatedFrom()
	{
	}

	/// <inheritdoc />
	public bool ShouldCache => IsSyncDialogOpen || IsSnapTradeSyncDialogOpen || IsAccountMappingDialogOpen;

	/// <inheritdoc />
	public void OnRestoredFromCache()
	{
		// Unlike navigation, a cache restore reloads only when flagged, so an open sync or mapping
		// dialog keeps its state.
		if (_needsReload)
		{
			_needsReload = false;
			_ = LoadHoldingsAsync();
		}

		// Re-apply dialog state after cache restoration
		OnPropertyChanged(nameof(IsSyncDialogOpen));
	}

	/// <summary>
	/// Order matters: _allHoldings must be replaced before UpdateAccountFilterOptions and
	/// ApplyFilterAndSort read it; on any failure the previous rows and totals stay as they were.
	/// </summary>
	[RelayCommand]
	private async Task LoadHoldingsAsync()
	{
		IsLoading = true;
		ClearError();

		try
		{
			// Load holdings
			var holdings = await _mediator.Send(new GetAllHoldingsQuery { IncludeZeroShares = false });
			// Zero-share holdings are excluded, so they appear neither in the list nor in the
			// account dropdown.
			_allHoldings = holdings.ToList();

			// Load portfolio summary
			var summary = await _mediator.Send(new GetPortfolioSummaryQuery());

			TotalValue = summary.TotalValue;
			TotalCostBasis = summary.TotalCostBasis;
			TotalGainLoss = summary.TotalUnrealizedGainLoss;
			TotalGainLossPercent = summary.TotalUnrealizedGainLossPercent;
			DayChange = summary.DayChange;
			DayChangePercent = summary.DayChangePercent;
			HoldingsCount = summary.HoldingsCount;

			// Update account filter options
			UpdateAccountFilterOptions();

			// Runs after the account options are rebuilt so the preserved or reset account
			// selection is applied to the new rows.
			ApplyFilterAndSort();
		}
		catch (Exception ex)
		{
			SetError($"Failed to load holdings: {ex.Message}");
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// Rebuilds the dropdown from distinct non-empty account names, with duplicates compared
	/// case-sensitively and ordered by the default string comparer, then restores the prior
	/// selection if it still exists. Example: "Brokerage" was selected but no remaining holding
	/// uses it, so the selection falls back to "All Accounts", which triggers ApplyFilterAndSort
	/// through the change hook.
	/// </summary>
	private void UpdateAccountFilterOptions()
	{
		var current = SelectedAccountFilter;
		AccountFilterOptions.Clear();
		AccountFilterOptions.Add("All Accounts");

		var distinctAccounts = _allHoldings
			.Select(h => h.AccountName)
			.Where(a => !string.IsNullOrEmpty(a))
			.Distinct()
			.OrderBy(a => a);

		foreach (var account in distinctAccounts)
		{
			AccountFilterOptions.Add(account);
		}

		if (AccountFilterOptions.Contains(current))
			SelectedAccountFilter = current;
		else
			SelectedAccountFilter = "All Accounts";
	}

	/// <summary>
	/// Returns silently without a main window; a cancelled dialog skips both the cache invalidation
	/// and the reload.
	/// </summary>
	[RelayCommand]
	private async Task AddHoldingAsync()
	{
		var mainWindow = App.MainWindow;
		if (mainWindow == null) return;

		var vm = new HoldingDialogViewModel(_mediator);
		var dialog = new HoldingDialog { DataContext = vm };

		await dialog.ShowDialog(mainWindow);

		if (vm.DialogResult)
		{
			_cacheInvalidationService?.InvalidateAll("HoldingSaved");
			await LoadHoldingsAsync();
		}
	}

	[RelayCommand]
	private async Task EditHoldingAsync(Guid holdingId)
	{
		var mainWindow = App.MainWindow;
		if (mainWindow == null) return;

		// The loading flag covers only fetching the holding for edit and is dropped before the
		// modal opens, so the indicator is not shown behind the dialog.
		IsLoading = true;
		try
		{
			var vm = await HoldingDialogViewModel.CreateForEditAsync(_mediator, holdingId);
			var dialog = new HoldingDialog { DataContext = vm };
			IsLoading = false;

			await dialog.ShowDialog(mainWindow);

			if (vm.DialogResult)
			{
				_cacheInvalidationService?.InvalidateAll("HoldingSaved");
				await LoadHoldingsAsync();
			}
		}
		catch (Exception ex)
		{
			SetError($"Failed to load holding: {ex.Message}");
			// With no finally block, the catch must reset IsLoading itself when CreateForEditAsync
			// throws.
			IsLoading = false;
		}
	}

	[RelayCommand]
	private async Task DeleteHoldingAsync(Guid holdingId)
	{
		try
		{
			// A failed delete skips both the invalidation and the reload, and the error is shown
			// through SetError.
			await _mediator.Send(new DeleteHoldingCommand(holdingId));
			_cacheInvalidationService?.InvalidateAll("HoldingDeleted");
			await LoadHoldingsAsync();
		}
		catch (Exception ex)
		{
			SetError($"Failed to delete holding: {ex.Message}");
		}
	}

	/// <summary>
	/// Opens the lookup dialog only; nothing is reloaded or invalidated when it closes.
	/// </summary>
	[RelayCommand]
	private async Task LookupSecurityAsync()
	{
		var mainWindow = App.MainWindow;
		if (mainWindow == null) return;

		var vm = new SecurityLookupDialogViewModel(_mediator);
		var dialog = new SecurityLookupDialog { DataContext = vm };

		await dialog.ShowDialog(mainWindow);
	}

	[RelayCommand]
	private async Task UpdatePricesAsync()
	{
		var mainWindow = App.MainWindow;
		if (mainWindow == null) return;

		// The second constructor argument is passed as null here.
		var vm = new UpdatePricesDialogViewModel(_mediator, null);
		var dialog = new UpdatePricesDialog { DataContext = vm };

		await dialog.ShowDialog(mainWindow);

		// Refresh holdings if prices were updated
		if (vm.DialogResult)
		{
			await LoadHoldingsAsync();
		}
	}

	/// <summary>
	/// Reports progress through RefreshPricesStatus instead of SetError, and reloads only when at
	/// least one price changed. Example: UpdatedCount 0 shows the summary without reloading.
	/// </summary>
	[RelayCommand]
	private async Task RefreshPricesAsync()
	{
		try
		{
			IsRefreshingPrices = true;
			RefreshPricesStatus = "Fetching prices...";

			var result = await _mediator.Send(new RefreshSecurityPricesCommand());

			RefreshPricesStatus = result.Summary;

			// Reload holdings to show updated prices
			if (result.UpdatedCount > 0)
			{
				await LoadHoldingsAsync();
			}

			// Clear status after a delay
			_ = Task.Delay(5000).ContinueWith(_ =>
			{
				Dispatcher.UIThread.Post(() => RefreshPricesStatus = string.Empty);
			});
		}
		catch (Exception ex)
		{
			RefreshPricesStatus = $"Error: {ex.Message}";
		}
		finally
		{
			IsRefreshingPrices = false;
		}
	}

	[RelayCommand]
	private async Task RecalculateBalancesAsync()
	{
		// LoadHoldingsAsync also sets IsLoading and clears it in its own finally block, so the
		// indicator may turn off before this method's finally runs.
		IsLoading = true;
		ClearError();

		try
		{
			var updatedCount = await _mediator.Send(new RecalculateInvestmentBalancesCommand());

			// Reload holdings to show updated balances
			await LoadHoldingsAsync();
		}
		catch (Exception ex)
		{
			SetError($"Failed to recalculate balances: {ex.Message}");
		}
		finally
		{
			IsLoading = false;
		}
	}

	[RelayCommand]
	private async Task ConnectWalletAsync()
	{
		var mainWindow = App.MainWindow;
		if (mainWindow == null) return;

		var vm = new WalletConnectionDialogViewModel(_mediator, _walletProviderFactory);
		var dialog = new WalletConnectionDialog { DataContext = vm };

		await dialog.ShowDialog(mainWindow);

		if (vm.DialogResult)
		{
			_cacheInvalidationService?.InvalidateAll("WalletConnected");
			await LoadHoldingsAsync();
		}
	}

	[RelayCommand]
	private async Task SyncAllWalletsAsync()
	{
		// Re-entry guard; a second invocation while wallets are syncing returns immediately.
		if (IsSyncingWallets) return;

		IsSyncingWallets = true;
		WalletSyncStatus = "Loading wallet connections...";
		ClearError();

		try
		{
			var connections = await _mediator.Send(new GetWalletConnectionsQuery());
			// Disabled connections are skipped entirely and do not count toward the x/y totals.
			var enabledConnections = connections.Where(c => c.IsEnabled).ToList();

			if (enabledConnections.Count == 0)
			{
				WalletSyncStatus = "No wallet connections found. Connect a wallet first.";
				_ = ClearWalletStatusAfterDelay();
				return;
			}

			int totalCreated = 0, totalUpdated = 0, totalTokens = 0;
			int successCount = 0;

			// Wallets sync one at a time so the status can show progress, for example "Syncing
			// wallet 2/3: <label>...".
			for (int i = 0; i < enabledConnections.Count; i++)
			{
				var conn = enabledConnections[i];
				WalletSyncStatus = $"Syncing wallet {i + 1}/{enabledConnections.Count}: {conn.Label}...";
				try
				{
					// A result with Success false and a thrown exception are treated alike: not
					// counted and not reported. Example: with 3 enabled wallets, one throwing and
					// one failing, the status reads "Synced 1/3 wallets."
					var result = await _mediator.Send(new SyncWalletHoldingsCommand(conn.Id));
					if (result.Success)
					{
						totalTokens += result.TokensFound;
						totalCreated += result.HoldingsCreated;
						totalUpdated += result.HoldingsUpdated;
						successCount++;
					}
				}
				catch
				{
					// Continue syncing other wallets even if one fails
				}
			}

			WalletSyncStatus = $"Synced {successCount}/{enabledConnections.Count} wallets. {totalTokens} tokens, {totalCreated} created, {totalUpdated} updated.";
			// Reloads even when no wallet succeeded, since earlier wallets in the loop may already
			// have written holdings.
			await LoadHoldingsAsync();
			_ = ClearWalletStatusAfterDelay();
		}
		catch (Exception ex)
		{
			WalletSyncStatus = $"Wallet sync error: {ex.Message}";
			_ = ClearWalletStatusAfterDelay();
		}
		finally
		{
			IsSyncingWallets = false;
		}
	}

	/// <summary>
	/// Fire-and-forget helper that blanks WalletSyncStatus after five seconds, posting to the UI
	/// thread because the code after the delay may resume elsewhere.
	/// </summary>
	private async Task ClearWalletStatusAfterDelay()
	{
		await Task.Delay(5000);
		Dispatcher.UIThread.Post(() => WalletSyncStatus = string.Empty);
	}

	/// <summary>
	/// Lists only Active connections that have at least one linked account whose type contains
	/// investment, brokerage, 401k or ira in any letter case. Example: "Roth IRA" matches and
	/// "Checking" does not. Load errors are swallowed, so the dialog still opens, possibly with an
	/// empty list.
	/// </summary>
	[RelayCommand]
	private async Task OpenSyncDialogAsync()
	{
		if (_bankSyncService == null) return;

		SyncConnections.Clear();
		ShowSyncResults = false;

		try
		{
			var connections = await _bankSyncService.GetConnectionsAsync();
			foreach (var conn in connections.Where(c => c.Status == BankConnectionStatusInfo.Active))
			{
				// Only show connections that have investment-type linked accounts
				if (conn.LinkedAccounts.Any(a =>
					a.AccountType.Contains("investment", StringComparison.OrdinalIgnoreCase) ||
					a.AccountType.Contains("brokerage", StringComparison.OrdinalIgnoreCase) ||
					a.AccountType.Contains("401k", StringComparison.OrdinalIgnoreCase) ||
					a.AccountType.Contains("ira", StringComparison.OrdinalIgnoreCase)))
				{
					SyncConnections.Add(new SyncConnectionItem(conn.Id, conn.InstitutionName));
				}
			}

			if (SyncConnections.Count > 0)
			{
				// Preselects the first match so the sync button works without an explicit choice.
				SelectedSyncConnection = SyncConnections[0];
			}
		}
		catch
		{
			// Ignore errors, connections will be empty
		}

		IsSyncDialogOpen = true;
	}

	[RelayCommand]
	private async Task SyncInvestmentsAsync()
	{
		// Returns silently when no connection is selected or a sync is already running.
		if (SelectedSyncConnection == null || IsSyncing) return;

		IsSyncing = true;
		ShowSyncResults = false;
		ClearError();

		try
		{
			var command = new SyncInvestmentsCommand(SelectedSyncConnection.ConnectionId);
			var result = await _mediator.Send(command);

			SyncSucceeded = result.Success;
			SyncedSecurities = result.SecuritiesProcessed;
			SyncedHoldings = result.HoldingsProcessed;
			SyncedTransactions = result.TransactionsAdded;

			// Holdings are reloaded only on success; on failure the message falls back to generic
			// text when the result carries none.
			if (result.Success)
			{
				SyncResultMessage = $"Successfully synced {result.HoldingsProcessed} holdings and {result.TransactionsAdded} new transactions.";
				await LoadHoldingsAsync();
			}
			else
			{
				SyncResultMessage = result.ErrorMessage ?? "Sync failed for unknown reason.";
			}

			ShowSyncResults = true;
		}
		catch (Exception ex)
		{
			SyncSucceeded = false;
			SyncResultMessage = $"Sync error: {ex.Message}";
			ShowSyncResults = true;
		}
		finally
		{
			IsSyncing = false;
		}
	}

	[RelayCommand]
	private void CloseSyncDialog()
	{
		// Hides the results panel as well, so reopening the dialog starts clean; the selected
		// connection is kept.
		IsSyncDialogOpen = false;
		ShowSyncResults = false;
	}

	/// <summary>
	/// The callbacks let the sync service drive this screen's dialogs and progress overlay. On
	/// success holdings reload, a cancelled sync stays silent, and a failed sync sets an error only
	/// when the result carries a message.
	/// </summary>
	[RelayCommand]
	private async Task SyncFromSnapTradeAsync()
	{
		if (_snapTradeSyncService == null)
		{
			SetError("SnapTrade sync service is not available.");
			return;
		}

		if (IsSnapTradeSyncing) return;

		IsSnapTradeSyncing = true;
		ClearError();

		try
		{
			var callbacks = new SnapTradeSyncCallbacks
			{
				ShowAccountMappingDialog = ShowBrokerAccountMappingDialogAsync,
				ShowBrokenLinksDialog = ShowBrokenLinksDialogAsync,
				ShowProgressDialog = OnShowSnapTradeSyncProgress,
				HideProgressDialog = OnHideSnapTradeSyncProgress,
				OnSyncCompleted = OnSnapTradeSyncCompletedAsync
			};

			var result = await _snapTradeSyncService.SyncAsync(callbacks);

			if (result.Success)
			{
				await LoadHoldingsAsync();
			}
			else if (!result.WasCancelled)
			{
				if (result.ErrorMessage != null)
					SetError(result.ErrorMessage);
			}
		}
		catch (Exception ex)
		{
			SetError($"SnapTrade sync error: {ex.Message}");
		}
		finally
		{
			IsSnapTradeSyncing = false;
		}
	}

	/// <summary>
	/// Turns the mapping dialog into an awaitable: the returned task stays pending until the
	/// dialog's OnCompleted or OnCancelled callback runs. Null means cancelled, no scoped mediator,
	/// or an initialization error. TrySetResult avoids an exception if both callbacks fire.
	/// </summary>
	private async Task<List<BrokerSyncAccountInfo>?> ShowBrokerAccountMappingDialogAsync(
		List<ExternalBrokerAccount> accounts,
		Guid? existingConnectionId)
	{
		_logger?.LogInformation("[HoldingsVM] ShowBrokerAccountMappingDialogAsync called with {Count} accounts, connectionId={ConnectionId}",
			accounts.Count, existingConnectionId);

		if (_scopedMediator == null)
		{
			_logger?.LogWarning("[HoldingsVM] IScopedMediator not available, cannot show account mapping dialog");
			return null;
		}

		var tcs = new TaskCompletionSource<List<BrokerSyncAccountInfo>?>();

		try
		{
			var dialog = new BrokerAccountMappingDialogViewModel(_scopedMediator, accounts, existingConnectionId, _logger)
			{
				OnCompleted = accountsToSync =>
				{
					_logger?.LogInformation("[HoldingsVM] Account mapping completed with {Count} accounts", accountsToSync.Count);
					AccountMappingDialog = null;
					tcs.TrySetResult(accountsToSync);
				},
				OnCancelled = () =>
				{
					_logger?.LogInformation("[HoldingsVM] Account mapping cancelled");
					AccountMappingDialog = null;
					tcs.TrySetResult(null);
				}
			};

			// The dialog loads its data before it is assigned, so it appears already populated.
			await dialog.InitializeAsync();

			// Set the dialog on the UI thread using Dispatcher.Post (non-blocking)
			Dispatcher.UIThread.Post(() =>
			{
				AccountMappingDialog = dialog;
			});

			return await tcs.Task;
		}
		catch (Exception ex)
		{
			_logger?.LogError(ex, "[HoldingsVM] Error showing account mapping dialog: {Message}", ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Resolves at once with true and shows no UI, so the sync proceeds as if the broken links were
	/// acknowledged.
	/// </summary>
	private Task<bool> ShowBrokenLinksDialogAsync(List<LinkedBrokerAccountDto> brokenLinks)
	{
		return Task.FromResult(true);
	}

	/// <summary>
	/// Links the progress view model's own completion to OnSnapTradeSyncProgressCompleted so
	/// finishing inside the dialog also closes the overlay.
	/// </summary>
	private void OnShowSnapTradeSyncProgress(SyncProgressDialogViewModel progressDialog)
	{
		SnapTradeSyncProgress = progressDialog;
		SnapTradeSyncProgress.OnCompleted = OnSnapTradeSyncProgressCompleted;
		IsSnapTradeSyncDialogOpen = true;
	}

	private void OnHideSnapTradeSyncProgress()
	{
		IsSnapTradeSyncDialogOpen = false;
		SnapTradeSyncProgress = null;
	}

	/// <summary>
	/// Passed as the service's OnSyncCompleted callback and reloads holdings when that callback is
	/// invoked.
	/// </summary>
	private async Task OnSnapTradeSyncCompletedAsync()
	{
		await LoadHoldingsAsync();
	}

	/// <summary>
	/// Closes the overlay in the same way as OnHideSnapTradeSyncProgress.
	/// </summary>
	private void OnSnapTradeSyncProgressCompleted(int totalNew, int totalSkipped, bool wasCancelled)
	{
		IsSnapTradeSyncDialogOpen = false;
		SnapTradeSyncProgress = null;
	}

	/// <summary>
	/// Builds a lazy LINQ pipeline (security type, then account, then search text, then sort) that
	/// is evaluated only by the foreach below. Sort keys treat null values as 0, so unpriced
	/// holdings sort among zero values. Example: search "aa" matches symbol "AAPL" through the
	/// lowercase comparison.
	/// </summary>
	private void ApplyFilterAndSort()
	{
		// Start with all holdings
		IEnumerable<HoldingSummaryDto> filtered = _allHoldings;

		// Apply security type filter
		filtered = Filter switch
		{
			HoldingsFilter.Stocks => filtered.Where(h => h.SecurityType == SecurityType.Equity),
			HoldingsFilter.ETFs => filtered.Where(h => h.SecurityType == SecurityType.Etf),
			HoldingsFilter.MutualFunds => filtered.Where(h => h.SecurityType == SecurityType.MutualFund),
			HoldingsFilter.Bonds => filtered.Where(h => h.SecurityType == SecurityType.FixedIncome),
			HoldingsFilter.Crypto => filtered.Where(h => h.SecurityType == SecurityType.Crypto),
			_ => filtered
		};

		// Apply account filter
		if (!string.IsNullOrEmpty(SelectedAccountFilter) && SelectedAccountFilter != "All Accounts")
		{
			// Exact, case-sensitive comparison against the account name chosen from the dropdown.
			filtered = filtered.Where(h => h.AccountName == SelectedAccountFilter);
		}

		// Apply search filter
		if (!string.IsNullOrWhiteSpace(SearchText))
		{
			var searchLower = SearchText.ToLowerInvariant();
			filtered = filtered.Where(h =>
				h.Symbol.ToLowerInvariant().Contains(searchLower) ||
				h.SecurityName.ToLowerInvariant().Contains(searchLower));
		}

		// Apply sorting
		filtered = Sort switch
		{
			HoldingsSort.Symbol => SortDescending ? filtered.OrderByDescending(h => h.Symbol) : filtered.OrderBy(h => h.Symbol),
			HoldingsSort.Value => SortDescending ? filtered.OrderByDescending(h => h.CurrentValue ?? 0) : filtered.OrderBy(h => h.CurrentValue ?? 0),
			HoldingsSort.GainLoss => SortDescending ? filtered.OrderByDescending(h => h.UnrealizedGainLoss ?? 0) : filtered.OrderBy(h => h.UnrealizedGainLoss ?? 0),
			HoldingsSort.GainLossPercent => SortDescending ? filtered.OrderByDescending(h => h.UnrealizedGainLossPercent ?? 0) : filtered.OrderBy(h => h.UnrealizedGainLossPercent ?? 0),
			HoldingsSort.DayChange => SortDescending ? filtered.OrderByDescending(h => h.DayChange ?? 0) : filtered.OrderBy(h => h.DayChange ?? 0),
			_ => filtered
		};

		// The collection is fully rebuilt with new item view models on every filter, sort or
		// search change.
		Holdings.Clear();
		foreach (var holding in filtered)
		{
			Holdings.Add(new HoldingItemViewModel(holding));
		}

		// These are computed properties with no change notifications of their own, so they are
		// raised by hand after each rebuild.
		OnPropertyChanged(nameof(HasHoldings));
		OnPropertyChanged(nameof(HasAnyHoldings));
		OnPropertyChanged(nameof(ShowEmptyState));
	}

	/// <summary>
	/// Unfiltered result of the last successful load; every filter pass starts from it.
	/// </summary>
	private List<HoldingSummaryDto> _allHoldings = [];

	/// <summary>
	/// Whether the filtered holdings collection has items.
	/// </summary>
	public bool HasHoldings => Holdings.Count > 0;

	/// <summary>
	/// Whether there are any holdings at all.
	/// </summary>
	public bool HasAnyHoldings => _allHoldings.Count > 0;

	/// <summary>
	/// Whether to show the empty state (no holdings at all, not just filtered).
	/// </summary>
	public bool ShowEmptyState => !HasAnyHoldings && !IsLoading;

	/// <summary>
	/// Formatted total value for display.
	/// </summary>
	public string TotalValueDisplay => $"${TotalValue:N2}";

	/// <summary>
	/// Formatted total gain/loss for display.
	/// </summary>
	public string TotalGainLossDisplay => $"{(TotalGainLoss >= 0 ? "+" : "")}{TotalGainLoss:C2}";

	/// <summary>
	/// Formatted total gain/loss percent for display.
	/// </summary>
	public string TotalGainLossPercentDisplay => $"{(TotalGainLossPercent >= 0 ? "+" : "")}{TotalGainLossPercent:N2}%";

	/// <summary>
	/// Formatted day change for display.
	/// </summary>
	public string DayChangeDisplay => $"{(DayChange >= 0 ? "+" : "")}{DayChange:C2}";

	/// <summary>
	/// Formatted day change percent for display.
	/// </summary>
	public string DayChangePercentDisplay => $"{(DayChangePercent >= 0 ? "+" : "")}{DayChangePercent:N2}%";

	/// <summary>
	/// Whether total gain/loss is positive.
	/// </summary>
	public bool HasTotalGain => TotalGainLoss > 0;

	/// <summary>
	/// Whether total gain/loss is negative.
	/// </summary>
	public bool HasTotalLoss => TotalGainLoss < 0;

	/// <summary>
	/// Whether day change is positive.
	/// </summary>
	public bool HasDayGain => DayChange > 0;

	/// <summary>
	/// Whether day change is negative.
	/// </summary>
	public bool HasDayLoss => DayChange < 0;

	// Filter/Sort property changes trigger re-filtering
	partial void OnFilterChanged(HoldingsFilter value) => ApplyFilterAndSort();
	/// <summary>
	/// Generated setters call these hooks only when the value actually changes, so setting an
	/// identical value does not rebuild the list.
	/// </summary>
	partial void OnSortChanged(HoldingsSort value) => ApplyFilterAndSort();
	partial void OnSortDescendingChanged(bool value) => ApplyFilterAndSort();
	partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();
	partial void OnSelectedAccountFilterChanged(string value) => ApplyFilterAndSort();

	// Notify computed properties when raw values change
	partial void OnTotalValueChanged(decimal value) => OnPropertyChanged(nameof(TotalValueDisplay));
	/// <summary>
	/// The display string and both sign flags derive from TotalGainLoss, so all three are re-raised
	/// together.
	/// </summary>
	partial void OnTotalGainLossChanged(decimal value)
	{
		OnPropertyChanged(nameof(TotalGainLossDisplay));
		OnPropertyChanged(nameof(HasTotalGain));
		OnPropertyChanged(nameof(HasTotalLoss));
	}
	partial void OnTotalGainLossPercentChanged(decimal value) => OnPropertyChanged(nameof(TotalGainLossPercentDisplay));
	/// <summary>
	/// Mirrors the gain/loss hook for the day-change string and its sign flags.
	/// </summary>
	partial void OnDayChangeChanged(decimal value)
	{
		OnPropertyChanged(nameof(DayChangeDisplay));
		OnPropertyChanged(nameof(HasDayGain));
		OnPropertyChanged(nameof(HasDayLoss));
	}
	/// <summary>
	/// Keeps the percent display in step with DayChangePercent.
	/// </summary>
	partial void OnDayChangePercentChanged(decimal value) => OnPropertyChanged(nameof(DayChangePercentDisplay));
}
