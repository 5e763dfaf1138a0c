/*
 * Runs the last step of a file import. It sends the selected preview rows, with each row's edits,
 * through the mediator as one import command, then shows the result as a phase, counters and a
 * status line that bound views observe. StartImportAsync must run first, since it stores the
 * target account, file details, sign option and a fresh cancellation source that
 * ExecuteImportAsync and CancelImport rely on. Progress moves through fixed milestones and does
 * not track individual rows. Reset returns every counter and the phase to their starting values
 * for another run. DuplicateInfo holds one existing transaction's fields plus formatted strings
 * for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for the import progress step.
/// Step 3 of the import wizard - shows progress and completion.
/// </summary>
public partial class ImportProgressViewModel : ViewModelBase
{
    /// <summary>
    /// Null only when the parameterless preview constructor is used; ExecuteImportAsync then ends
    /// the run in the Error phase instead of importing.
    /// </summary>
    private readonly IMediator? _mediator;
    /// <summary>
    /// Replaced on each StartImportAsync call and disposed in Reset; CancelImport cancels whichever
    /// source is current.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Each assignment also raises change notifications for the four phase flags and PhaseText, so
    /// bindings to those read-only properties refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsImporting))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    [NotifyPropertyChangedFor(nameof(IsCancelled))]
    [NotifyPropertyChangedFor(nameof(HasError))]
    [NotifyPropertyChangedFor(nameof(PhaseText))]
    private ImportPhase _phase;

    /// <summary>
    /// Set only to fixed milestones (5, 10, 20, 30, 40, 85, 90, 100) as ExecuteImportAsync passes
    /// each stage, not once per row.
    /// </summary>
    [ObservableProperty]
    private int _progressPercentage;

    // === Statistics ===

    [ObservableProperty]
    private int _currentTransaction;

    [ObservableProperty]
    private int _totalTransactions;

    [ObservableProperty]
    private int _importedCount;

    [ObservableProperty]
    private int _skippedDuplicatesCount;

    [ObservableProperty]
    private int _autoCategorizedCount;

    [ObservableProperty]
    private decimal _finalBalance;

    /// <summary>
    /// Also notifies PhaseText because in the Importing phase PhaseText returns this message.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhaseText))]
    private string _statusMessage = string.Empty;

    // === Computed Properties ===

    public bool IsImporting => Phase == ImportPhase.Importing;
    public bool IsComplete => Phase == ImportPhase.Complete;
    public bool IsCancelled => Phase == ImportPhase.Cancelled;
    public bool HasError => Phase == ImportPhase.Error;

    /// <summary>
    /// While importing, the live StatusMessage is shown; a change to either Phase or StatusMessage
    /// raises a PhaseText change.
    /// </summary>
    public string PhaseText => Phase switch
    {
        ImportPhase.NotStarted => "Preparing import...",
        ImportPhase.Importing => StatusMessage,
        ImportPhase.Complete => "Import Complete!",
        ImportPhase.Cancelled => "Import Cancelled",
        ImportPhase.Error => "Import Failed",
        _ => "Unknown"
    };

    // === Account Info ===

    public ImportAccountOption? TargetAccount { get; private set; }
    public ImportFileInfo? FileInfo { get; private set; }
    /// <summary>
    /// Set from outside before the import; when present, it rewrites the import options so the file
    /// is parsed with the preview's column mapping.
    /// </summary>
    public FieldMappingResult? MappingResult { get; set; }

    // === Events ===

    public Action? OnViewTransactions { get; set; }
    public Action? OnImportAnother { get; set; }
    public Action? OnClose { get; set; }
    /// <summary>
    /// Stored by StartImportAsync and copied into the import options as FlipSigns.
    /// </summary>
    private bool _flipSigns;

    public ImportProgressViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    // === Parameterless constructor for XAML preview ===

    public ImportProgressViewModel()
    {
        _mediator = null;
    }

    /// <summary>
    /// Starts the import process.
    /// </summary>
    public async Task StartImportAsync(
        IReadOnlyList<ImportPreviewRowViewModel> transactions,
        ImportAccountOption targetAccount,
        ImportFileInfo fileInfo,
        bool flipSigns = false)
    {
        // These must be set before ExecuteImportAsync runs, because it refuses to import when
        // either is null.
        TargetAccount = targetAccount;
        FileInfo = fileInfo;
        _flipSigns = flipSigns;
        // Example: 10 preview rows with 7 selected give a total of 7 and an initial skipped count
        // of 3; the skipped count is later replaced by the handler's own figure.
        TotalTransactions = transactions.Count(t => t.IsSelected);
        CurrentTransaction = 0;
        ImportedCount = 0;
        SkippedDuplicatesCount = transactions.Count(t => !t.IsSelected);
        AutoCategorizedCount = 0;
        ProgressPercentage = 0;
        Phase = ImportPhase.Importing;
        StatusMessage = "Starting import...";

        ClearError();

        // Each run gets its own source, so a cancellation from an earlier run does not carry over.
        _cancellationTokenSource = new CancellationTokenSource();

        // Allow the UI to update before starting heavy operations
        await Task.Yield();

        // Cancellation and any exception that ExecuteImportAsync does not handle itself end up
        // here. An example is a duplicate row number in the overrides dictionary.
        try
        {
            await ExecuteImportAsync(transactions, _cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            // Reached when a mediator call observes the token cancelled by CancelImport.
            Phase = ImportPhase.Cancelled;
            StatusMessage = "Import was cancelled.";
        }
        catch (Exception ex)
        {
            // The message is stored both as the error and in the status line.
            Phase = ImportPhase.Error;
            SetError(ex.Message);
            StatusMessage = $"Import failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Backwards-compatible overload without flipSigns.
    /// </summary>
    public Task StartImportAsync(
        IReadOnlyList<ImportPreviewRowViewModel> transactions,
        ImportAccountOption targetAccount)
    {
        // Passes whatever FileInfo an earlier call stored; if there is none, the null check in
        // ExecuteImportAsync stops the run in the Error phase.
        return StartImportAsync(transactions, targetAccount, FileInfo!, false);
    }

    private async Task ExecuteImportAsync(
        IReadOnlyList<ImportPreviewRowViewModel> transactions,
        CancellationToken cancellationToken)
    {
        // Guards all three dependencies before the file is opened or any command is sent.
        if (_mediator == null || FileInfo == null || TargetAccount == null)
        {
            SetError("Missing required information for import.");
            Phase = ImportPhase.Error;
            return;
        }

        StatusMessage = "Preparing import...";
        ProgressPercentage = 5;

        try
        {
            // Get the selected transaction row numbers
            StatusMessage = "Validating selected transactions...";
            ProgressPercentage = 10;
            await Task.Yield();

            // Only selected rows go to the handler, which is given their row numbers rather than
            // the row objects.
            var selectedRows = transactions
                .Where(t => t.IsSelected)
                .Select(t => t.RowNumber)
                .ToList();

            // Even with rows in the preview, deselecting all of them ends here with an error and
            // no import.
            if (selectedRows.Count == 0)
            {
                SetError("No transactions selected for import.");
                Phase = ImportPhase.Error;
                return;
            }

            // Build category overrides dictionary
            StatusMessage = "Preparing transaction data...";
            ProgressPercentage = 20;
            await Task.Yield();

            // Keyed by row number, so the handler can apply each row's edited category, date,
            // amount, payee text and new-category suggestion. ToDictionary throws if two selected
            // rows share a number.
            var categoryOverrides = transactions
                .Where(t => t.IsSelected)
                .ToDictionary(
                    t => t.RowNumber,
                    t => new CategoryOverrideDto(
                        CategoryId: t.CategoryId,
                        CategoryName: t.Category,
                        IsNewCategory: t.IsNewCategorySuggestion,
                        ParentCategoryName: t.SuggestedParentCategoryName,
                        CorrectedDate: DateOnly.FromDateTime(t.Date),
                        CorrectedAmount: t.Amount,
                        FriendlyName: t.FriendlyName,
                        RawPayee: t.RawPayee,
                        EditedDescription: t.Payee
                    ));

            // Create import command
            StatusMessage = "Opening import file...";
            ProgressPercentage = 30;
            await Task.Yield();

            // Disposed when the try block ends, so the file stays open through the mediator calls
            // below.
            await using var stream = File.OpenRead(FileInfo.FilePath);

            // Duplicates are always detected and skipped, and auto-categorizing is always on; only
            // the sign flip comes from the caller.
            var options = new ImportOptionsDto
            {
                DetectDuplicates = true,
                AutoCategorize = true,
                DuplicateHandling = DuplicateHandling.Skip,
                FlipSigns = _flipSigns
            };
            // A CSV file is read with the same columns the preview used.
            if (MappingResult != null) options = MappingResult.ApplyTo(options);

            // FileName is given the full path, not just the file name.
            var command = new ExecuteImportCommand(
                FileStream: stream,
                FileName: FileInfo.FilePath,
                AccountId: TargetAccount.Id,
                Options: options,
                SelectedRows: selectedRows,
                CategoryOverrides: categoryOverrides,
                AccountNumberFromFile: FileInfo.AccountInFile
            );

            // Execute import
            StatusMessage = "Saving transactions to database...";
            ProgressPercentage = 40;
            await Task.Yield();

            // Only the mediator calls receive the token, so cancellation takes effect while the
            // command or the account query runs, not during the yields.
            var result = await _mediator.Send(command, cancellationToken);

            // Update progress
            StatusMessage = "Finalizing import...";
            ProgressPercentage = 85;
            await Task.Yield();

            // Read actual counts from the import result
            StatusMessage = "Calculating statistics...";
            ProgressPercentage = 90;
            await Task.Yield();

            // Counts from the handler replace the estimates set by StartImportAsync.
            ImportedCount = result.ImportedCount;
            SkippedDuplicatesCount = result.SkippedCount;

            // Calculate auto-categorized from import result
            // Count transactions that were successfully imported (not skipped)
            AutoCategorizedCount = result.ImportedCount;

            // Count how many items had AI suggestions as an estimate of auto-categorized
            AutoCategorizedCount = transactions.Count(t => t.IsSelected && t.HasAISuggestion);

            // The final balance is read back from the account, as the account step read it, so
            // rows the handler skipped or did not save add nothing.
            var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false), cancellationToken);
            // If the account is missing from the returned list, the balance known at the account
            // step is shown instead.
            FinalBalance = accounts.FirstOrDefault(a => a.Id == TargetAccount.Id)?.CurrentBalance ?? TargetAccount.Balance;

            StatusMessage = "Complete!";
            ProgressPercentage = 100;

            // Counters and the balance are filled in either way; only the phase and messages
            // differ.
            if (result.Success)
            {
                Phase = ImportPhase.Complete;
                StatusMessage = $"Import completed successfully! {ImportedCount} transactions imported.";
            }
            else
            {
                Phase = ImportPhase.Error;
                // Only the first three error messages are shown. With five errors, the error text
                // lists three while the status reports result.ErrorCount.
                var errorMessages = string.Join("; ", result.Errors.Select(e => e.Message).Take(3));
                SetError("Import completed with errors: " + errorMessages);
                StatusMessage = $"Import completed with {result.ErrorCount} errors.";
            }
        }
        catch (FileNotFoundException)
        {
            // This catch must stay before the IOException catch, since FileNotFoundException
            // derives from IOException and would otherwise be caught there.
            SetError("The import file could not be found. It may have been moved or deleted.");
            Phase = ImportPhase.Error;
        }
        catch (IOException ex)
        {
            SetError($"Could not read the import file: {ex.Message}");
            Phase = ImportPhase.Error;
        }
    }

    [RelayCommand]
    private void CancelImport()
    {
        // Safe to call before any run, because the null-conditional skips a missing source.
        _cancellationTokenSource?.Cancel();
    }

    [RelayCommand]
    private void ViewTransactions()
    {
        OnViewTransactions?.Invoke();
    }

    [RelayCommand]
    private void ImportAnother()
    {
        OnImportAnother?.Invoke();
    }

    [RelayCommand]
    private void CloseWizard()
    {
        OnClose?.Invoke();
    }

    /// <summary>
    /// Reset the step for a new import.
    /// </summary>
    public void Reset()
    {
        // Also clears the error and releases the cancellation source, so the next StartImportAsync
        // begins from a clean state.
        Phase = ImportPhase.NotStarted;
        ProgressPercentage = 0;
        CurrentTransaction = 0;
        TotalTransactions = 0;
        ImportedCount = 0;
        SkippedDuplicatesCount = 0;
        AutoCategorizedCount = 0;
        FinalBalance = 0;
        StatusMessage = string.Empty;
        ClearError();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }
}

/// <summary>
/// Information about a duplicate transaction for display.
/// </summary>
public class DuplicateInfo
{
    /// <summary>
    /// Identifies the already-stored transaction that an incoming row matched.
    /// </summary>
    public Guid ExistingTransactionId { get; init; }
    public DateTime ExistingDate { get; init; }
    public string ExistingPayee { get; init; } = string.Empty;
    public decimal ExistingAmount { get; init; }
    /// <summary>When the matching existing transaction was imported (null for manually-entered).</summary>
    public DateTime? ImportedOn { get; init; }
    /// <summary>
    /// Free-text explanation of why the rows were judged duplicates; may be null.
    /// </summary>
    public string? DuplicateReason { get; init; }

    // === Computed Display Properties ===

    public string ExistingDateDisplay => ExistingDate.ToString("MM/dd/yy");
    /// <summary>
    /// The "$" is copied literally, and grouping and decimal separators follow the current culture.
    /// For example, 1234.5 shows as $1,234.50 and -12.3 as -$12.30.
    /// </summary>
    public string ExistingAmountDisplay => ExistingAmount.ToString("$#,##0.00");
    /// <summary>Shorter date for the side-by-side compare view.</summary>
    public string ImportedOnDisplay => ImportedOn?.ToString("MMM d, yyyy") ?? "Unknown";
}
