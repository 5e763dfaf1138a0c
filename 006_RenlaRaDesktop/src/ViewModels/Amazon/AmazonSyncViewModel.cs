/*
 * Backs a page that imports orders, lists them with query-side filters, matches them to
 * transactions, and supports editing, deleting and CSV export. Nearly every data-changing command
 * ends by calling LoadDataAsync, which sends three mediator queries (unfiltered summary, filtered
 * orders, orders needing a match) and then calls RebuildGroups. Filter property hooks debounce
 * reloads through ScheduleFilterReload, which shares the _filterDebounce source with
 * ClearFiltersAsync. Sorting reorders the loaded AllOrders in memory. The connector and assistant
 * open as modal windows, while the import and edit dialogs are in-page overlays driven by the
 * IsImportDialogOpen and IsEditDialogOpen flags and closed through events or callbacks.
 */
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Commands;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Amazon.Services;
using RenlaRa.Domain.Amazon;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.Views.Amazon;
using System.Globalization;
using System.IO;

namespace RenlaRa.Desktop.ViewModels.Amazon;

/// <summary>
/// ViewModel for the Amazon sync and matching page with full filtering and CRUD support.
/// </summary>
public partial class AmazonSyncViewModel : ViewModelBase
{
    /// <summary>
    /// The parameterless constructor leaves all service fields null, so each command checks the
    /// services it needs and returns without doing anything when one is missing.
    /// </summary>
    private readonly IMediator? _mediator;
    private readonly ILogger<AmazonSyncViewModel>? _logger;
    private readonly IServiceProvider? _serviceProvider;
    /// <summary>
    /// Optional service: when it is null, cache invalidation after imports, matches and deletes is
    /// skipped.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Optional service: when it is null, AutoSyncAsync returns at once.
    /// </summary>
    private readonly IAmazonAutoSyncService? _amazonAutoSyncService;
    /// <summary>
    /// Shared by ScheduleFilterReload and ClearFiltersAsync. Each new schedule cancels the pending
    /// one, so only the last change in a quick burst triggers a reload.
    /// </summary>
    private CancellationTokenSource? _filterDebounce;

    [ObservableProperty]
    private bool _isImporting;

    [ObservableProperty]
    private bool _isMatching;

    [ObservableProperty]
    private string _statusMessage = "Ready to sync Amazon orders";

    [ObservableProperty]
    private AmazonSyncSummaryDto? _summary;

    /// <summary>
    /// LoadDataAsync and ApplySortingAsync replace this collection rather than editing it, so the
    /// generated setter raises the change notification that bindings depend on.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AmazonOrderSummaryDto> _allOrders = [];

    /// <summary>
    /// Loaded by its own query, so it ignores every filter the user sets.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AmazonOrderSummaryDto> _ordersNeedingMatch = [];

    /// <summary>
    /// HasSelectedOrder is notified automatically. CanAcceptMatch is raised by hand from the
    /// candidate hook and from SelectOrderAsync.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedOrder))]
    private AmazonOrderSummaryDto? _selectedOrder;

    /// <summary>
    /// HasMatchCandidates is derived from this value and is raised by hand in SelectOrderAsync
    /// after the value is set.
    /// </summary>
    [ObservableProperty]
    private AmazonOrderMatchResult? _matchResult;

    [ObservableProperty]
    private AmazonOrderMatchCandidateDto? _selectedCandidate;

    [ObservableProperty]
    private bool _isConnecting;

    [ObservableProperty]
    private bool _isAutoSyncing;

    [ObservableProperty]
    private string? _autoSyncProgress;

    /// <summary>
    /// Linked to the command's token, so either CancelAutoSync or cancelling the command stops the
    /// run. It is disposed and set to null when the run ends.
    /// </summary>
    private CancellationTokenSource? _autoSyncCts;

    // Date range filter
    [ObservableProperty]
    private DateOnly _startDate = DateOnly.FromDateTime(DateTime.Today.AddDays(-30));

    /// <summary>
    /// StartDate and EndDate only give the connector window its date range and are set by the
    /// preset commands. The grid filters use FilterStartDate and FilterEndDate instead.
    /// </summary>
    [ObservableProperty]
    private DateOnly _endDate = DateOnly.FromDateTime(DateTime.Today);

    // Search & filter
    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// Only the date part reaches the query, because LoadDataAsync converts it with
    /// DateOnly.FromDateTime. A change schedules a reload after 300 ms.
    /// </summary>
    [ObservableProperty]
    private DateTime? _filterStartDate;

    [ObservableProperty]
    private DateTime? _filterEndDate;

    /// <summary>
    /// A UI-level enum. LoadDataAsync maps it to the domain status, and All maps to null, which
    /// means no status constraint.
    /// </summary>
    [ObservableProperty]
    private AmazonMatchStatusFilter _statusFilter = AmazonMatchStatusFilter.All;

    /// <summary>
    /// Free text. A leading '$' and spaces are trimmed before parsing, so "$25.50" becomes 25.50,
    /// while text that does not parse, such as "abc", applies no bound.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFilters))]
    private string _filterMinAmount = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFilters))]
    private string _filterMaxAmount = string.Empty;

    // Count ribbon
    [ObservableProperty]
    private int _totalOrderCount;

    /// <summary>
    /// Comes from the query's TotalCount, while TotalOrderCount comes from the unfiltered summary,
    /// which is how the "Showing X of Y" message is built.
    /// </summary>
    [ObservableProperty]
    private int _filteredOrderCount;

    // Sorting
    [ObservableProperty]
    private string _sortColumn = "ShipDate";

    /// <summary>
    /// Defaults to false, so the first header click on ShipDate toggles it to ascending.
    /// LoadDataAsync does not apply this sort.
    /// </summary>
    [ObservableProperty]
    private bool _sortAscending;

    // Group mode + view mode
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowGroupedView))]
    [NotifyPropertyChangedFor(nameof(HasFilters))]
    private AmazonGroupMode _groupMode = AmazonGroupMode.None;

    [ObservableProperty]
    private bool _showDetailedView = true;

    [ObservableProperty]
    private bool _showMatchingPanel;

    /// <summary>
    /// Cleared and refilled by RebuildGroups. It stays empty while GroupMode is None.
    /// </summary>
    public ObservableCollection<AmazonOrderGroupViewModel> OrderGroups { get; } = [];

    // Dialog state
    [ObservableProperty]
    private bool _isEditDialogOpen;

    [ObservableProperty]
    private bool _isImportDialogOpen;

    [ObservableProperty]
    private AmazonImportDialogViewModel? _importDialogViewModel;

    [ObservableProperty]
    private AmazonOrderEditorDialogViewModel? _editDialogViewModel;

    /// <summary>
    /// Must be set by the view. Import, connect, assistant and export return without action while
    /// it is null, and the modal windows need it to be a Window.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// A null Summary makes the comparison false, not an error.
    /// </summary>
    public bool HasOrders => Summary?.TotalOrders > 0;

    public bool HasUnmatchedOrders => OrdersNeedingMatch.Count > 0;

    public bool HasMatchCandidates => MatchResult?.Candidates.Count > 0;

    /// <summary>
    /// Raised from OnSelectedCandidateChanged and at the end of SelectOrderAsync, because it has no
    /// generated notification of its own.
    /// </summary>
    public bool CanAcceptMatch => SelectedCandidate != null && SelectedOrder != null;

    public bool HasSelectedOrder => SelectedOrder != null;

    /// <summary>
    /// Counts a grouping mode as a filter, so while grouped, LoadDataAsync shows "Showing X of Y"
    /// instead of the attention count.
    /// </summary>
    public bool HasFilters =>
        FilterStartDate != null ||
        FilterEndDate != null ||
        !string.IsNullOrWhiteSpace(SearchText) ||
        StatusFilter != AmazonMatchStatusFilter.All ||
        GroupMode != AmazonGroupMode.None ||
        !string.IsNullOrWhiteSpace(FilterMinAmount) ||
        !string.IsNullOrWhiteSpace(FilterMaxAmount);

    public bool ShowGroupedView => GroupMode != AmazonGroupMode.None;

    /// <summary>
    /// Available status filter options for UI dropdowns.
    /// </summary>
    public static IReadOnlyList<AmazonMatchStatusFilter> StatusFilterOptions { get; } =
    [
        AmazonMatchStatusFilter.All,
        AmazonMatchStatusFilter.Pending,
        AmazonMatchStatusFilter.Matched,
        AmazonMatchStatusFilter.SplitCreated,
        AmazonMatchStatusFilter.NeedsReview,
        AmazonMatchStatusFilter.Dismissed
    ];

    /// <summary>
    /// Available group mode options for UI dropdowns.
    /// </summary>
    public static IReadOnlyList<AmazonGroupMode> GroupModeOptions { get; } =
    [
        AmazonGroupMode.None,
        AmazonGroupMode.OrderId,
        AmazonGroupMode.Day,
        AmazonGroupMode.Week,
        AmazonGroupMode.Month,
        AmazonGroupMode.Item
    ];

    /// <summary>
    /// Gives the designer a filled summary. With no mediator, every command that needs one does
    /// nothing.
    /// </summary>
    public AmazonSyncViewModel()
    {
        // Design-time constructor - provide mock data for XAML preview
        Summary = new AmazonSyncSummaryDto
        {
            TotalOrders = 25,
            MatchedCount = 18,
            SplitCreatedCount = 15,
            NeedsReviewCount = 3,
            UnmatchedCount = 4,
            TotalSpent = 1523.47m,
            LastSyncTime = DateTime.Now.AddDays(-1)
        };
    }

    /// <summary>
    /// The last two services are optional, and the features that use them degrade when they are
    /// missing.
    /// </summary>
    public AmazonSyncViewModel(
        IMediator mediator,
        ILogger<AmazonSyncViewModel> logger,
        IServiceProvider serviceProvider,
        ICacheInvalidationService? cacheInvalidationService = null,
        IAmazonAutoSyncService? amazonAutoSyncService = null)
    {
        _mediator = mediator;
        _logger = logger;
        _serviceProvider = serviceProvider;
        _cacheInvalidationService = cacheInvalidationService;
        _amazonAutoSyncService = amazonAutoSyncService;
    }

    /// <summary>
    /// Entry point for the first load. It simply runs the same reload every command uses.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        await LoadDataAsync(ct);
    }

    [RelayCommand]
    private async Task LoadDataAsync(CancellationToken ct = default)
    {
        if (_mediator == null) return;

        try
        {
            IsLoading = true;
            ClearError();

            // Load summary (not filtered)
            Summary = await _mediator.Send(new GetAmazonSyncSummaryQuery(), ct);

            // Build domain filters from view state
            var statusFilter = StatusFilter switch
            {
                AmazonMatchStatusFilter.Pending => AmazonMatchStatus.Pending,
                AmazonMatchStatusFilter.Matched => AmazonMatchStatus.Matched,
                AmazonMatchStatusFilter.SplitCreated => AmazonMatchStatus.SplitCreated,
                AmazonMatchStatusFilter.NeedsReview => AmazonMatchStatus.ReviewRequired,
                AmazonMatchStatusFilter.Dismissed => AmazonMatchStatus.Dismissed,
                _ => (AmazonMatchStatus?)null
            };

            decimal? minAmount = null;
            decimal? maxAmount = null;
            // Amount bounds go to the query only when ungrouped. In grouped mode RebuildGroups
            // applies them to group totals instead, so they are never applied twice.
            if (!ShowGroupedView)
            {
                if (decimal.TryParse(FilterMinAmount.TrimStart('$', ' '), out var parsedMin))
                    minAmount = parsedMin;
                if (decimal.TryParse(FilterMaxAmount.TrimStart('$', ' '), out var parsedMax))
                    maxAmount = parsedMax;
            }

            // Load filtered orders from DB
            var result = await _mediator.Send(new GetAllAmazonOrdersQuery
            {
                StartDate = FilterStartDate.HasValue ? DateOnly.FromDateTime(FilterStartDate.Value) : null,
                EndDate = FilterEndDate.HasValue ? DateOnly.FromDateTime(FilterEndDate.Value) : null,
                SearchText = SearchText,
                StatusFilter = statusFilter,
                MinAmount = minAmount,
                MaxAmount = maxAmount
            }, ct);

            AllOrders = new ObservableCollection<AmazonOrderSummaryDto>(result.Orders);
            // The total comes from the unfiltered summary, and a null summary gives 0.
            TotalOrderCount = Summary?.TotalOrders ?? 0;
            FilteredOrderCount = result.TotalCount;

            // Load orders needing match (not filtered)
            var needingMatch = await _mediator.Send(new GetOrdersNeedingMatchingQuery(), ct);
            OrdersNeedingMatch = new ObservableCollection<AmazonOrderSummaryDto>(needingMatch);

            // Status message after filtering
            if (Summary?.TotalOrders == 0)
            {
                StatusMessage = "No Amazon orders imported yet. Import a CSV to get started.";
            }
            else if (HasFilters)
            {
                StatusMessage = $"Showing {FilteredOrderCount} of {TotalOrderCount} orders";
            }
            else
            {
                // Example: 25 orders with 4 unmatched and 3 needing review gives "25 orders, 7
                // need attention". A null Summary leaves the sum blank.
                StatusMessage = $"{TotalOrderCount} orders, {Summary?.UnmatchedCount + Summary?.NeedsReviewCount} need attention";
            }

            // These computed properties have no generated notifications, so they are raised after
            // the collections and summary change.
            OnPropertyChanged(nameof(HasOrders));
            OnPropertyChanged(nameof(HasUnmatchedOrders));
            OnPropertyChanged(nameof(HasFilters));

            // Build groups if in grouped mode
            RebuildGroups();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load Amazon sync data");
            ShowErrorMessage("Failed to load data: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ConnectToAmazonAsync()
    {
        if (_mediator == null || TopLevel == null) return;

        try
        {
            IsConnecting = true;
            StatusMessage = "Opening Amazon Business import...";
            ClearError();

            // Create and initialize the connector ViewModel with date range
            var connectorVm = new AmazonConnectorViewModel(StartDate, EndDate, _mediator, _serviceProvider?.GetService<ILogger<AmazonConnectorViewModel>>());
            await connectorVm.InitializeAsync();

            var connectorWindow = new AmazonConnectorWindow
            {
                DataContext = connectorVm
            };

            // Set up event to close window and capture result
            var tcs = new TaskCompletionSource<bool>();
            // The handler records the result and closes the window, which ends the awaited
            // ShowDialog.
            connectorVm.Closed += (_, success) =>
            {
                tcs.TrySetResult(success);
                connectorWindow.Close();
            };

            // Show the connector window as a modal dialog
            if (TopLevel is Window parentWindow)
            {
                await connectorWindow.ShowDialog(parentWindow);
            }

            // Check if import was completed
            if (tcs.Task.IsCompleted && tcs.Task.Result)
            {
                StatusMessage = connectorVm.ImportResultMessage ?? "Import complete.";
                await LoadDataAsync();
            }
            else
            {
                StatusMessage = "Import cancelled.";
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to connect to Amazon");
            ShowErrorMessage("Connection failed: " + ex.Message);
        }
        finally
        {
            IsConnecting = false;
            // Both busy flags are cleared on every exit path so the page does not stay in a busy
            // state.
            IsImporting = false;
        }
    }

    [RelayCommand]
    private void CancelAutoSync()
    {
        // Does nothing when no auto sync is running, because the source is null between runs.
        _autoSyncCts?.Cancel();
    }

    [RelayCommand]
    private async Task AutoSyncAsync(CancellationToken ct = default)
    {
        if (_mediator == null || _amazonAutoSyncService == null) return;

        // The linked source lets CancelAutoSync cancel this run without owning the command's own
        // token.
        _autoSyncCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var linkedToken = _autoSyncCts.Token;

        try
        {
            IsAutoSyncing = true;
            AutoSyncProgress = "Starting auto sync...";
            StatusMessage = "Auto sync in progress...";
            ClearError();

            // Get latest order date to limit API query window
            var latestOrderDate = await _mediator.Send(new GetLatestAmazonOrderDateQuery(), linkedToken);

            // Browser automation + API download
            var progress = new Progress<string>(msg =>
            {
                AutoSyncProgress = msg;
                StatusMessage = msg;
            });

            var syncResult = await _amazonAutoSyncService.SyncAsync(latestOrderDate, progress, linkedToken);

            // A failed sync shows its error and skips the import. The finally block still resets
            // the sync state.
            if (!syncResult.Success)
            {
                ShowErrorMessage(syncResult.ErrorMessage ?? "Auto sync failed.");
                return;
            }

            // Import downloaded data through existing pipeline
            AutoSyncProgress = "Importing downloaded reports...";

            var command = new ImportAmazonReportsCommand
            {
                OrdersCsvContent = syncResult.OrdersCsvContent,
                ReconciliationCsvContent = syncResult.ReconciliationCsvContent,
            };

            var importResult = await _mediator.Send(command, linkedToken);

            // The string argument tags the source of the invalidation, and a different tag is used
            // for manual match and delete actions.
            _cacheInvalidationService?.InvalidateTransactions("AmazonAutoSync");

            // Build status message (same format as manual import)
            StatusMessage = BuildImportStatusMessage(
                importResult.OrdersImported,
                importResult.OrdersUpdated,
                importResult.OrdersSkipped);

            // Example: 3 imported and 2 updated with 5 charges imported and 1 updated gives "3 new
            // orders imported, 2 orders updated. (6 charges)".
            if (importResult.ChargesImported > 0 || importResult.ChargesUpdated > 0)
            {
                var totalCharges = importResult.ChargesImported + importResult.ChargesUpdated;
                StatusMessage += $" ({totalCharges} charges)";
            }

            _logger?.LogInformation(
                "Amazon Auto Sync complete: {Imported} imported, {Updated} updated, {Charges} charges",
                importResult.OrdersImported, importResult.OrdersUpdated, importResult.ChargesImported);

            // Reload grid
            await LoadDataAsync(linkedToken);
        }
        catch (OperationCanceledException)
        {
            StatusMessage = "Auto sync cancelled.";
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Amazon Auto Sync failed");
            ShowErrorMessage("Auto sync failed: " + ex.Message);
        }
        finally
        {
            IsAutoSyncing = false;
            AutoSyncProgress = null;
            // Disposed and set to null so a later CancelAutoSync call becomes a no-op.
            _autoSyncCts?.Dispose();
            _autoSyncCts = null;
        }
    }

    [RelayCommand]
    private async Task ImportCsvAsync(CancellationToken ct = default)
    {
        if (_mediator == null || TopLevel == null) return;

        try
        {
            IsImporting = true;
            ClearError();

            // Create a TaskCompletionSource to track when dialog closes
            var vm = new AmazonImportDialogViewModel(_mediator, _serviceProvider?.GetService<ILogger<AmazonImportDialogViewModel>>()) { TopLevel = TopLevel };
            var tcs = new TaskCompletionSource<bool>();

            // Hides the overlay and completes the awaited task with the dialog's success flag.
            vm.CloseRequested += (_, success) =>
            {
                IsImportDialogOpen = false;
                tcs.TrySetResult(success);
            };

            // Show centered modal instead of StorageProvider picker
            ImportDialogViewModel = vm;
            IsImportDialogOpen = true;

            var success = await tcs.Task;
            // Reloads only when the dialog succeeded and produced a result. A cancelled dialog
            // leaves the status unchanged.
            if (success && vm.ImportResult != null)
            {
                var result = vm.ImportResult;
                StatusMessage = BuildImportStatusMessage(result.OrdersImported, result.OrdersUpdated, result.OrdersSkipped);

                if (result.ChargesImported > 0 || result.ChargesUpdated > 0)
                {
                    StatusMessage += $" ({result.ChargesImported + result.ChargesUpdated} charges)";
                }

                _logger?.LogInformation("Imported {Count} Amazon orders, updated {Updated}, {Charges} charges",
                    result.OrdersImported, result.OrdersUpdated, result.ChargesImported);

                await LoadDataAsync(ct);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to import Amazon CSV");
            ShowErrorMessage("Import failed: " + ex.Message);
        }
        finally
        {
            IsImporting = false;
        }
    }

    [RelayCommand]
    private async Task AutoMatchAsync(CancellationToken ct = default)
    {
        if (_mediator == null) return;

        try
        {
            IsMatching = true;
            StatusMessage = "Running auto-match...";
            ClearError();

            var result = await _mediator.Send(new AutoMatchAmazonOrdersCommand
            {
                MinimumConfidence = 80
            }, ct);

            StatusMessage = $"Auto-matched {result.MatchedCount} orders.";
            _logger?.LogInformation("Auto-matched {Count} Amazon orders", result.MatchedCount);

            await LoadDataAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Auto-match failed");
            ShowErrorMessage("Auto-match failed: " + ex.Message);
        }
        finally
        {
            IsMatching = false;
        }
    }

    [RelayCommand]
    private async Task RunAssistantAsync()
    {
        if (_serviceProvider == null || TopLevel == null) return;

        try
        {
            // Resolve the assistant viewmodel
            var assistantVm = _serviceProvider.GetRequiredService<AmazonMatchingAssistantViewModel>();

            // Open the initialization flow
            await assistantVm.InitializeAsync();

            // Open the dialog window
            var dialog = new AmazonMatchingAssistantDialog
            {
                DataContext = assistantVm
            };

            if (TopLevel is Window parentWindow)
            {
                await dialog.ShowDialog(parentWindow);
            }

            // Reload grid in case matches were saved
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to open Amazon Matching Assistant");
            ShowErrorMessage("Failed to open assistant: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task SelectOrderAsync(AmazonOrderSummaryDto order)
    {
        if (_mediator == null) return;

        SelectedOrder = order;
        SelectedCandidate = null;
        MatchResult = null;

        try
        {
            StatusMessage = "Finding matches...";

            var result = await _mediator.Send(new GetAmazonOrderMatchCandidatesQuery
            {
                OrderId = order.Id
            });

            MatchResult = result;

            // When matches exist, the best match is preselected so the user can accept it
            // directly.
            if (MatchResult.MatchFound)
            {
                StatusMessage = $"Found {MatchResult.Candidates.Count} potential matches.";

                // Auto-select best match
                SelectedCandidate = MatchResult.BestMatch;
            }
            else
            {
                StatusMessage = MatchResult.NoMatchReason ?? "No matches found.";
            }

            // Both properties depend on values set above and have no generated notifications.
            OnPropertyChanged(nameof(HasMatchCandidates));
            OnPropertyChanged(nameof(CanAcceptMatch));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to find matches for order {OrderId}", order.OrderId);
            ShowErrorMessage("Failed to find matches: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task AcceptMatchAsync(CancellationToken ct = default)
    {
        if (_mediator == null || SelectedOrder == null || SelectedCandidate == null) return;

        try
        {
            StatusMessage = "Recording match...";

            // 1. Record the match
            await _mediator.Send(new MatchAmazonOrderCommand
            {
                OrderId = SelectedOrder.Id,
                TransactionId = SelectedCandidate.TransactionId,
                Confidence = SelectedCandidate.Score
            }, ct);

            _logger?.LogInformation(
                "Matched order {OrderId} to transaction {TxnId}",
                SelectedOrder.OrderId,
                SelectedCandidate.TransactionId);

            // 2. Create splits if order has lines
            StatusMessage = "Creating splits from order items...";
            await _mediator.Send(new CreateAmazonOrderSplitsCommand
            {
                OrderId = SelectedOrder.Id
            }, ct);

            _cacheInvalidationService?.InvalidateTransactions("AmazonSync");
            StatusMessage = "Match recorded and splits created.";
            // Clearing the selection after success closes the matching panel's content before the
            // reload.
            SelectedOrder = null;
            SelectedCandidate = null;
            MatchResult = null;

            await LoadDataAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to accept match");
            ShowErrorMessage("Failed to accept match: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task DismissOrderAsync(CancellationToken ct = default)
    {
        if (_mediator == null || SelectedOrder == null) return;

        try
        {
            await _mediator.Send(new DismissAmazonOrderCommand
            {
                OrderId = SelectedOrder.Id,
                Reason = "User dismissed"
            }, ct);

            StatusMessage = "Order dismissed.";
            SelectedOrder = null;
            SelectedCandidate = null;
            MatchResult = null;

            await LoadDataAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to dismiss order");
            ShowErrorMessage("Failed to dismiss: " + ex.Message);
        }
    }


    [RelayCommand]
    private void EditOrder(AmazonOrderSummaryDto order)
    {
        if (_mediator == null) return;

        var vm = new AmazonOrderEditorDialogViewModel(_mediator);
        vm.LoadOrder(order);
        vm.OnSaved = async () =>
        {
            IsEditDialogOpen = false;
            EditDialogViewModel = null;
            await LoadDataAsync();
        };
        vm.OnCancelled = () =>
        {
            IsEditDialogOpen = false;
            EditDialogViewModel = null;
        };

        // Set ViewModel then trigger dialog
        EditDialogViewModel = vm;
        IsEditDialogOpen = true;
    }

    [RelayCommand]
    private async Task DeleteOrderAsync(AmazonOrderSummaryDto order, CancellationToken ct = default)
    {
        if (_mediator == null) return;

        // Cannot delete linked orders (should be unlinked first)
        if (order.MatchStatus == AmazonMatchStatus.Matched ||
            order.MatchStatus == AmazonMatchStatus.SplitCreated)
        {
            ShowErrorMessage("Cannot delete an order that is linked to a transaction. Clear the match first.");
            return;
        }

        try
        {
            var result = await _mediator.Send(new DeleteAmazonOrderCommand { OrderId = order.Id }, ct);

            // A handler-reported failure shows its message. Exceptions take the catch path.
            if (result.Success)
            {
                _cacheInvalidationService?.InvalidateTransactions("AmazonSync");
                StatusMessage = $"Order deleted.";
                if (SelectedOrder?.Id == order.Id)
                {
                    SelectedOrder = null;
                    SelectedCandidate = null;
                    MatchResult = null;
                }
                await LoadDataAsync(ct);
            }
            else
            {
                ShowErrorMessage(result.ErrorMessage ?? "Failed to delete order.");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to delete order {OrderId}", order.OrderId);
            ShowErrorMessage("Failed to delete: " + ex.Message);
        }
    }

    [RelayCommand]
    private void SelectCandidate(AmazonOrderMatchCandidateDto candidate)
    {
        // The generated change hook raises CanAcceptMatch.
        SelectedCandidate = candidate;
    }

    [RelayCommand]
    private void SetLast30Days()
    {
        // The preset commands change only the connector date range and do not reload the grid.
        StartDate = DateOnly.FromDateTime(DateTime.Today.AddDays(-30));
        EndDate = DateOnly.FromDateTime(DateTime.Today);
    }

    [RelayCommand]
    private void SetLast90Days()
    {
        StartDate = DateOnly.FromDateTime(DateTime.Today.AddDays(-90));
        EndDate = DateOnly.FromDateTime(DateTime.Today);
    }

    [RelayCommand]
    private void SetThisYear()
    {
        StartDate = new DateOnly(DateTime.Today.Year, 1, 1);
        EndDate = DateOnly.FromDateTime(DateTime.Today);
    }

    [RelayCommand]
    private void SetLastYear()
    {
        // Covers the whole previous calendar year, January 1 to December 31.
        StartDate = new DateOnly(DateTime.Today.Year - 1, 1, 1);
        EndDate = new DateOnly(DateTime.Today.Year - 1, 12, 31);
    }

    [RelayCommand]
    private void DismissError()
    {
        ClearError();
    }

    /// <summary>
    /// Shows an error message in both the status bar and StatusMessage for visibility.
    /// </summary>
    private void ShowErrorMessage(string message)
    {
        // SetError and the status line both receive the message so it shows in both places.
        SetError(message);
        StatusMessage = message;
    }

    /// <summary>
    /// Builds a human-readable import status message from order counts.
    /// </summary>
    private static string BuildImportStatusMessage(int imported, int updated, int skipped)
    {
        // Zero counts are left out. Example: (0, 4, 10) gives "4 orders updated, 10 unchanged.",
        // and all zeros give "No orders to import.".
        var parts = new List<string>();
        if (imported > 0) parts.Add($"{imported} new orders imported");
        if (updated > 0) parts.Add($"{updated} orders updated");
        if (skipped > 0) parts.Add($"{skipped} unchanged");

        return parts.Count > 0 ? string.Join(", ", parts) + "." : "No orders to import.";
    }

    [RelayCommand]
    private async Task ApplyFiltersAsync()
    {
        await LoadDataAsync();
    }

    [RelayCommand]
    private async Task SortByColumnAsync(string column)
    {
        if (SortColumn == column)
            SortAscending = !SortAscending;
        else
        {
            SortColumn = column;
            SortAscending = true;
        }

        await ApplySortingAsync();
    }

    /// <summary>
    /// Sorts only the loaded rows in memory. LoadDataAsync does not call it, so after any reload
    /// the rows keep the order the query returned until a column is clicked again. An unknown
    /// column name keeps the current order.
    /// </summary>
    private Task ApplySortingAsync()
    {
        var sorted = SortColumn switch
        {
            "OrderId" => SortAscending
                ? AllOrders.OrderBy(o => o.OrderId).ToList()
                : AllOrders.OrderByDescending(o => o.OrderId).ToList(),
            "ShipDate" => SortAscending
                ? AllOrders.OrderBy(o => o.ShipDate).ToList()
                : AllOrders.OrderByDescending(o => o.ShipDate).ToList(),
            "Items" => SortAscending
                ? AllOrders.OrderBy(o => o.ItemsSummary).ToList()
                : AllOrders.OrderByDescending(o => o.ItemsSummary).ToList(),
            "Qty" => SortAscending
                ? AllOrders.OrderBy(o => o.ItemCount).ToList()
                : AllOrders.OrderByDescending(o => o.ItemCount).ToList(),
            "Amount" => SortAscending
                ? AllOrders.OrderBy(o => o.GrandTotal).ToList()
                : AllOrders.OrderByDescending(o => o.GrandTotal).ToList(),
            "Status" => SortAscending
                ? AllOrders.OrderBy(o => o.MatchStatus).ToList()
                : AllOrders.OrderByDescending(o => o.MatchStatus).ToList(),
            _ => AllOrders.ToList()
        };

        // Regrouping keeps OrderId groups in the new order, because GroupBy keeps first-occurrence
        // order. The other modes order their groups themselves.
        AllOrders = new ObservableCollection<AmazonOrderSummaryDto>(sorted);
        RebuildGroups();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task ClearFiltersAsync()
    {
        // Cancels any pending debounce first. Each setter below that actually changes a value
        // schedules its own debounced reload, so one delayed reload can still follow the immediate
        // one.
        _filterDebounce?.Cancel();
        FilterStartDate = null;
        FilterEndDate = null;
        SearchText = string.Empty;
        StatusFilter = AmazonMatchStatusFilter.All;
        GroupMode = AmazonGroupMode.None;
        FilterMinAmount = string.Empty;
        FilterMaxAmount = string.Empty;
        await LoadDataAsync();
    }

    [RelayCommand]
    private async Task ExportToCsvAsync(CancellationToken ct = default)
    {
        if (TopLevel == null || AllOrders.Count == 0) return;

        try
        {
            var topLevel = TopLevel;
            var provider = topLevel.StorageProvider;
            var options = new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Export Amazon Orders",
                SuggestedFileName = $"AmazonOrders_{DateTime.Now:yyyyMMdd}.csv",
                FileTypeChoices =
                [
                    new Avalonia.Platform.Storage.FilePickerFileType("CSV Files") { Patterns = ["*.csv"] },
                    new Avalonia.Platform.Storage.FilePickerFileType("All Files") { Patterns = ["*.*"] }
                ]
            };
            var file = await provider.SaveFilePickerAsync(options);

            if (file == null) return;

            StatusMessage = "Exporting orders...";

            // Build CSV content
            var sb = new System.Text.StringBuilder();
            // The header order must match the fields written per row below.
            sb.AppendLine("Order ID,Ship Date,Items,Item Count,Amount,Match Status,Order Status,Confidence,Category");

            foreach (var order in AllOrders)
            {
                var items = EscapeCsvField(order.ItemsSummary);
                var category = EscapeCsvField(order.CategoryPath ?? "");
                // Invariant formatting keeps a '.' decimal separator and a fixed date format
                // whatever the user's culture. Only the items and category fields are escaped, and
                // a missing confidence is written as 0.
                sb.AppendLine(FormattableString.Invariant($"{order.OrderId},{order.ShipDate:yyyy-MM-dd},{items},{order.ItemCount},{order.GrandTotal:F2},{order.MatchStatus},{order.OrderStatus},{order.MatchConfidence ?? 0},{category}"));
            }

            // Writes to the picked file's local path, so the picker must return a local file.
            await File.WriteAllTextAsync(file.Path.LocalPath, sb.ToString(), ct);
            StatusMessage = $"Exported {AllOrders.Count} orders to CSV.";
            _logger?.LogInformation("Exported {Count} Amazon orders to {Path}", AllOrders.Count, file.Path.LocalPath);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to export Amazon orders to CSV");
            ShowErrorMessage("Export failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Quotes a field that contains a comma, a quote or a newline, and doubles any inner quotes.
    /// Example: Cable, 6ft "HD" becomes "Cable, 6ft ""HD""". Null or empty gives an empty field.
    /// </summary>
    private static string EscapeCsvField(string? field)
    {
        if (string.IsNullOrEmpty(field))
            return "";
        // Escape fields containing commas, quotes, or newlines
        if (field.Contains(',') || field.Contains('"') || field.Contains('\n'))
            return $"\"{field.Replace("\"", "\"\"")}\"";
        return field;
    }

    /// <summary>
    /// Debounces reloads: cancel the pending source, create a new one, wait on a pool thread, then
    /// run LoadDataAsync on the UI thread with the same token. Example: typing 1, 12, 120 in the
    /// min amount with gaps under 500 ms cancels the first two waits, so only one reload runs 500
    /// ms after the last keystroke.
    /// </summary>
    private void ScheduleFilterReload(int delayMs = 300)
    {
        _filterDebounce?.Cancel();
        _filterDebounce = new CancellationTokenSource();
        var token = _filterDebounce.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(delayMs, token);
                // Checks again after the delay, and the token is passed into LoadDataAsync so a
                // newer change can also cancel the queries in flight.
                if (!token.IsCancellationRequested)
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => await LoadDataAsync(token));
            }
            catch (TaskCanceledException) { }
        }, token);
    }

    partial void OnSelectedCandidateChanged(AmazonOrderMatchCandidateDto? value)
    {
        // CanAcceptMatch depends on the candidate but is not generated, so it is raised here.
        OnPropertyChanged(nameof(CanAcceptMatch));
    }

    partial void OnFilterStartDateChanged(DateTime? value)
    {
        // HasFilters has no generated notification for the date fields, so it is raised here
        // before the reload is scheduled.
        OnPropertyChanged(nameof(HasFilters));
        ScheduleFilterReload();
    }

    partial void OnFilterEndDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(HasFilters));
        ScheduleFilterReload();
    }

    partial void OnSearchTextChanged(string value)
    {
        // Only refreshes HasFilters. Search text reaches the query on the next reload.
        OnPropertyChanged(nameof(HasFilters));
    }

    /// <summary>
    /// A shorter delay suits a discrete choice, and LoadDataAsync raises HasFilters when it
    /// finishes.
    /// </summary>
    partial void OnStatusFilterChanged(AmazonMatchStatusFilter value)
    {
        ScheduleFilterReload(150);
    }

    partial void OnFilterMinAmountChanged(string value)
    {
        // The longer delay covers typing. HasFilters is raised by the attribute on the field.
        ScheduleFilterReload(500);
    }

    partial void OnFilterMaxAmountChanged(string value)
    {
        ScheduleFilterReload(500);
    }

    partial void OnGroupModeChanged(AmazonGroupMode value)
    {
        // Causes a full reload, not only a regroup, because switching between grouped and
        // ungrouped changes whether the amount bounds go to the query.
        ScheduleFilterReload(150);
    }

    /// <summary>
    /// Rebuilds the groups from AllOrders. Day, Week and Month groups are sorted newest first, Item
    /// groups by order count, and OrderId groups follow the current row order. Amount bounds then
    /// filter on group totals.
    /// </summary>
    private void RebuildGroups()
    {
        OrderGroups.Clear();
        if (GroupMode == AmazonGroupMode.None) return;

        IEnumerable<AmazonOrderGroupViewModel> groups = GroupMode switch
        {
            AmazonGroupMode.OrderId => AllOrders.GroupBy(o => o.OrderId)
                .Select(g => new AmazonOrderGroupViewModel(g.Key, g)),
            AmazonGroupMode.Day => AllOrders
                .GroupBy(o => o.ShipDate)
                .OrderByDescending(g => g.Key)
                .Select(g => new AmazonOrderGroupViewModel(g.Key.ToString("MMM d, yyyy"), g)),
            AmazonGroupMode.Week => AllOrders
                .GroupBy(o =>
                {
                    // The ISOWeek methods take a DateTime, so the ship date is converted at
                    // midnight.
                    var dt = o.ShipDate.ToDateTime(TimeOnly.MinValue);
                    // Two-digit padding makes the string keys sort in time order. For week 5 of
                    // ISO year Y the key "Y-05" sorts before "Y-10", while "Y-5" would sort after
                    // it.
                    return $"{ISOWeek.GetYear(dt)}-{ISOWeek.GetWeekOfYear(dt):D2}";
                })
                .OrderByDescending(g => g.Key)
                .Select(g =>
                {
                    // Every order in the group shares one ISO week, so the first order gives the
                    // same Monday as any other. Using the ISO year handles early-January dates
                    // that belong to the previous year's last week.
                    var dt = g.First().ShipDate.ToDateTime(TimeOnly.MinValue);
                    var monday = ISOWeek.ToDateTime(ISOWeek.GetYear(dt), ISOWeek.GetWeekOfYear(dt), DayOfWeek.Monday);
                    return new AmazonOrderGroupViewModel($"Week of {monday:MMM d, yyyy}", g);
                }),
            AmazonGroupMode.Month => AllOrders
                .GroupBy(o => o.ShipDate.ToString("yyyy-MM"))
                .OrderByDescending(g => g.Key)
                .Select(g => new AmazonOrderGroupViewModel(g.First().ShipDate.ToString("MMMM yyyy"), g)),
            AmazonGroupMode.Item => AllOrders
                .GroupBy(o => o.ItemsSummary)
                .OrderByDescending(g => g.Count())
                .Select(g => new AmazonOrderGroupViewModel(g.Key, g)),
            _ => []
        };

        // Materialized once so the amount filters below can reapply Where to a list.
        var filteredGroups = groups.ToList();

        // In grouped mode the bounds compare group totals. Example: a min of "$100" keeps a month
        // whose orders are 40 and 70, total 110, even though each order is below 100.
        if (decimal.TryParse(FilterMinAmount.TrimStart('$', ' '), out var gMin))
            filteredGroups = filteredGroups.Where(g => g.Total >= gMin).ToList();
        if (decimal.TryParse(FilterMaxAmount.TrimStart('$', ' '), out var gMax))
            filteredGroups = filteredGroups.Where(g => g.Total <= gMax).ToList();

        foreach (var group in filteredGroups)
            OrderGroups.Add(group);
    }
}
