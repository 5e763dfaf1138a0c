/*
 * Runs a dialog where the user picks an Amazon orders CSV and an optional reconciliation CSV, and
 * then imports them in one mediator command. Each file is checked as soon as it is picked: the
 * browse command opens a picker through TopLevel, reads only the header row with
 * ReadFirstLineAsync and ParseCsvHeaders, and stores the path only if every required column is
 * present. Import stays disabled until an orders file has passed this check. TopLevel must be set
 * before browsing, and the mediator constructor must be used for import to do anything. Results
 * and errors land in observable properties, and CloseRequested reports whether an import
 * succeeded.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Commands;

namespace RenlaRa.Desktop.ViewModels.Amazon;

/// <summary>
/// ViewModel for the Amazon import dialog.
/// Allows users to import Amazon orders and reconciliation reports.
/// </summary>
public partial class AmazonImportDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Null when the designer constructor is used, in which case ImportAsync returns without
    /// reading any file.
    /// </summary>
    private readonly IMediator? _mediator;
    /// <summary>
    /// Optional; every logging call goes through the null-conditional operator.
    /// </summary>
    private readonly ILogger<AmazonImportDialogViewModel>? _logger;

    /// <summary>
    /// Set only after the file's header passed validation, so a non-empty value means a validated
    /// orders file; any change re-raises CanImport and the import command's can-execute state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanImport))]
    [NotifyPropertyChangedFor(nameof(HasOrdersFile))]
    [NotifyPropertyChangedFor(nameof(OrdersFileDisplayName))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private string? _ordersFilePath;

    /// <summary>
    /// Optional second file, also set only after validation; ImportAsync reads it only when it is
    /// non-empty.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReconciliationFile))]
    [NotifyPropertyChangedFor(nameof(ReconciliationFileDisplayName))]
    private string? _reconciliationFilePath;

    /// <summary>
    /// True for the whole of ImportAsync; since CanImport depends on it, the import command cannot
    /// start a second run while one is in progress.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanImport))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private bool _isImporting;

    /// <summary>
    /// Set to true on a successful import and never reset here, so Close reports success even if a
    /// later import fails.
    /// </summary>
    [ObservableProperty]
    private bool _importSucceeded;

    /// <summary>
    /// Shared by both browse commands, both clear commands and the import, so each of them decides
    /// whether it may overwrite or clear a message set by another.
    /// </summary>
    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _resultMessage;

    /// <summary>
    /// Cleared at the start of every import and refilled only from a successful result.
    /// </summary>
    [ObservableProperty]
    private string? _dateRangeWarning;

    /// <summary>
    /// Validation message for the orders report.
    /// </summary>
    [ObservableProperty]
    private string? _ordersValidationMessage;

    /// <summary>
    /// True if the orders file has been validated successfully.
    /// </summary>
    [ObservableProperty]
    private bool _ordersValidationSuccess;

    /// <summary>
    /// Validation message for the reconciliation report.
    /// </summary>
    [ObservableProperty]
    private string? _reconciliationValidationMessage;

    /// <summary>
    /// True if the reconciliation file has been validated successfully.
    /// </summary>
    [ObservableProperty]
    private bool _reconciliationValidationSuccess;

    /// <summary>
    /// Gets the import result after successful import.
    /// </summary>
    public ImportAmazonReportsResult? ImportResult { get; private set; }

    /// <summary>
    /// Event raised when the dialog should be closed.
    /// Parameter indicates whether import was successful.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>
    /// Gets whether the import button should be enabled.
    /// </summary>
    public bool CanImport => !IsImporting && HasOrdersFile && OrdersValidationSuccess;

    /// <summary>
    /// Gets whether an orders file is selected.
    /// </summary>
    public bool HasOrdersFile => !string.IsNullOrEmpty(OrdersFilePath);

    /// <summary>
    /// Gets whether a reconciliation file is selected.
    /// </summary>
    public bool HasReconciliationFile => !string.IsNullOrEmpty(ReconciliationFilePath);

    /// <summary>
    /// Gets the display name for the orders file.
    /// </summary>
    public string OrdersFileDisplayName => GetDisplayName(OrdersFilePath);

    /// <summary>
    /// Gets the display name for the reconciliation file.
    /// </summary>
    public string ReconciliationFileDisplayName => GetDisplayName(ReconciliationFilePath);

    /// <summary>
    /// Gets or sets the parent TopLevel for file pickers.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Gets the expected columns for an Orders report.
    /// </summary>
    private static readonly HashSet<string> RequiredOrdersColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        "Order ID",
        "Order Date",
        "Item Net Total"
    };

    /// <summary>
    /// Gets the expected columns for a Reconciliation report.
    /// </summary>
    private static readonly HashSet<string> RequiredReconciliationColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        "Transaction Date",
        "Payment Reference ID",
        "Order ID",
        "Payment Amount"
    };

    /// <summary>
    /// Parameterless constructor for XAML designer support.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public AmazonImportDialogViewModel()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AmazonImportDialogViewModel"/> class.
    /// </summary>
    public AmazonImportDialogViewModel(IMediator mediator,
        ILogger<AmazonImportDialogViewModel>? logger = null)
    {
        _mediator = mediator;
        _logger = logger;
    }

    [RelayCommand]
    private async Task BrowseOrdersAsync()
    {
        // Without a TopLevel there is no storage provider to open a picker, so the command does
        // nothing.
        if (TopLevel == null) return;

        var file = await PickCsvFileAsync("Select Amazon Orders Report (Business Analytics CSV)");
        // Null when the user dismisses the picker, which leaves the current selection and messages
        // untouched.
        if (file != null)
        {
            var filePath = file.Path.LocalPath;
            var (isValid, message) = await ValidateOrdersCsvAsync(filePath);

            // The validation flag is set before the path so that, when the path change raises
            // CanImport, the flag already describes the new file.
            OrdersValidationSuccess = isValid;
            OrdersValidationMessage = message;

            if (isValid)
            {
                OrdersFilePath = filePath;
                ErrorMessage = null;
            }
            else
            {
                // A failed pick also drops any previously accepted orders file, which disables
                // import.
                OrdersFilePath = null;
                ErrorMessage = message;
            }
        }
    }

    [RelayCommand]
    private async Task BrowseReconciliationAsync()
    {
        if (TopLevel == null) return;

        var file = await PickCsvFileAsync("Select Amazon Reconciliation Report (optional)");
        if (file != null)
        {
            var filePath = file.Path.LocalPath;
            var (isValid, message) = await ValidateReconciliationCsvAsync(filePath);

            ReconciliationValidationSuccess = isValid;
            ReconciliationValidationMessage = message;

            if (isValid)
            {
                ReconciliationFilePath = filePath;
                // The error is cleared only if the orders file is valid, so an orders validation
                // error stays visible.
                if (OrdersValidationSuccess)
                {
                    ErrorMessage = null;
                }
            }
            else
            {
                // An invalid reconciliation file is dropped and reported, but CanImport does not
                // depend on it, so import of the orders file alone remains possible.
                ReconciliationFilePath = null;
                ErrorMessage = message;
            }
        }
    }

    /// <summary>
    /// Resets the orders selection to its initial state; ErrorMessage is cleared even if it came
    /// from the reconciliation file.
    /// </summary>
    [RelayCommand]
    private void ClearOrdersFile()
    {
        OrdersFilePath = null;
        OrdersValidationSuccess = false;
        OrdersValidationMessage = null;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void ClearReconciliationFile()
    {
        ReconciliationFilePath = null;
        ReconciliationValidationSuccess = false;
        ReconciliationValidationMessage = null;
        // Same rule as in the reconciliation browse: an orders validation error is not hidden by
        // clearing the other file.
        if (OrdersValidationSuccess)
        {
            ErrorMessage = null;
        }
    }

    /// <summary>
    /// The generated ImportCommand takes its enabled state from CanImport, which is re-evaluated
    /// through the NotifyCanExecuteChangedFor attributes on the path and IsImporting fields.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanImport))]
    private async Task ImportAsync(CancellationToken ct = default)
    {
        // Second guard for direct calls, and for the designer instance with no mediator.
        if (_mediator == null || string.IsNullOrEmpty(OrdersFilePath))
        {
            return;
        }

        try
        {
            // Set first so the command is disabled before any await; the finally block re-enables
            // it on every exit path.
            IsImporting = true;
            ErrorMessage = null;
            DateRangeWarning = null;

            // Read file contents
            var ordersContent = await File.ReadAllTextAsync(OrdersFilePath, ct);
            // Stays null when no reconciliation file is chosen.
            string? reconciliationContent = null;

            if (!string.IsNullOrEmpty(ReconciliationFilePath))
            {
                reconciliationContent = await File.ReadAllTextAsync(ReconciliationFilePath, ct);
            }

            // Execute import command
            var command = new ImportAmazonReportsCommand
            {
                OrdersCsvContent = ordersContent,
                ReconciliationCsvContent = reconciliationContent
            };

            // The token reaches both file reads and the send; a cancellation surfaces as an
            // exception and is shown through the catch block like any other failure.
            var result = await _mediator.Send(command, ct);

            // Stored even when the result reports failure.
            ImportResult = result;

            if (result.Success)
            {
                ImportSucceeded = true;
                ResultMessage = BuildResultMessage(result);
                DateRangeWarning = result.DateRangeWarning;

                // Logs combined totals; for example, 3 imported and 2 updated orders are logged as
                // 5 orders.
                _logger?.LogInformation(
                    "Amazon import successful: {Orders} orders, {Charges} charges",
                    result.OrdersImported + result.OrdersUpdated,
                    result.ChargesImported + result.ChargesUpdated);
            }
            else
            {
                // Falls back to a generic text when the result carries no message.
                ErrorMessage = result.ErrorMessage ?? "Import failed.";
            }
        }
        catch (System.Exception exception)
        {
            _logger?.LogError(exception, "Amazon import failed");
            ErrorMessage = $"Import failed: {exception.Message}";
        }
        finally
        {
            IsImporting = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Always reports false, whatever was imported earlier.
        CloseRequested?.Invoke(this, false);
    }

    [RelayCommand]
    private void Close()
    {
        CloseRequested?.Invoke(this, ImportSucceeded);
    }

    /// <summary>
    /// Returns the first picked file, or null when there is no TopLevel or the picker returns
    /// nothing.
    /// </summary>
    private async Task<IStorageFile?> PickCsvFileAsync(string title)
    {
        if (TopLevel == null) return null;

        var storageProvider = TopLevel.StorageProvider;

        // The CSV filter comes first; the all-files entry lets other extensions be picked, which
        // the header check still has to accept.
        var fileTypes = new[]
        {
            new FilePickerFileType("CSV Files")
            {
                Patterns = new[] { "*.csv" },
                MimeTypes = new[] { "text/csv" }
            },
            new FilePickerFileType("All Files")
            {
                Patterns = new[] { "*.*" }
            }
        };

        var options = new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = fileTypes
        };

        var result = await storageProvider.OpenFilePickerAsync(options);
        return result.Count > 0 ? result[0] : null;
    }

    /// <summary>
    /// Only the first line is read, and each required name must appear as a whole header, ignoring
    /// case. For example, "order id,Order Date,Item Net Total,Qty" passes with 4 columns detected,
    /// while a header without Item Net Total fails with 'Item Net Total' listed as missing.
    /// </summary>
    private async Task<(bool IsValid, string Message)> ValidateOrdersCsvAsync(string filePath)
    {
        try
        {
            var firstLine = await ReadFirstLineAsync(filePath);

            // Covers an empty file, where the reader returns null, as well as a blank first line.
            if (string.IsNullOrWhiteSpace(firstLine))
            {
                return (false, "The file appears to be empty.");
            }

            var headers = ParseCsvHeaders(firstLine);

            var missingColumns = RequiredOrdersColumns
                .Where(required => !headers.Any(header => header.Equals(required, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            if (missingColumns.Count > 0)
            {
                var missingNames = string.Join(", ", missingColumns.Select(column => $"'{column}'"));
                return (false, $"Invalid Orders Report: Missing required columns: {missingNames}. Please select the 'Items' report from Amazon Business Analytics.");
            }

            // The count includes extra columns beyond the required ones.
            return (true, $"Valid Orders Report ({headers.Count} columns detected)");
        }
        catch (System.Exception exception)
        {
            // Read errors, such as a locked or deleted file, become an invalid result with the
            // exception text instead of propagating to the command.
            _logger?.LogError(exception, "Error validating orders CSV: {Path}", filePath);
            return (false, $"Error reading file: {exception.Message}");
        }
    }

    /// <summary>
    /// Follows the same steps as ValidateOrdersCsvAsync, using the four reconciliation column
    /// names.
    /// </summary>
    private async Task<(bool IsValid, string Message)> ValidateReconciliationCsvAsync(string filePath)
    {
        try
        {
            var firstLine = await ReadFirstLineAsync(filePath);

            if (string.IsNullOrWhiteSpace(firstLine))
            {
                return (false, "The file appears to be empty.");
            }

            var headers = ParseCsvHeaders(firstLine);

            var missingColumns = RequiredReconciliationColumns
                .Where(required => !headers.Any(header => header.Equals(required, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            if (missingColumns.Count > 0)
            {
                var missingNames = string.Join(", ", missingColumns.Select(column => $"'{column}'"));
                return (false, $"Invalid Reconciliation Report: Missing required columns: {missingNames}. Please select the 'Reconciliation' report from Amazon Business Analytics.");
            }

            return (true, $"Valid Reconciliation Report ({headers.Count} columns detected)");
        }
        catch (System.Exception exception)
        {
            _logger?.LogError(exception, "Error validating reconciliation CSV: {Path}", filePath);
            return (false, $"Error reading file: {exception.Message}");
        }
    }

    /// <summary>
    /// The reader is disposed after one line; its default encoding detection consumes a leading
    /// byte-order mark, so it does not stick to the first header name.
    /// </summary>
    private static async Task<string?> ReadFirstLineAsync(string filePath)
    {
        using var reader = new StreamReader(filePath);
        return await reader.ReadLineAsync();
    }

    /// <summary>
    /// Splits on commas outside quotes, dropping the quote characters and trimming each field. For
    /// example, "Order ID","Amount, Net",X gives three headers: Order ID, then Amount, Net, then X.
    /// A doubled quote toggles twice and so disappears, and A,,B yields an empty middle header.
    /// </summary>
    private static List<string> ParseCsvHeaders(string headerLine)
    {
        // Simple CSV parsing - handles quoted fields
        var headers = new List<string>();
        var inQuotes = false;
        var currentField = new System.Text.StringBuilder();

        foreach (var ch in headerLine)
        {
            if (ch == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (ch == ',' && !inQuotes)
            {
                headers.Add(currentField.ToString().Trim());
                currentField.Clear();
            }
            else
            {
                currentField.Append(ch);
            }
        }

        // Add the last field
        if (currentField.Length > 0)
        {
            // A trailing comma leaves an empty builder, so A,B, gives two headers, but a final
            // field of spaces is kept as an empty string.
            headers.Add(currentField.ToString().Trim());
        }

        return headers;
    }

    /// <summary>
    /// Shows only the file name, with a placeholder when no path is set.
    /// </summary>
    private static string GetDisplayName(string? path)
    {
        return string.IsNullOrEmpty(path)
            ? "(no file selected)"
            : System.IO.Path.GetFileName(path);
    }

    /// <summary>
    /// Adds a phrase only for counts above zero, in a fixed order. For example, 2 imported orders
    /// and 1 updated charge give "Import complete: 2 new orders, 1 charges updated.", while all
    /// zeros give "No changes made."
    /// </summary>
    private static string BuildResultMessage(ImportAmazonReportsResult result)
    {
        var parts = new List<string>();

        if (result.OrdersImported > 0)
        {
            parts.Add($"{result.OrdersImported} new orders");
        }

        if (result.OrdersUpdated > 0)
        {
            parts.Add($"{result.OrdersUpdated} orders updated");
        }

        if (result.OrdersSkipped > 0)
        {
            parts.Add($"{result.OrdersSkipped} orders unchanged");
        }

        if (result.ChargesImported > 0)
        {
            parts.Add($"{result.ChargesImported} new charges");
        }

        if (result.ChargesUpdated > 0)
        {
            parts.Add($"{result.ChargesUpdated} charges updated");
        }

        if (result.ChargeOrderLinksCreated > 0)
        {
            parts.Add($"{result.ChargeOrderLinksCreated} charge-order links");
        }

        return parts.Count == 0
            ? "No changes made."
            : $"Import complete: {string.Join(", ", parts)}.";
    }
}
