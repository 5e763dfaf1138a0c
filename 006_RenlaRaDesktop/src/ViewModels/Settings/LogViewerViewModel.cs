/*
 * Shows log records from an ILogProvider as colored entries and as one joined text block. Any
 * change to the level toggles, the filter text, the errors-only flag or the selected machine
 * re-runs the query. A full refresh runs on construction, on the refresh command and when MaxLines
 * changes; it reads source info, rebuilds the machine list, then applies the filter. Filter runs
 * share a sequence counter, so only the newest query's result replaces LogEntries and LogContent.
 * Other commands open the log folder or file through the shell and copy the text to the clipboard.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Logging;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class LogViewerViewModel : ViewModelBase
{
    /// <summary>
    /// Sentinel placed first in AvailableMachines. BuildLogQuery turns it into a null machine,
    /// meaning no machine filter.
    /// </summary>
    public const string AllMachinesOption = "All machines";

    /// <summary>
    /// One brush per level, shared by every entry. MapToLogEntry picks the brush, and any level it
    /// does not match gets DefaultColor.
    /// </summary>
    private static readonly IBrush DebugColor = new SolidColorBrush(Color.FromRgb(108, 117, 125));
    private static readonly IBrush InfoColor = new SolidColorBrush(Color.FromRgb(13, 202, 240));
    private static readonly IBrush WarningColor = new SolidColorBrush(Color.FromRgb(255, 193, 7));
    private static readonly IBrush ErrorColor = new SolidColorBrush(Color.FromRgb(220, 53, 69));
    private static readonly IBrush FatalColor = new SolidColorBrush(Color.FromRgb(156, 39, 176));
    private static readonly IBrush DefaultColor = new SolidColorBrush(Color.FromRgb(173, 181, 189));

    private readonly ILogProvider _logProvider;
    /// <summary>
    /// Each ApplyFilterAsync call increments this counter. A call whose id no longer equals the
    /// counter after its await discards its results.
    /// </summary>
    private long _requestSequence;

    public bool SupportsMachineFilter { get; }
    public bool IsFileBasedProvider { get; }

    public LogViewerViewModel(ILogProvider logProvider)
    {
        _logProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
        SupportsMachineFilter = _logProvider.SupportsMachineFilter;
        // Both flags are fixed at construction, and this one is always the inverse of
        // SupportsMachineFilter.
        IsFileBasedProvider = !_logProvider.SupportsMachineFilter;

        // The initial load is not awaited. RefreshLogAsync catches its own exceptions and shows
        // them as a log line.
        _ = RefreshLogAsync();
    }

    [ObservableProperty]
    private int _maxLines = 500;

    /// <summary>
    /// Choices for MaxLines. Picking one triggers a full refresh through OnMaxLinesChanged.
    /// </summary>
    public int[] RowLimitOptions { get; } = { 100, 250, 500, 1000, 2000, 5000 };

    [ObservableProperty]
    private bool _showDebug = true;

    [ObservableProperty]
    private bool _showInfo = true;

    [ObservableProperty]
    private bool _showWarning = true;

    [ObservableProperty]
    private bool _showError = true;

    [ObservableProperty]
    private bool _showFatal = true;

    public ObservableCollection<LogEntry> LogEntries { get; } = new();

    [ObservableProperty]
    private string _logContent = string.Empty;

    [ObservableProperty]
    private string _logFilePath = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string _logFileSize = string.Empty;

    [ObservableProperty]
    private bool _autoScrollToBottom = true;

    [ObservableProperty]
    private string _filterText = string.Empty;

    [ObservableProperty]
    private bool _showErrorsOnly;

    public ObservableCollection<string> AvailableMachines { get; } = new();

    [ObservableProperty]
    private string _selectedMachine = AllMachinesOption;

    [RelayCommand]
    private async Task RefreshLogAsync()
    {
        // A refresh requested while another is running is dropped, not queued.
        if (IsRefreshing) return;

        IsRefreshing = true;
        StatusMessage = "Refreshing...";

        try
        {
            var sourceInfo = await _logProvider.GetSourceInfoAsync();
            // The machine list is rebuilt before filtering so that SelectedMachine is valid for
            // the query. If the selection changes here, its change handler starts its own filter
            // run, and the later run below supersedes it.
            await RefreshMachineListAsync();

            if (sourceInfo.Exists)
            {
                LogFilePath = sourceInfo.Path ?? string.Empty;
                // A null size counts as 0 and is shown as "0 B".
                LogFileSize = FormatFileSize(sourceInfo.SizeBytes ?? 0);
                await ApplyFilterAsync();
                StatusMessage = $"Last refreshed: {DateTime.Now:h:mm:ss tt}";
            }
            else
            {
                LogFilePath = sourceInfo.Path ?? string.Empty;
                LogFileSize = "0 KB";
                // The query still runs when the source is missing, so the list shows what the
                // provider returns and no older entries stay on screen.
                await ApplyFilterAsync();
                StatusMessage = "No log file";
            }
        }
        catch (Exception ex)
        {
            // On failure the list becomes a single uncolored line with the message. LogContent
            // gets the same line, so copying yields the error.
            LogEntries.Clear();
            var errorLine = "Error reading log file: " + ex.Message;
            LogEntries.Add(new LogEntry { Text = errorLine, Level = LogLevel.Unknown, Color = DefaultColor, LevelTag = "" });
            LogContent = errorLine;
            StatusMessage = "Error";
        }
        finally
        {
            // Resetting in finally keeps the reentrancy guard from blocking later refreshes after
            // an exception.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private void ClearFilter()
    {
        // Each assignment that changes a value fires its own ApplyFilterAsync, and the sequence
        // check keeps only the last result.
        FilterText = string.Empty;
        ShowErrorsOnly = false;
    }

    [RelayCommand]
    private void ToggleDebug() => ShowDebug = !ShowDebug;

    [RelayCommand]
    private void ToggleInfo() => ShowInfo = !ShowInfo;

    [RelayCommand]
    private void ToggleWarning() => ShowWarning = !ShowWarning;

    [RelayCommand]
    private void ToggleError() => ShowError = !ShowError;

    [RelayCommand]
    private void ToggleFatal() => ShowFatal = !ShowFatal;

    [RelayCommand]
    private void ResetLevelFilters()
    {
        ShowDebug = true;
        ShowInfo = true;
        ShowWarning = true;
        ShowError = true;
        ShowFatal = true;
    }

    [RelayCommand]
    private void OpenLogFolder()
    {
        try
        {
            var dir = LoggingConfiguration.LogDirectory;
            // The folder is created first so the shell always has an existing directory to open.
            Directory.CreateDirectory(dir);
            Process.Start(new ProcessStartInfo
            {
                FileName = dir,
                UseShellExecute = true
            });
        }
        catch { }
    }

    [RelayCommand]
    private void OpenLogFile()
    {
        try
        {
            // Opens the file only when a path was reported and the file exists; otherwise nothing
            // happens.
            if (!string.IsNullOrEmpty(LogFilePath) && File.Exists(LogFilePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = LogFilePath,
                    UseShellExecute = true
                });
            }
        }
        catch { }
    }

    [RelayCommand]
    private void CopyToClipboard()
    {
        try
        {
            if (Avalonia.Application.Current?.ApplicationLifetime
                is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The returned task is not awaited. The status is set as soon as the call returns,
                // and the catch sees only exceptions thrown synchronously.
                desktop.MainWindow?.Clipboard?.SetTextAsync(LogContent);
                StatusMessage = "Copied to clipboard!";
            }
        }
        catch
        {
            StatusMessage = "Failed to copy";
        }
    }

    partial void OnMaxLinesChanged(int value)
    {
        // A row-limit change goes through the full refresh, which also updates the source info and
        // the machine list. If a refresh is already running, this request is dropped by its guard.
        _ = RefreshLogAsync();
    }

    /// <summary>
    /// Every filter input re-queries the provider, and rapid changes are settled by the sequence
    /// check in ApplyFilterAsync.
    /// </summary>
    partial void OnShowDebugChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnShowInfoChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnShowWarningChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnShowErrorChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnShowFatalChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnFilterTextChanged(string value) { _ = ApplyFilterAsync(); }
    partial void OnShowErrorsOnlyChanged(bool value) { _ = ApplyFilterAsync(); }
    partial void OnSelectedMachineChanged(string value) { _ = ApplyFilterAsync(); }

    // Coalesce rapid filter/refresh events: only the most-recent request's result is
    // applied, so a stale slow query can't overwrite a fresh one.
    private async Task ApplyFilterAsync()
    {
        // Interlocked is used because the counter is read again after an await that may resume on
        // another thread.
        var requestId = Interlocked.Increment(ref _requestSequence);

        var query = BuildLogQuery();
        var records = await _logProvider.GetLogsAsync(query);

        // Example: call A gets id 1 and call B gets id 2. If A's query finishes after B's, the
        // counter is 2, not 1, so A returns without touching the collections.
        if (Interlocked.Read(ref _requestSequence) != requestId)
            return; // superseded by a newer request

        LogEntries.Clear();
        foreach (var record in records)
            LogEntries.Add(MapToLogEntry(record));

        // The same records as plain text, joined with newlines, which CopyToClipboard copies.
        LogContent = string.Join("\n", records.Select(r => r.RawLine));
    }

    private async Task RefreshMachineListAsync()
    {
        // Providers without a machine filter get no machine list, so AvailableMachines stays
        // empty.
        if (!SupportsMachineFilter) return;

        var names = await _logProvider.GetMachineNamesAsync();
        // The selection is captured before the list is cleared and rebuilt, then restored if that
        // name is still offered.
        var previous = SelectedMachine;

        AvailableMachines.Clear();
        AvailableMachines.Add(AllMachinesOption);
        foreach (var name in names)
            AvailableMachines.Add(name);

        // Preserve the previous selection if it still exists; otherwise fall back to "All machines".
        SelectedMachine = previous != null && AvailableMachines.Contains(previous)
            ? previous
            : AllMachinesOption;
    }

    private LogQuery BuildLogQuery()
    {
        var levels = new System.Collections.Generic.HashSet<LogLevel>();
        if (ShowDebug) levels.Add(LogLevel.Debug);
        // ShowDebug also enables Verbose, which has no toggle of its own. With every toggle off
        // the set is empty and is passed to the provider as is.
        if (ShowDebug) levels.Add(LogLevel.Verbose);
        if (ShowInfo) levels.Add(LogLevel.Information);
        if (ShowWarning) levels.Add(LogLevel.Warning);
        if (ShowError) levels.Add(LogLevel.Error);
        if (ShowFatal) levels.Add(LogLevel.Fatal);

        // The machine is null when the provider can't filter by machine, when nothing is selected,
        // or when "All machines" is chosen.
        string? machine = SupportsMachineFilter &&
                          !string.IsNullOrEmpty(SelectedMachine) &&
                          SelectedMachine != AllMachinesOption
            ? SelectedMachine
            : null;

        // Whitespace-only filter text becomes null, and Since is always null.
        return new LogQuery(
            MaxLines,
            string.IsNullOrWhiteSpace(FilterText) ? null : FilterText,
            levels,
            ShowErrorsOnly,
            machine,
            Since: null);
    }

    private static LogEntry MapToLogEntry(LogRecord record)
    {
        // Verbose is not matched here. Verbose records shown through ShowDebug therefore get the
        // default color and an empty tag.
        var (color, levelTag) = record.Level switch
        {
            LogLevel.Debug => (DebugColor, "DBG"),
            LogLevel.Information => (InfoColor, "INF"),
            LogLevel.Warning => (WarningColor, "WRN"),
            LogLevel.Error => (ErrorColor, "ERR"),
            LogLevel.Fatal => (FatalColor, "FTL"),
            _ => (DefaultColor, "")
        };

        return new LogEntry
        {
            Text = record.RawLine,
            Level = record.Level,
            Color = color,
            LevelTag = levelTag
        };
    }

    private static string FormatFileSize(long bytes)
    {
        // Thresholds are binary: 1536 bytes gives "1.5 KB" and 3145728 gives "3.0 MB". The N1
        // format uses the current culture's separators.
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:N1} KB";
        return $"{bytes / (1024.0 * 1024.0):N1} MB";
    }
}
