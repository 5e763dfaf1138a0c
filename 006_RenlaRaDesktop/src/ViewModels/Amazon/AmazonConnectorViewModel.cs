/*
 * Guides a user through downloading CSV reports in an external browser and imports them. It
 * watches a downloads folder, or takes a file the user picks, and classifies each CSV by its
 * header row as an Orders or Reconciliation report. The CSV text goes into the two content
 * properties, and AutoImportAsync then either restarts the watcher for the missing file or sends a
 * MediatR command. CurrentPhase and the content properties drive the visibility flags the view
 * binds to. Cancel, Done and the auto-close after a full import all check and set _dialogClosed,
 * so Closed is raised at most once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.ViewModels.Amazon;

/// <summary>
/// ViewModel for the Amazon Connector dialog that guides users through
/// opening the Amazon Business Analytics portal, downloading a CSV report,
/// and importing it into RenlaRa.
/// </summary>
public partial class AmazonConnectorViewModel : ViewModelBase
{
    /// <summary>
    /// Handles ImportAmazonReportsCommand in AutoImportAsync. The parameterless constructor leaves
    /// it null, so importing needs the full constructor.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional. Every call uses the null-conditional operator, so a null logger turns logging off.
    /// </summary>
    private readonly ILogger<AmazonConnectorViewModel>? _logger;

    /// <summary>
    /// The date range is set once by a constructor and, within this class, is only read through
    /// StartDate and EndDate.
    /// </summary>
    private readonly DateOnly _startDate;
    private readonly DateOnly _endDate;
    /// <summary>
    /// Non-null only while watching: StartWatchingDownloads creates it, and StopWatchingDownloads
    /// detaches its handlers, disposes it and sets it back to null.
    /// </summary>
    private FileSystemWatcher? _downloadWatcher;
    /// <summary>
    /// Set each time watching starts. OnFileCreated skips files created before it; with watching
    /// started at 10:00:00, a CSV whose creation time is 09:59:58 is ignored.
    /// </summary>
    private DateTime _watchStartTime;
    /// <summary>
    /// Set by Cancel, Done or the delayed auto-close. Each of them checks it first, so Closed fires
    /// at most once per dialog.
    /// </summary>
    private bool _dialogClosed;

    /// <summary>
    /// Folder to watch. It starts from GetDefaultDownloadsFolder, or empty when no default applies;
    /// an empty or missing folder makes OpenAmazon and ContinueToNextFile show an error instead of
    /// watching.
    /// </summary>
    [ObservableProperty]
    private string _downloadFolder = string.Empty;

    /// <summary>
    /// Tells ChangeDownloadFolderAsync whether to restart the watcher on the new folder. ShowError
    /// clears it.
    /// </summary>
    [ObservableProperty]
    private bool _isWaitingForDownload;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [ObservableProperty]
    private bool _isSuccess;

    [ObservableProperty]
    private string _successMessage = string.Empty;

    [ObservableProperty]
    private string _statusMessage = "Click 'Open Amazon' to begin.";

    [ObservableProperty]
    private string _detectedFile = string.Empty;

    /// <summary>
    /// Each change re-raises every listed derived flag, so the view's phase-bound panels and the
    /// Done button update together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInitialPhase))]
    [NotifyPropertyChangedFor(nameof(IsWatchingPhase))]
    [NotifyPropertyChangedFor(nameof(IsFile1CapturedPhase))]
    [NotifyPropertyChangedFor(nameof(IsImportingPhase))]
    [NotifyPropertyChangedFor(nameof(IsCompletePhase))]
    [NotifyPropertyChangedFor(nameof(ShowFileStatusCards))]
    [NotifyPropertyChangedFor(nameof(CanClickDone))]
    private ConnectorPhase _currentPhase = ConnectorPhase.Initial;

    /// <summary>
    /// Full text of the captured Orders CSV. Whether it is non-empty decides whether
    /// AutoImportAsync imports or keeps watching, and it sets the result Done passes to Closed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOrdersFile))]
    [NotifyPropertyChangedFor(nameof(CanClickDone))]
    private string? _ordersCsvContent;

    /// <summary>
    /// Optional second report. When it is present it is sent with the orders and a successful
    /// import ends in the Complete phase.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReconciliationFile))]
    private string? _reconciliationCsvContent;

    [ObservableProperty]
    private string? _ordersFileName;

    [ObservableProperty]
    private string? _reconciliationFileName;

    [ObservableProperty]
    private string? _importResultMessage;

    /// <summary>
    /// Filled only after a successful import, from the counts in the result; Retry clears both.
    /// </summary>
    [ObservableProperty]
    private string? _ordersImportStats;

    [ObservableProperty]
    private string? _reconciliationImportStats;

    // Computed properties for phase visibility
    public bool HasOrdersFile => !string.IsNullOrEmpty(OrdersCsvContent);
    /// <summary>
    /// Only emptiness is tested, so content that is empty counts as no file.
    /// </summary>
    public bool HasReconciliationFile => !string.IsNullOrEmpty(ReconciliationCsvContent);
    public bool IsInitialPhase => CurrentPhase == ConnectorPhase.Initial;
    /// <summary>
    /// Both watching phases map to one flag, so the same panel serves the first and the second
    /// file.
    /// </summary>
    public bool IsWatchingPhase => CurrentPhase == ConnectorPhase.Watching || CurrentPhase == ConnectorPhase.WatchingForFile2;
    public bool IsFile1CapturedPhase => CurrentPhase == ConnectorPhase.File1Captured;
    public bool IsImportingPhase => CurrentPhase == ConnectorPhase.Importing;
    public bool IsCompletePhase => CurrentPhase == ConnectorPhase.Complete;
    /// <summary>
    /// Compares enum values, so any phase whose value is greater than Initial shows the cards.
    /// </summary>
    public bool ShowFileStatusCards => CurrentPhase > ConnectorPhase.Initial;
    /// <summary>
    /// Needs an Orders file. If only a Reconciliation file is held, Done stays disabled; it is also
    /// disabled during an import.
    /// </summary>
    public bool CanClickDone => HasOrdersFile && CurrentPhase != ConnectorPhase.Importing;

    public DateOnly StartDate => _startDate;
    public DateOnly EndDate => _endDate;

    /// <summary>
    /// URL to open for Amazon Business Analytics
    /// </summary>
    public string AmazonUrl => "https://business.amazon.com/analytics/reports";

    /// <summary>
    /// Unified filter for CSV downloads. Amazon downloads often have unhelpful names,
    /// so we watch for all .csv files and auto-detect whether it's Orders or Reconciliation
    /// based on the column headers.
    ///
    /// Required columns per file type:
    /// - Orders: "Order ID", "Order Date", "Item Net Total"
    /// - Reconciliation: "Transaction Date", "Payment Reference ID", "Order ID", "Payment Amount"
    /// </summary>
    private static readonly HashSet<string> RequiredOrdersColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        "Order ID",
        "Order Date",
        "Item Net Total"
    };

    /// <summary>
    /// Shares "Order ID" with the Orders set. The case-insensitive comparer lets "order id" match,
    /// and because DetectFileType checks this set first, a header with every column of both sets is
    /// classed as Reconciliation.
    /// </summary>
    private static readonly HashSet<string> RequiredReconciliationColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        "Transaction Date",
        "Payment Reference ID",
        "Order ID",
        "Payment Amount"
    };

    /// <summary>
    /// What type of file we're currently expecting
    /// </summary>
    public string NextFileType => !HasOrdersFile ? "Orders" : "Reconciliation";

    /// <summary>
    /// Event raised when the dialog should close
    /// Parameter: true if import was successful or at least one file was captured
    /// </summary>
    public event EventHandler<bool>? Closed;

    /// <summary>
    /// Callback to show folder browser (set by the view)
    /// </summary>
    public Func<Task<string?>>? BrowseForFolder { get; set; }

    /// <summary>
    /// Callback to show file browser for CSV files (set by the view)
    /// </summary>
    public Func<Task<string?>>? BrowseForCsvFile { get; set; }

    /// <summary>
    /// Stores the dependencies and seeds DownloadFolder from the platform default.
    /// </summary>
    public AmazonConnectorViewModel(
        DateOnly startDate,
        DateOnly endDate,
        IMediator mediator,
        ILogger<AmazonConnectorViewModel>? logger = null)
    {
        _startDate = startDate;
        _endDate = endDate;
        _mediator = mediator;
        _logger = logger;

        // Default to the user's Downloads folder (cross-platform)
        DownloadFolder = GetDefaultDownloadsFolder() ?? string.Empty;
    }

    /// <summary>
    /// Uses a window from 30 days before today to today, with no mediator and no logger.
    /// </summary>
    public AmazonConnectorViewModel()
    {
        _startDate = DateOnly.FromDateTime(DateTime.Today.AddDays(-30));
        _endDate = DateOnly.FromDateTime(DateTime.Today);
        _mediator = null!;
        _logger = null;
        DownloadFolder = GetDefaultDownloadsFolder() ?? string.Empty;
    }

    /// <summary>
    /// Does its work synchronously and returns a completed task; it only replaces the initial
    /// status text.
    /// </summary>
    public Task InitializeAsync()
    {
        StatusMessage = "Click 'Open Amazon' to sign in and download your reports.";
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void OpenAmazon()
    {
        try
        {
            // Checking the folder first means the browser only opens when there is a folder to
            // watch.
            if (string.IsNullOrEmpty(DownloadFolder) || !Directory.Exists(DownloadFolder))
            {
                ShowError("Please select a valid downloads folder first.");
                return;
            }

            // The watcher starts before the browser launches, so a download that finishes quickly
            // still raises an event.
            StartWatchingDownloads();
            OpenInExternalBrowser(AmazonUrl);

            IsWaitingForDownload = true;
            CurrentPhase = ConnectorPhase.Watching;
            StatusMessage = "Waiting for CSV download... Sign in and download your Orders report.";

            _logger?.LogInformation(
                "Opened Amazon Business Analytics, watching {Folder} for downloads",
                DownloadFolder);
        }
        catch (Exception ex)
        {
            // Failures from starting the watcher or launching the browser process end up here and
            // are shown to the user.
            _logger?.LogError(ex, "Failed to open browser");
            ShowError($"Failed to open browser: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ChangeDownloadFolderAsync()
    {
        // Without a picker supplied by the view, the command does nothing.
        if (BrowseForFolder == null) return;

        try
        {
            var folder = await BrowseForFolder();
            // A cancelled picker (null or empty) or a folder that does not exist leaves the
            // current folder unchanged.
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                DownloadFolder = folder;
                _logger?.LogInformation("Download folder changed to: {Folder}", folder);

                // If we're watching, restart watcher with new folder
                if (IsWaitingForDownload)
                {
                    // Stopping first detaches and disposes the old watcher before a new one
                    // replaces the field.
                    StopWatchingDownloads();
                    StartWatchingDownloads();
                    StatusMessage = $"Now watching: {Path.GetFileName(folder)}";
                }
            }
        }
        catch (Exception ex)
        {
            // Errors here are only logged; the dialog shows nothing.
            _logger?.LogError(ex, "Failed to change download folder");
        }
    }

    [RelayCommand]
    private async Task ImportCsvManuallyAsync()
    {
        if (BrowseForCsvFile == null) return;

        try
        {
            var filePath = await BrowseForCsvFile();
            // A cancelled picker or a vanished file returns silently, leaving the status at
            // "Reading" only if the file was gone; a cancel returns before the status changes.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return;

            StatusMessage = "Reading CSV file...";
            var content = await File.ReadAllTextAsync(filePath);
            var fileName = Path.GetFileName(filePath);

            // Auto-detect file type (same logic as watcher)
            var fileType = DetectFileType(content);

            // Checks run in order: unknown type, then a duplicate Orders file, then a duplicate
            // Reconciliation file. A second Orders file is refused and the held one is kept.
            if (fileType == AmazonCsvFileType.Unknown)
            {
                ShowError($"'{fileName}' does not appear to be an Amazon Orders or Reconciliation report.");
                return;
            }

            if (fileType == AmazonCsvFileType.Orders && HasOrdersFile)
            {
                ShowError("Already have an Orders report. Select a Reconciliation report instead.");
                return;
            }

            if (fileType == AmazonCsvFileType.Reconciliation && HasReconciliationFile)
            {
                ShowError("Already have a Reconciliation report. Select an Orders report instead.");
                return;
            }

            // From here the flow matches the watcher path: store the file, stop watching, then let
            // AutoImportAsync decide whether to import or watch for the other file.
            StoreFile(fileType, content, fileName);

            IsWaitingForDownload = false;
            StopWatchingDownloads();

            // Import failures are caught inside AutoImportAsync, so this log line still runs after
            // a failed import.
            await AutoImportAsync();

            _logger?.LogInformation(
                "Manually imported {FileType} CSV: {FileName}, {Length} chars",
                fileType, fileName, content.Length);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to import CSV manually");
            ShowError($"Failed to read file: {ex.Message}");
        }
    }

    /// <summary>
    /// Continue watching for the next CSV file (after one file is captured)
    /// </summary>
    [RelayCommand]
    private void ContinueToNextFile()
    {
        // Clears any earlier error before validating; ShowError sets it again if the folder is
        // invalid.
        HasError = false;

        if (string.IsNullOrEmpty(DownloadFolder) || !Directory.Exists(DownloadFolder))
        {
            ShowError("Please select a valid downloads folder first.");
            return;
        }

        StartWatchingDownloads();
        IsWaitingForDownload = true;
        CurrentPhase = ConnectorPhase.WatchingForFile2;

        // Names whichever report is missing. With Orders held, the label is Reconciliation.
        var fileType = HasOrdersFile ? "Reconciliation" : "Orders";
        StatusMessage = $"Watching for {fileType} report download...";

        _logger?.LogInformation("Continuing to watch for {FileType} report", fileType);
    }

    [RelayCommand]
    private void StopWatching()
    {
        StopWatchingDownloads();
        IsWaitingForDownload = false;

        // With a file already held, it moves to File1Captured so the Continue and Done choices
        // stay available; with no file, it goes back to Initial.
        if (HasOrdersFile || HasReconciliationFile)
        {
            CurrentPhase = ConnectorPhase.File1Captured;
            StatusMessage = "Stopped watching. Click 'Continue Watching' to resume or 'Done' to finish.";
        }
        else
        {
            CurrentPhase = ConnectorPhase.Initial;
            StatusMessage = "Stopped watching for downloads.";
        }
    }

    [RelayCommand]
    private void Retry()
    {
        // Clears all captured content, stats and flags, but keeps DownloadFolder and
        // _dialogClosed.
        StopWatchingDownloads();
        HasError = false;
        IsSuccess = false;
        IsWaitingForDownload = false;
        OrdersCsvContent = null;
        ReconciliationCsvContent = null;
        OrdersFileName = null;
        ReconciliationFileName = null;
        OrdersImportStats = null;
        ReconciliationImportStats = null;
        ImportResultMessage = null;
        DetectedFile = string.Empty;
        CurrentPhase = ConnectorPhase.Initial;
        StatusMessage = "Click 'Open Amazon' to sign in and download your reports.";
    }

    [RelayCommand]
    private void Cancel()
    {
        // Always reports false, even when files were already imported.
        if (_dialogClosed) return;
        _dialogClosed = true;
        StopWatchingDownloads();
        Closed?.Invoke(this, false);
    }

    [RelayCommand]
    private void Done()
    {
        if (_dialogClosed) return;
        _dialogClosed = true;
        StopWatchingDownloads();
        // Reports true whenever an Orders file is held: true after an Orders-only import, false
        // with only a Reconciliation file.
        Closed?.Invoke(this, HasOrdersFile);
    }

    /// <summary>
    /// Detects whether CSV content is an Orders report, Reconciliation report, or Unknown.
    /// Amazon downloads have unhelpful file names (e.g. "JmK0q1KnQnu7q1piLSy8Aw (1).csv")
    /// so detection is purely content-based using column headers.
    /// </summary>
    internal static AmazonCsvFileType DetectFileType(string content)
    {
        // Empty or whitespace-only content cannot hold a header, so it is Unknown.
        if (string.IsNullOrWhiteSpace(content))
            return AmazonCsvFileType.Unknown;

        // Parse only the header row to avoid scanning large files unnecessarily
        var firstNewLine = content.IndexOf('\n');
        // Takes the text before the first line feed and trims a trailing carriage return, so LF
        // and CRLF files both parse; content with a single line uses the whole string.
        var headerLine = firstNewLine >= 0
            ? content[..firstNewLine].TrimEnd('\r')
            : content.TrimEnd('\r');

        var headers = ParseCsvHeaders(headerLine);
        // Duplicate column names collapse, and the lookups ignore case.
        var headerSet = new HashSet<string>(headers, StringComparer.OrdinalIgnoreCase);

        // Check Reconciliation first — it has unique required columns
        if (RequiredReconciliationColumns.All(col => headerSet.Contains(col)))
            return AmazonCsvFileType.Reconciliation;

        // Check Orders — needs all of its required columns
        if (RequiredOrdersColumns.All(col => headerSet.Contains(col)))
            return AmazonCsvFileType.Orders;

        // Reached when neither full set is present, for example a header with "Order ID" and
        // "Order Date" but no "Item Net Total".
        return AmazonCsvFileType.Unknown;
    }

    /// <summary>
    /// Parses CSV header row into individual column names, properly handling
    /// quoted fields that may contain commas (e.g. "Field1,Field2")
    /// </summary>
    internal static List<string> ParseCsvHeaders(string headerLine)
    {
        // Scans one character at a time, tracking only whether it is inside quotes; it does not
        // split lines, because the caller passes a single header line.
        var headers = new List<string>();
        var inQuotes = false;
        var current = new System.Text.StringBuilder();

        for (int i = 0; i < headerLine.Length; i++)
        {
            var c = headerLine[i];

            // Quote characters are dropped and only flip the state. `"Order ID",x` gives "Order
            // ID", and a doubled quote flips twice and disappears: `"a""b"` gives ab.
            if (c == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }

            // Only a comma outside quotes ends a column. Each column is trimmed, so "a , b" gives
            // a and b.
            if (c == ',' && !inQuotes)
            {
                headers.Add(current.ToString().Trim());
                current.Clear();
                continue;
            }

            current.Append(c);
        }

        // Add last column
        if (current.Length > 0)
            headers.Add(current.ToString().Trim());

        // The last column is added only if it is non-empty, so "a,b," gives two columns, while
        // "a,,b" still keeps the empty middle one.
        return headers;
    }

    /// <summary>
    /// Stores the CSV content in the appropriate property based on detected file type
    /// </summary>
    private void StoreFile(AmazonCsvFileType fileType, string content, string fileName)
    {
        // Unknown is ignored without notice; both callers reject it before calling.
        if (fileType == AmazonCsvFileType.Orders)
        {
            OrdersCsvContent = content;
            OrdersFileName = fileName;
        }
        else if (fileType == AmazonCsvFileType.Reconciliation)
        {
            ReconciliationCsvContent = content;
            ReconciliationFileName = fileName;
        }
    }

    /// <summary>
    /// Runs on the UI thread after a file is stored. With no Orders file it restarts watching;
    /// otherwise it imports the Orders file and any Reconciliation file and moves to Complete,
    /// keeps watching, or falls back on failure.
    /// </summary>
    private async Task AutoImportAsync()
    {
        // If we have Recon but no Orders yet, prompt for Orders
        if (!HasOrdersFile)
        {
            // Recon was processed first — continue watching for Orders
            ShowSuccess($"Captured '{ReconciliationFileName}'");
            // At this point only a Reconciliation file can be held, because a stored file and no
            // Orders means Reconciliation.
            StatusMessage = "Reconciliation captured! Watching for Orders report...";
            StartWatchingDownloads();
            IsWaitingForDownload = true;
            CurrentPhase = ConnectorPhase.WatchingForFile2;

            _logger?.LogInformation(
                "Recon captured first, auto-watching for Orders report");
            return;
        }

        // Entering Importing disables Done through CanClickDone until the phase changes again.
        CurrentPhase = ConnectorPhase.Importing;
        StatusMessage = "Importing Amazon orders...";
        HasError = false;

        try
        {
            // ReconciliationCsvContent is null when only Orders has been captured.
            var command = new Application.Amazon.Commands.ImportAmazonReportsCommand
            {
                OrdersCsvContent = OrdersCsvContent,
                ReconciliationCsvContent = ReconciliationCsvContent
            };

            var result = await _mediator.Send(command);

            if (result.Success)
            {
                // Build per-file import stats
                var orderParts = new List<string>();
                // Zero counts are left out. With 5 imported, 0 updated and 2 skipped, the text is
                // "5 imported, 2 unchanged"; with all zero it is "No orders to import".
                if (result.OrdersImported > 0) orderParts.Add($"{result.OrdersImported} imported");
                if (result.OrdersUpdated > 0) orderParts.Add($"{result.OrdersUpdated} updated");
                if (result.OrdersSkipped > 0) orderParts.Add($"{result.OrdersSkipped} unchanged");
                OrdersImportStats = orderParts.Count > 0
                    ? string.Join(", ", orderParts)
                    : "No orders to import";

                // Charge stats are built only when a Reconciliation file was sent.
                if (HasReconciliationFile)
                {
                    var chargeParts = new List<string>();
                    if (result.ChargesImported > 0) chargeParts.Add($"{result.ChargesImported} imported");
                    if (result.ChargesUpdated > 0) chargeParts.Add($"{result.ChargesUpdated} updated");
                    if (result.ChargeOrderLinksCreated > 0) chargeParts.Add($"{result.ChargeOrderLinksCreated} linked");
                    ReconciliationImportStats = chargeParts.Count > 0
                        ? string.Join(", ", chargeParts)
                        : "No charges found";
                }

                // Build combined result message
                ImportResultMessage = BuildImportResultMessage(result);

                // The warning is only logged; the dialog does not display it.
                if (!string.IsNullOrEmpty(result.DateRangeWarning))
                {
                    _logger?.LogWarning("Date range warning: {Warning}", result.DateRangeWarning);
                }

                _logger?.LogInformation(
                    "Import complete: {Orders} orders, {Charges} charges",
                    result.OrdersImported + result.OrdersUpdated,
                    result.ChargesImported + result.ChargesUpdated);

                if (HasReconciliationFile)
                {
                    // Both files imported — done
                    CurrentPhase = ConnectorPhase.Complete;
                    StatusMessage = $"Import complete! Both reports processed.";
                    ShowSuccess(ImportResultMessage);

                    // Keeps the success message on screen for two seconds. _dialogClosed is
                    // checked again because Cancel or Done may run during the delay, and it is set
                    // here so Closed is not raised twice.
                    await Task.Delay(2000);
                    if (!_dialogClosed)
                    {
                        _dialogClosed = true;
                        StopWatchingDownloads();
                        Closed?.Invoke(this, true);
                    }
                }
                else
                {
                    // Only Orders imported — offer to fetch Reconciliation
                    ShowSuccess($"Orders imported: {OrdersImportStats}");
                    StatusMessage = "Orders imported! Watching for Reconciliation report...";
                    // When the Reconciliation file arrives, AutoImportAsync runs again and sends
                    // both contents together.
                    StartWatchingDownloads();
                    IsWaitingForDownload = true;
                    CurrentPhase = ConnectorPhase.WatchingForFile2;

                    _logger?.LogInformation(
                        "Orders imported, auto-watching for Reconciliation report");
                }
            }
            else
            {
                // Import failed — revert phase so the error is visible
                CurrentPhase = HasOrdersFile || HasReconciliationFile
                    ? ConnectorPhase.File1Captured
                    : ConnectorPhase.Initial;
                // Captured content is kept, so the user can continue watching or press Done.
                ShowError(result.ErrorMessage ?? "Import failed.");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Auto-import failed");
            // Same fallback as a failed result. Exceptions include a failing mediator handler.
            CurrentPhase = HasOrdersFile || HasReconciliationFile
                ? ConnectorPhase.File1Captured
                : ConnectorPhase.Initial;
            ShowError($"Import failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the message from nonzero counts only. With 3 orders imported and 2 charges imported,
    /// the text is "3 new orders, 2 charges imported."; skipped orders and updated charges are not
    /// counted.
    /// </summary>
    private static string BuildImportResultMessage(Application.Amazon.Commands.ImportAmazonReportsResult result)
    {
        var messages = new List<string>();

        if (result.OrdersImported > 0)
            messages.Add($"{result.OrdersImported} new orders");

        if (result.OrdersUpdated > 0)
            messages.Add($"{result.OrdersUpdated} orders updated");

        if (result.ChargesImported > 0)
            messages.Add($"{result.ChargesImported} charges");

        if (result.ChargeOrderLinksCreated > 0)
            messages.Add($"{result.ChargeOrderLinksCreated} charge-order links");

        if (messages.Count == 0)
            return "No new data to import.";

        return string.Join(", ", messages) + " imported.";
    }

    private void StartWatchingDownloads()
    {
        // Returns with only a warning, so callers that go on to set IsWaitingForDownload do so
        // without a watcher running.
        if (string.IsNullOrEmpty(DownloadFolder) || !Directory.Exists(DownloadFolder))
        {
            _logger?.LogWarning("Downloads folder not found: {Folder}", DownloadFolder);
            return;
        }

        // Local time, matching the local FileInfo.CreationTime that OnFileCreated compares
        // against.
        _watchStartTime = DateTime.Now;

        // FileName in NotifyFilter is what raises the Created and Renamed events subscribed below.
        _downloadWatcher = new FileSystemWatcher(DownloadFolder)
        {
            Filter = "*.csv",  // Watch all CSVs; content detection determines Orders vs Reconciliation
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
            EnableRaisingEvents = true
        };

        // FileSystemWatcher raises these events on thread-pool threads, which is why
        // ProcessPotentialDownload moves state changes onto the UI thread.
        _downloadWatcher.Created += OnFileCreated;
        _downloadWatcher.Renamed += OnFileRenamed;

        _logger?.LogDebug("Started watching {Folder} for CSV files", DownloadFolder);
    }

    private void StopWatchingDownloads()
    {
        // With no watcher, the call does nothing, so callers may call it freely.
        if (_downloadWatcher != null)
        {
            _downloadWatcher.Created -= OnFileCreated;
            _downloadWatcher.Renamed -= OnFileRenamed;
            // Turns off events before disposing, so no handler runs on a watcher that is being
            // torn down.
            _downloadWatcher.EnableRaisingEvents = false;
            _downloadWatcher.Dispose();
            _downloadWatcher = null;
        }
    }

    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        // The file may already be gone by the time the event is handled.
        if (!File.Exists(e.FullPath))
            return;

        var fileInfo = new FileInfo(e.FullPath);
        // Ignores files created before watching began.
        if (fileInfo.CreationTime < _watchStartTime)
            return;

        ProcessPotentialDownload(e.FullPath);
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        // The rename may give the file a name other than .csv, so the new name is checked again
        // here.
        if (!e.FullPath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            return;

        ProcessPotentialDownload(e.FullPath);
    }

    /// <summary>
    /// An async void event continuation: exceptions cannot reach a caller, so the outer catch logs
    /// them all.
    /// </summary>
    private async void ProcessPotentialDownload(string filePath)
    {
        try
        {
            var fileName = Path.GetFileName(filePath);
            _logger?.LogInformation("Detected new CSV file: {FileName}", fileName);

            // Delay to ensure file is fully written and released by the browser
            await Task.Delay(500);

            // Retry read up to 10 times — Chrome locks files during download
            string? content = null;
            // Only IOException is retried; other errors go to the outer catch. Counting the first
            // delay, the worst case waits about 500 + 10 × 500 = 5500 ms before giving up.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    content = await File.ReadAllTextAsync(filePath);
                    break;
                }
                catch (IOException)
                {
                    await Task.Delay(500);
                }
            }

            // An empty file is handled the same as an unreadable one.
            if (string.IsNullOrEmpty(content))
            {
                _logger?.LogWarning("Could not read file: {FilePath}", filePath);
                return;
            }

            // Auto-detect file type from content headers
            var fileType = DetectFileType(content);

            if (fileType == AmazonCsvFileType.Unknown)
            {
                _logger?.LogDebug("Ignoring non-Amazon CSV: {FileName}", fileName);
                return;
            }

            // If we already have this file type, show a helpful message
            if (fileType == AmazonCsvFileType.Orders && HasOrdersFile)
            {
                // The handler runs off the UI thread, so bound properties are set through the
                // dispatcher.
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    StatusMessage = "Already have an Orders report. Download the Reconciliation report instead.";
                });
                _logger?.LogInformation("Ignoring duplicate Orders CSV: {FileName}", fileName);
                return;
            }

            if (fileType == AmazonCsvFileType.Reconciliation && HasReconciliationFile)
            {
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    StatusMessage = "Already have a Reconciliation report. Download the Orders report instead.";
                });
                _logger?.LogInformation("Ignoring duplicate Reconciliation CSV: {FileName}", fileName);
                return;
            }

            // The duplicate check runs again on the UI thread because two events can both pass the
            // earlier checks before either file is stored.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
            {
                if ((fileType == AmazonCsvFileType.Orders && HasOrdersFile) ||
                    (fileType == AmazonCsvFileType.Reconciliation && HasReconciliationFile))
                {
                    _logger?.LogInformation("Ignoring duplicate {FileType} CSV: {FileName}", fileType, fileName);
                    return;
                }

                StoreFile(fileType, content, fileName);

                // Watching stops before the import; AutoImportAsync restarts it when another file
                // is still needed.
                IsWaitingForDownload = false;
                StopWatchingDownloads();

                _logger?.LogInformation(
                    "Captured Amazon {FileType} CSV: {FileName}, {Length} chars",
                    fileType, fileName, content.Length);

                // Awaited inside the dispatcher callback, so the whole import runs on the UI
                // thread.
                await AutoImportAsync();
            });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error processing download: {FilePath}", filePath);
        }
    }

    /// <summary>
    /// Changes only the flags and messages; the watcher and CurrentPhase are left as they are.
    /// </summary>
    private void ShowError(string message)
    {
        HasError = true;
        ErrorMessage = message;
        IsSuccess = false;
        IsWaitingForDownload = false;
        StatusMessage = message;
    }

    /// <summary>
    /// Leaves IsWaitingForDownload untouched, so it can run while watching continues.
    /// </summary>
    private void ShowSuccess(string message)
    {
        IsSuccess = true;
        SuccessMessage = message;
        HasError = false;
        StatusMessage = message;
    }

    /// <summary>
    /// Gets the user's Downloads folder path (cross-platform)
    /// </summary>
    private static string? GetDefaultDownloadsFolder()
    {
        // On Windows it falls back to the profile folder when Downloads does not exist; the macOS
        // branch does no existence check.
        if (OperatingSystem.IsWindows())
        {
            var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var downloadsPath = Path.Combine(homeDir, "Downloads");
            return Directory.Exists(downloadsPath) ? downloadsPath : homeDir;
        }

        if (OperatingSystem.IsMacOS())
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Downloads");
        }

        if (OperatingSystem.IsLinux())
        {
            var configPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".config",
                "user-dirs.dirs");

            if (File.Exists(configPath))
            {
                try
                {
                    var lines = File.ReadAllLines(configPath);
                    foreach (var downloadLine in lines)
                    {
                        // Finds the XDG_DOWNLOAD_DIR entry. A line
                        // `XDG_DOWNLOAD_DIR="$HOME/Downloads"` becomes the profile path plus
                        // /Downloads once the quotes are trimmed and $HOME is replaced.
                        if (!downloadLine.StartsWith("XDG_DOWNLOAD_DIR="))
                            continue;

                        var path = downloadLine
                            .Substring("XDG_DOWNLOAD_DIR=".Length)
                            .Trim('"')
                            .Replace("$HOME", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

                        // Only an existing directory is returned; otherwise the scan continues,
                        // then falls back to the profile's Downloads.
                        if (Directory.Exists(path))
                            return path;
                    }
                }
                catch
                {
                    // Ignore errors reading XDG config
                }
            }

            // Fallback used when the config is missing, unreadable or has no usable entry, without
            // checking that the folder exists.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Downloads");
        }

        // Other platforms get null, which the constructors turn into an empty DownloadFolder.
        return null;
    }

    /// <summary>
    /// Opens a URL in the external browser (cross-platform)
    /// </summary>
    private static void OpenInExternalBrowser(string url)
    {
        // Windows uses shell execute so the URL opens with its default handler; macOS uses open,
        // Linux xdg-open, and other platforms do nothing.
        if (OperatingSystem.IsWindows())
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
        else if (OperatingSystem.IsMacOS())
        {
            System.Diagnostics.Process.Start("open", url);
        }
        else if (OperatingSystem.IsLinux())
        {
            System.Diagnostics.Process.Start("xdg-open", url);
        }
    }
}
