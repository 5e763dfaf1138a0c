/*
 * Runs a migration import and shows its progress. StartImportAsync starts the migration service on
 * a background task and gets MigrationProgressDto reports through a Progress callback. Each report
 * is posted to the UI thread, throttled by UpdateProgress, and written by ApplyProgressToUi into
 * bindable properties, per-account rows and a log. A one-second DispatcherTimer reads a shared
 * Stopwatch to show elapsed time and rate. The current CancellationTokenSource both cancels the
 * run and marks which run's reports are still accepted; it is disposed and cleared when the run
 * ends.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel for the progress step of the Transaction Detail migration flow.
/// </summary>
public partial class QboImportProgressStepViewModel : ViewModelBase
{
    /// <summary>
    /// Null only on the design-time instance, which makes StartImportAsync return at once.
    /// </summary>
    private readonly QboMigrationService _migrationService;
    /// <summary>
    /// Set for the length of one run and cleared in its finally block. CancelImport cancels through
    /// it, and the progress callback compares against it by reference to drop reports from a
    /// finished run.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Shared by the timer tick, which shows live elapsed time and rate, and by the final
    /// throughput figure; StartImportAsync restarts it for each run.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();
    private DispatcherTimer? _elapsedTimer;

    // === Overall Progress ===
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhaseText), nameof(IsComplete), nameof(IsFailed))]
    private MigrationPhase _currentPhase = MigrationPhase.Initializing;

    /// <summary>
    /// Copied as-is from each applied report and forced to 100 when the migration succeeds.
    /// </summary>
    [ObservableProperty]
    private int _overallProgress;

    [ObservableProperty]
    private int _phaseProgress;

    [ObservableProperty]
    private string _currentOperation = "Preparing import...";

    [ObservableProperty]
    private int _itemsProcessed;

    [ObservableProperty]
    private int _totalItems;

    [ObservableProperty]
    private string _elapsedTime = "00:00";

    [ObservableProperty]
    private string _currentAccountName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUsingLocalLlm))]
    private bool _isAiProcessing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUsingLocalLlm))]
    private string _aiProviderStatus = "";

    [ObservableProperty]
    private int _aiCurrentItem;

    [ObservableProperty]
    private int _aiTotalItems;

    [ObservableProperty]
    private double _aiProgressPercent;

    [ObservableProperty]
    private string _aiProgressText = "";

    [ObservableProperty]
    private string _aiEstimatedTimeRemaining = "";

    [ObservableProperty]
    private string _processingRate = "";

    /// <summary>
    /// Baseline for the AI ETA: when the current AI pass was first seen and at which item. It is
    /// reset when the item count falls below the baseline, which means a new pass, and cleared once
    /// a report shows AI processing has stopped.
    /// </summary>
    private DateTime? _aiStartTime;
    private int _aiStartItem;

    /// <summary>
    /// True when using local/embedded LLM (vs cloud API like OpenAI/Claude).
    /// Used to show informational tip to user.
    /// </summary>
    public bool IsUsingLocalLlm => IsAiProcessing &&
        (AiProviderStatus.Contains("Local", StringComparison.OrdinalIgnoreCase) ||
         AiProviderStatus.Contains("LLama", StringComparison.OrdinalIgnoreCase) ||
         AiProviderStatus.Contains("Llama", StringComparison.OrdinalIgnoreCase));

    // Throttle logs to prevent UI spam during rapid AI payee processing
    private const int UI_UPDATE_INTERVAL_MS = 250;
    /// <summary>
    /// Starting at MinValue makes the first report pass the throttle, because its elapsed time is
    /// huge.
    /// </summary>
    private DateTime _lastUiUpdate = DateTime.MinValue;

    // Track cancellation state for UI feedback
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCancel))]
    private bool _isCancelling;

    // === Account Progress ===
    public ObservableCollection<AccountProgressViewModel> AccountProgress { get; } = [];

    // === Log ===
    public ObservableCollection<ProgressLogEntry> LogEntries { get; } = [];

    // Track what we last logged to avoid spam
    private MigrationPhase? _lastLoggedPhase;
    /// <summary>
    /// Used only while importing transactions, so each account switch is logged once.
    /// </summary>
    private string? _lastLoggedAccount;

    // === Phase State ===
    public string PhaseText => CurrentPhase switch
    {
        MigrationPhase.Initializing => "Initializing",
        MigrationPhase.CreatingAccounts => "Creating Accounts",
        MigrationPhase.CreatingCategories => "Creating Categories",
        MigrationPhase.CreatingPayees => "Creating Payees",
        MigrationPhase.ImportingTransactions => "Importing Transactions",
        MigrationPhase.FinalizingBalances => "Finalizing Balances",
        MigrationPhase.Complete => "Complete",
        MigrationPhase.Failed => "Failed",
        _ => "Processing"
    };

    public bool IsComplete => CurrentPhase == MigrationPhase.Complete;
    public bool IsFailed => CurrentPhase == MigrationPhase.Failed;
    /// <summary>
    /// Once the run completes, fails or a cancel is requested, the cancel button disables.
    /// </summary>
    public bool CanCancel => !IsComplete && !IsFailed && !IsCancelling;

    // Callback for when import completes
    public Action<MigrationResultDto>? OnImportComplete { get; set; }

    /// <summary>
    /// Runtime constructor; the service supplied here is the only thing StartImportAsync calls.
    /// </summary>
    public QboImportProgressStepViewModel(QboMigrationService migrationService)
    {
        _migrationService = migrationService;
    }

    // Design-time constructor
    public QboImportProgressStepViewModel()
    {
        // Null here so that a designer-created instance never starts a migration.
        _migrationService = null!;

        // Design-time data
        CurrentPhase = MigrationPhase.ImportingTransactions;
        // Fixed sample values so the designer shows a half-finished import.
        OverallProgress = 45;
        PhaseProgress = 67;
        CurrentOperation = "Importing transactions for Checking Account...";
        ItemsProcessed = 342;
        TotalItems = 512;

        AccountProgress.Add(new AccountProgressViewModel
        {
            AccountName = "Checking",
            TransactionsImported = 342,
            TotalTransactions = 512,
            IsComplete = false
        });
        AccountProgress.Add(new AccountProgressViewModel
        {
            AccountName = "Savings",
            TransactionsImported = 89,
            TotalTransactions = 89,
            IsComplete = true
        });
    }

    /// <summary>
    /// Expects the view model to be built with a service; otherwise it does nothing. It logs a
    /// summary, runs the service with throttled progress, then sets a final phase. Success, a
    /// failed result, cancellation and a thrown exception each end by calling OnImportComplete with
    /// a MigrationResultDto.
    /// </summary>
    public async Task StartImportAsync(
        string transactionsFilePath,
        string accountsFilePath,
        IReadOnlyList<AccountMappingDto> accountMappings,
        IReadOnlyList<CategoryMappingDto> categoryMappings,
        PayeeOptionsDto payeeOptions)
    {
        if (_migrationService == null) return;

        _cancellationTokenSource = new CancellationTokenSource();
        _stopwatch.Restart();
        StartElapsedTimer();

        // Captured per run. A report posted after this run's finally block has cleared the field,
        // or after a newer run has replaced it, fails ReferenceEquals and is dropped.
        var runCts = _cancellationTokenSource;
        var progress = new Progress<MigrationProgressDto>(p =>
        {
            // Dispatch to the UI thread before touching bound properties; reports that arrive
            // after this run has finished are dropped
            Dispatcher.UIThread.Post(() =>
            {
                if (ReferenceEquals(_cancellationTokenSource, runCts))
                    UpdateProgress(p);
            });
        });

        try
        {
            AddLog("Starting Transaction Detail migration import...", LogSeverity.Info);
            // Counts only the selected account mappings, not all of them.
            AddLog($"Processing {accountMappings.Count(m => m.IsSelected)} accounts", LogSeverity.Info);

            // Log category mappings summary
            var categoryActionCounts = categoryMappings
                .GroupBy(m => m.Action)
                .ToDictionary(g => g.Key, g => g.Count());
            AddLog($"Category mappings received: {categoryMappings.Count} total", LogSeverity.Info);
            // One line per distinct action. For example, five mappings with four of one action and
            // one of another give two lines with counts 4 and 1.
            foreach (var (action, count) in categoryActionCounts)
            {
                AddLog($"  - {action}: {count}", LogSeverity.Info);
            }

            // Task.Run keeps the UI thread free while the service works. The token goes to
            // Task.Run, so a cancel before start skips the work, and also to the service, which
            // can stop mid-run.
            var result = await Task.Run(async () =>
                await _migrationService.ExecuteTransactionDetailMigrationAsync(
                    transactionsFilePath,
                    accountsFilePath,
                    accountMappings,
                    categoryMappings,
                    payeeOptions,
                    progress,
                    _cancellationTokenSource.Token), _cancellationTokenSource.Token);

            // The timer stops before the final state is set, so no later tick changes the rate
            // text after completion.
            StopElapsedTimer();
            _stopwatch.Stop();

            if (result.Success)
            {
                CurrentPhase = MigrationPhase.Complete;
                OverallProgress = 100;

                var elapsed = _stopwatch.Elapsed;
                // Guards against dividing by zero. For example, 12,000 transactions in 60 seconds
                // gives 200/sec.
                var txRate = elapsed.TotalSeconds > 0
                    ? result.TransactionsImported / elapsed.TotalSeconds
                    : 0;
                AddLog($"Migration complete! Imported {result.TransactionsImported:N0} transactions in {FormatDuration(elapsed)} ({txRate:N0}/sec).", LogSeverity.Success);
            }
            else
            {
                // A failed result does not throw; its errors are logged one by one and the result
                // is still passed to the callback.
                CurrentPhase = MigrationPhase.Failed;
                foreach (var error in result.Errors)
                {
                    AddLog(error, LogSeverity.Error);
                }
            }

            OnImportComplete?.Invoke(result);
        }
        catch (OperationCanceledException)
        {
            // Thrown by Task.Run or the service once CancelImport has cancelled the token; the
            // callback gets a synthetic failed result.
            StopElapsedTimer();
            CurrentPhase = MigrationPhase.Failed;
            AddLog("Migration cancelled by user.", LogSeverity.Warning);

            OnImportComplete?.Invoke(new MigrationResultDto
            {
                Success = false,
                Errors = ["Migration was cancelled."]
            });
        }
        catch (Exception ex)
        {
            StopElapsedTimer();
            CurrentPhase = MigrationPhase.Failed;
            // A ValidationException becomes one line per field message, and any other exception
            // becomes its message alone.
            var errors = FormatExceptionErrors(ex);
            foreach (var err in errors)
            {
                AddLog($"Migration failed: {err}", LogSeverity.Error);
            }

            OnImportComplete?.Invoke(new MigrationResultDto
            {
                Success = false,
                Errors = errors.ToArray()
            });
        }
        finally
        {
            // Clearing the field here also makes any report still queued on the dispatcher fail
            // the run check in the progress callback.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    private void StartElapsedTimer()
    {
        // A DispatcherTimer ticks on the UI thread, so the handler can set bound properties
        // directly.
        _elapsedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _elapsedTimer.Tick += (s, e) =>
        {
            ElapsedTime = FormatDuration(_stopwatch.Elapsed);

            // Update processing rate
            if (_stopwatch.Elapsed.TotalSeconds > 0 && ItemsProcessed > 0)
            {
                // Averaged over the whole run, using the last applied report's ItemsProcessed. For
                // example, 500 items after 20 seconds shows "25/sec".
                var rate = ItemsProcessed / _stopwatch.Elapsed.TotalSeconds;
                ProcessingRate = $"{rate:N0}/sec";
            }
        };
        _elapsedTimer.Start();
    }

    private void StopElapsedTimer()
    {
        // Safe to call when no timer exists; clearing the field lets the next run create a new
        // one.
        _elapsedTimer?.Stop();
        _elapsedTimer = null;
    }

    /// <summary>
    /// 75 seconds gives "01:15", and 3,725 seconds switches to the hour form "1:02:05".
    /// </summary>
    private static string FormatDuration(TimeSpan duration)
    {
        if (duration.TotalHours >= 1)
            return $"{duration.Hours}:{duration.Minutes:D2}:{duration.Seconds:D2}";
        return $"{duration.Minutes:D2}:{duration.Seconds:D2}";
    }

    /// <summary>
    /// 95 seconds gives "~1m 35s remaining", and 45 seconds gives "~45s remaining".
    /// </summary>
    private static string FormatEta(TimeSpan eta)
    {
        if (eta.TotalHours >= 1)
            return $"~{eta.Hours}h {eta.Minutes}m remaining";
        if (eta.TotalMinutes >= 1)
            return $"~{eta.Minutes}m {eta.Seconds}s remaining";
        return $"~{eta.Seconds}s remaining";
    }

    /// <summary>
    /// Called only on the UI thread through the dispatcher post. Reports within 250 ms of the last
    /// applied one are dropped, unless they change the phase or finish the AI pass.
    /// </summary>
    private void UpdateProgress(MigrationProgressDto progress)
    {
        // Throttle UI updates to prevent spam during rapid processing (AI payee matching)
        // But always update immediately for phase changes
        var now = DateTime.UtcNow;
        var elapsed = (now - _lastUiUpdate).TotalMilliseconds;
        var phaseChanged = progress.Phase != CurrentPhase;
        // Lets the final AI count through the throttle, so the display does not stall just short
        // of the total.
        var isAiComplete = progress.AiCurrentItem >= progress.AiTotalItems && progress.AiTotalItems > 0;

        // Allow update if: phase changed, AI finished, or throttle interval passed
        if (!phaseChanged && !isAiComplete && elapsed < UI_UPDATE_INTERVAL_MS)
        {
            // Update AI elapsed time tracking even if UI update is throttled
            if (progress.IsAiProcessing && progress.AiTotalItems > 0)
            {
                // Even a throttled report records the AI baseline, so the ETA is measured from the
                // earliest report seen rather than from the first one applied.
                if (!_aiStartTime.HasValue || progress.AiCurrentItem < _aiStartItem)
                {
                    _aiStartTime = DateTime.UtcNow;
                    _aiStartItem = progress.AiCurrentItem;
                }
            }
            return;
        }

        _lastUiUpdate = now;
        ApplyProgressToUi(progress);
    }

    private void ApplyProgressToUi(MigrationProgressDto progress)
    {
        // Setting CurrentPhase also raises change notifications for PhaseText, IsComplete and
        // IsFailed.
        CurrentPhase = progress.Phase;
        OverallProgress = progress.OverallProgress;
        PhaseProgress = progress.PhaseProgress;
        CurrentOperation = progress.CurrentOperation;
        ItemsProcessed = progress.ItemsProcessed;
        TotalItems = progress.TotalItems;

        // An empty name in a report keeps the last shown account instead of blanking it.
        if (!string.IsNullOrEmpty(progress.CurrentAccountName))
            CurrentAccountName = progress.CurrentAccountName;

        // AI processing status
        IsAiProcessing = progress.IsAiProcessing;
        // A null status becomes empty, so IsUsingLocalLlm can call Contains on it.
        AiProviderStatus = progress.AiProviderStatus ?? "";
        AiCurrentItem = progress.AiCurrentItem;
        AiTotalItems = progress.AiTotalItems;

        // Calculate AI progress and estimated time remaining
        if (progress.IsAiProcessing && progress.AiTotalItems > 0)
        {
            // Track when AI processing started
            if (!_aiStartTime.HasValue || progress.AiCurrentItem < _aiStartItem)
            {
                _aiStartTime = DateTime.UtcNow;
                _aiStartItem = progress.AiCurrentItem;
            }

            // Calculate percentage
            AiProgressPercent = (double)progress.AiCurrentItem / progress.AiTotalItems * 100;
            // The payee is quoted when present, otherwise left out of the text.
            var payeeName = !string.IsNullOrEmpty(progress.AiCurrentPayee) ? $"'{progress.AiCurrentPayee}'" : "";
            AiProgressText = $"Processing {payeeName} ({progress.AiCurrentItem:N0} of {progress.AiTotalItems:N0} - {AiProgressPercent:F1}%)";

            // Calculate estimated time remaining
            var itemsProcessed = progress.AiCurrentItem - _aiStartItem;
            // The rate is measured from the baseline, not from item zero. For example, with a
            // baseline at item 100, item 300 after 40 seconds gives 0.2 s per item; 700 items left
            // of 1,000 gives 140 s, shown as "~2m 20s remaining".
            if (itemsProcessed > 0 && _aiStartTime.HasValue)
            {
                var elapsedSeconds = (DateTime.UtcNow - _aiStartTime.Value).TotalSeconds;
                var secondsPerItem = elapsedSeconds / itemsProcessed;
                var remainingItems = progress.AiTotalItems - progress.AiCurrentItem;
                var remainingSeconds = secondsPerItem * remainingItems;

                // Zero remaining seconds means the current item has reached the total.
                if (remainingSeconds > 0)
                {
                    var eta = TimeSpan.FromSeconds(remainingSeconds);
                    AiEstimatedTimeRemaining = FormatEta(eta);
                }
                else
                {
                    AiEstimatedTimeRemaining = "Almost done...";
                }
            }
            else
            {
                AiEstimatedTimeRemaining = "Calculating...";
            }
        }
        else
        {
            AiProgressPercent = 0;
            AiProgressText = "";
            AiEstimatedTimeRemaining = "";
            // Clearing the baseline makes the next AI pass time itself from scratch.
            _aiStartTime = null;
        }

        foreach (var accountProgress in progress.AccountProgress)
        {
            // Rows are matched by account name. A matching row is updated in place, a new name
            // adds a row, and rows missing from a report are left as they were.
            var existing = AccountProgress.FirstOrDefault(a => a.AccountName == accountProgress.AccountName);
            if (existing != null)
            {
                existing.TransactionsImported = accountProgress.TransactionsImported;
                existing.TotalTransactions = accountProgress.TotalTransactions;
                existing.IsComplete = accountProgress.IsComplete;
            }
            else
            {
                AccountProgress.Add(new AccountProgressViewModel
                {
                    AccountName = accountProgress.AccountName,
                    TransactionsImported = accountProgress.TransactionsImported,
                    TotalTransactions = accountProgress.TotalTransactions,
                    IsComplete = accountProgress.IsComplete
                });
            }
        }

        // Log only notable progress changes
        if (ShouldLogProgress(progress))
        {
            // The log line is the report's operation text; ShouldLogProgress decides whether it
            // appears.
            AddLog(progress.CurrentOperation, LogSeverity.Info);
        }
    }

    /// <summary>
    /// Checks run in order and update the last-logged markers as a side effect. A report that
    /// changes both phase and account is logged for the phase only, so the account marker still
    /// holds the old name.
    /// </summary>
    private bool ShouldLogProgress(MigrationProgressDto progress)
    {
        // Log phase changes
        if (progress.Phase != _lastLoggedPhase)
        {
            _lastLoggedPhase = progress.Phase;
            return true;
        }

        // Log account changes during import
        if (progress.Phase == MigrationPhase.ImportingTransactions &&
            !string.IsNullOrEmpty(progress.CurrentAccountName) &&
            progress.CurrentAccountName != _lastLoggedAccount)
        {
            _lastLoggedAccount = progress.CurrentAccountName;
            return true;
        }

        // Log AI processing status messages
        if (progress.IsAiProcessing && progress.CurrentOperation.Contains("AI"))
        {
            // Messages containing "AI" during AI processing are logged on every applied report, so
            // the 250 ms throttle is the only limit on them.
            return true;
        }

        return false;
    }

    [RelayCommand]
    private void CancelImport()
    {
        // Does nothing when no run is active or a cancel was already requested, so repeated clicks
        // add one log line.
        if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
        {
            IsCancelling = true;
            // The cancelled token makes the service or Task.Run throw OperationCanceledException,
            // which StartImportAsync handles.
            _cancellationTokenSource.Cancel();
            AddLog("Cancellation requested...", LogSeverity.Warning);
        }
    }

    /// <summary>
    /// Each field key is paired with each of its messages. For example, a key "Amount" with two
    /// messages gives the lines "Amount: must be positive" and "Amount: required".
    /// </summary>
    private static List<string> FormatExceptionErrors(Exception ex)
    {
        // For ValidationException, extract detailed validation errors
        if (ex is ValidationException validationEx && validationEx.Errors.Count > 0)
        {
            return validationEx.Errors
                .SelectMany(kvp => kvp.Value.Select(msg => $"{kvp.Key}: {msg}"))
                .ToList();
        }

        // For other exceptions, return the message
        return [ex.Message];
    }

    private void AddLog(string message, LogSeverity severity)
    {
        // Log timestamps use local time, unlike the UTC times used for throttling and the ETA.
        LogEntries.Add(new ProgressLogEntry
        {
            Timestamp = DateTime.Now,
            Message = message,
            Severity = severity
        });
    }
}
