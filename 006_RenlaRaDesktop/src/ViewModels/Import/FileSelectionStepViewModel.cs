/*
 * Drives the file-selection step of an import: a file picked through the Avalonia storage provider
 * or dropped on the view is mapped to a format by its extension and parsed with the first injected
 * parser that accepts that extension, yielding a count of valid dated transactions, a date range
 * and checked balances. For PDFs it also caches the raw bytes, asks the renderer service for a
 * fingerprint and sends a MediatR query for matching templates, keeping the best match for the
 * template editor. The resulting ImportFileInfo becomes SelectedFile, whose change notifications
 * drive CanProceed, IsPdfWithNoTransactions, ShowHelpParseButton and the editor command, and it is
 * then handed to OnFileSelected. The cached PDF bytes and detected-template fields are rewritten
 * by every parse. UpdateParseResults and ReParseAsync let the owner replace those figures after
 * another parse of the same file.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Desktop.Converters;
using System.Collections.ObjectModel;
using System.IO;

namespace RenlaRa.Desktop.ViewModels.Import;

public partial class FileSelectionStepViewModel : ViewModelBase
{
    /// <summary>
    /// Parsers are tried in enumeration order and the first whose CanParse accepts the lowercased
    /// extension wins, so registration order decides between parsers claiming the same extension.
    /// </summary>
    private readonly IEnumerable<IFileParser> _parsers;
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null, fingerprinting and template lookup are skipped and PDFs go straight to
    /// the parser.
    /// </summary>
    private readonly Desktop.Services.IPdfRendererService? _pdfRendererService;
    /// <summary>
    /// Optional; when null, IsPdfTemplatesEnabled is false, so the help-parse button never shows.
    /// </summary>
    private readonly IChatAISettingsProvider? _settingsProvider;
    /// <summary>
    /// Raw bytes of the most recently parsed PDF; set to null for other formats and by ClearFile,
    /// and required for the template editor to open.
    /// </summary>
    private byte[]? _pdfBytes;
    private string? _detectedFingerprint;
    /// <summary>
    /// Best template found by fingerprint; its BankName is preferred over the parsed institution
    /// name when the editor is opened.
    /// </summary>
    private RenlaRa.Application.Import.Templates.DTOs.BankStatementTemplateDto? _detectedTemplate;

    /// <summary>
    /// Several computed properties and the editor command depend on this field, so each is listed
    /// here to be re-notified whenever a new file object is assigned.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFileSelected))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyPropertyChangedFor(nameof(ShowHelpParseButton))]
    [NotifyPropertyChangedFor(nameof(IsPdfWithNoTransactions))]
    [NotifyCanExecuteChangedFor(nameof(OpenTemplateEditorCommand))]
    private ImportFileInfo? _selectedFile;

    [ObservableProperty]
    private bool _isProcessing;

    [ObservableProperty]
    private string? _processingStatus;

    [ObservableProperty]
    private string _loadingStatus = "Analyzing file structure...";

    /// <summary>
    /// Re-evaluating the command's CanExecute whenever this changes disables the editor button
    /// while it is being opened.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenTemplateEditorCommand))]
    private bool _isOpeningTemplateEditor;

    public ObservableCollection<RecentImport> RecentImports { get; } = [];

    public bool HasFileSelected => SelectedFile is not null;

    /// <summary>
    /// The null-forgiving access is reached only when HasFileSelected is true, because &amp;&amp;
    /// short-circuits.
    /// </summary>
    public bool CanProceed => HasFileSelected && SelectedFile!.TransactionCount > 0;

    /// <summary>
    /// With no selection the null-conditional comparison is false, so the second operand is never
    /// evaluated.
    /// </summary>
    public bool IsPdfWithNoTransactions =>
        SelectedFile?.Format == ImportFileFormat.PDF && SelectedFile.TransactionCount == 0;

    /// <summary>
    /// Gets whether PDF templates are enabled in the settings.
    /// </summary>
    public bool IsPdfTemplatesEnabled => _settingsProvider?.IsPdfTemplatesEnabled ?? false;

    /// <summary>
    /// Gets whether the "Not Printing Correctly? Help Us Parse This Document" button should be shown.
    /// Shown when: Setting enabled AND (PDF with 0 transactions OR PDF with <70% confidence).
    /// </summary>
    public bool ShowHelpParseButton
    {
        get
        {
            // Check if setting is enabled
            if (!IsPdfTemplatesEnabled)
                return false;

            // PDF with 0 transactions - always show
            if (IsPdfWithNoTransactions)
                return true;

            // PDF with transactions but low confidence
            if (SelectedFile?.Format == ImportFileFormat.PDF)
            {
                // A missing Metadata or ParseConfidence counts as full confidence 1.0, hiding the
                // button; a confidence of 0.65 shows it, while exactly 0.70 does not because the
                // test is strict.
                var confidence = SelectedFile.Metadata?.ParseConfidence ?? 1.0m;
                return confidence < 0.7m;
            }

            return false;
        }
    }

    [ObservableProperty]
    private bool _hasDetectedTemplate;

    [ObservableProperty]
    private string? _detectedTemplateName;

    /// <summary>
    /// Callback to open template editor in wizard mode.
    /// Called with (pdfBytes, detectedBankName) when user clicks "Template Editor".
    /// </summary>
    public Action<byte[], string?>? OnOpenTemplateEditor { get; set; }

    /// <summary>
    /// Gets the PDF bytes for template editor.
    /// </summary>
    public byte[]? PdfBytes => _pdfBytes;

    /// <summary>
    /// Callback invoked when a file is selected.
    /// </summary>
    public Action<ImportFileInfo>? OnFileSelected { get; set; }

    /// <summary>
    /// The parent window used for StorageProvider access. Set by the view.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// The two optional services may be left null; template detection and the help-parse button
    /// then stay off.
    /// </summary>
    public FileSelectionStepViewModel(
        IEnumerable<IFileParser> parsers,
        IMediator mediator,
        Desktop.Services.IPdfRendererService? pdfRendererService = null,
        IChatAISettingsProvider? settingsProvider = null)
    {
        _parsers = parsers;
        _mediator = mediator;
        _pdfRendererService = pdfRendererService;
        _settingsProvider = settingsProvider;
        LoadRecentImports();
    }

    /// <summary>
    /// No parsers are registered here, so every file parsed through this instance ends with
    /// TransactionCount 0; the null renderer also skips template detection.
    /// </summary>
    public FileSelectionStepViewModel()
    {
        _parsers = Array.Empty<IFileParser>();
        _mediator = null!;
        _pdfRendererService = null;
        LoadRecentImports();
    }

    // --- Recent Imports ---

    private void LoadRecentImports()
    {
    }


    [RelayCommand]
    private async Task BrowseAsync()
    {
        // Without a TopLevel set by the view there is no storage provider, so the command does
        // nothing.
        if (TopLevel is null)
            return;

        var storageProvider = TopLevel.StorageProvider;
        var fileTypes = new[]
        {
            new FilePickerFileType("Financial Files")
            {
                // Filters only narrow what the dialog lists; a file chosen under "All Files" is
                // still rejected later by DetectFormat.
                Patterns = ["*.ofx", "*.qfx", "*.qbo", "*.qif", "*.csv", "*.pdf", "*.xlsx", "*.xls"],
                MimeTypes = ["application/x-ofx", "text/csv", "application/pdf", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.ms-excel"]
            },
            new FilePickerFileType("QuickBooks Journal (Excel)")
            {
                Patterns = ["*.xlsx", "*.xls"],
                MimeTypes = ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.ms-excel"]
            },
            new FilePickerFileType("Bank Statement (PDF)")
            {
                Patterns = ["*.pdf"],
                MimeTypes = ["application/pdf"]
            },
            new FilePickerFileType("OFX/QFX/QBO Files")
            {
                Patterns = ["*.ofx", "*.qfx", "*.qbo"]
            },
            new FilePickerFileType("QIF Files")
            {
                Patterns = ["*.qif"]
            },
            new FilePickerFileType("CSV Files")
            {
                Patterns = ["*.csv"],
                MimeTypes = ["text/csv"]
            },
            new FilePickerFileType("All Files")
            {
                Patterns = ["*.*"]
            }
        };

        // With AllowMultiple off, at most one file comes back, and a cancelled dialog returns an
        // empty list, which leaves the current selection untouched.
        var result = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select File to Import",
            AllowMultiple = false,
            FileTypeFilter = fileTypes
        });

        if (result.Count > 0 && result[0] is { } file)
        {
            // LocalPath turns the picker's file URI into a filesystem path for FileInfo and
            // File.OpenRead.
            await ProcessFileAsync(file.Path.LocalPath);
        }
    }

    /// <summary>
    /// A dropped file takes the same path as a browsed one, so validation and parsing are
    /// identical.
    /// </summary>
    [RelayCommand]
    private async Task FileDroppedAsync(string filePath)
    {
        await ProcessFileAsync(filePath);
    }

    /// <summary>
    /// Steps run in a fixed order: show the loading state, yield so the spinner paints, check
    /// existence, detect the format, parse, then assign SelectedFile and notify. Early returns for
    /// a missing or unsupported file leave the previous SelectedFile in place.
    /// </summary>
    private async Task ProcessFileAsync(string filePath)
    {
        IsLoading = true;
        LoadingStatus = "Analyzing file structure...";
        ClearError();

        // Yield to let UI render spinner
        await Task.Yield();

        try
        {
            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                SetError("File not found.");
                return;
            }

            // The format comes from the extension alone; file contents are not inspected here.
            var format = DetectFormat(filePath);
            if (format == ImportFileFormat.Unknown)
            {
                SetError("Unsupported file format. Please select an OFX, QFX, QBO, QIF, CSV, PDF, or Excel file.");
                return;
            }

            // Update status for PDF (AI parsing will take longer)
            if (format == ImportFileFormat.PDF)
            {
                // The yield after the status change gives the UI a chance to show the longer PDF
                // message before the slow parse begins.
                LoadingStatus = "Reading PDF... this may take up to a minute";
                await Task.Yield();
            }

            // Parse file to get transaction count and metadata
            var importFile = await ParseFileAsync(filePath, format);
            // Assigning SelectedFile raises the dependent notifications first; the owner callback
            // then sees the same object.
            SelectedFile = importFile;
            OnFileSelected?.Invoke(importFile);
        }
        catch (Exception ex)
        {
            // Any exception from parsing, including reading the PDF bytes outside the parser's own
            // try, ends up here as an error message.
            SetError($"Error reading file: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // Restoring the default text means the next run starts from the same status regardless
            // of how this one ended.
            LoadingStatus = "Analyzing file structure...";
        }
    }

    /// <summary>
    /// Lowercasing makes the match case-insensitive: "Statement.PDF" gives ".pdf" and maps to PDF,
    /// while a name without an extension gives "" and maps to Unknown.
    /// </summary>
    private static ImportFileFormat DetectFormat(string filePath)
    {
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        return extension switch
        {
            ".ofx" => ImportFileFormat.OFX,
            ".qfx" => ImportFileFormat.QFX,
            ".qbo" => ImportFileFormat.QBO,
            ".qif" => ImportFileFormat.QIF,
            ".csv" => ImportFileFormat.CSV,
            ".pdf" => ImportFileFormat.PDF,
            ".xls" or ".xlsx" => ImportFileFormat.Excel,
            _ => ImportFileFormat.Unknown
        };
    }

    /// <summary>
    /// Works in two phases: optional template detection for PDFs, then metadata and transaction
    /// extraction by the chosen parser. Parser failures are caught here and reported as a zero
    /// count, so a returned object always exists unless reading the PDF bytes throws.
    /// </summary>
    private async Task<ImportFileInfo> ParseFileAsync(string filePath, ImportFileFormat format)
    {
        var fileInfo = new FileInfo(filePath);
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        var importFile = new ImportFileInfo
        {
            FilePath = filePath,
            FileName = fileInfo.Name,
            FileSize = fileInfo.Length,
            Format = format
        };

        // For PDF files, cache the bytes for potential template editor use
        if (format == ImportFileFormat.PDF)
        {
            // The whole PDF is read into memory first, because both the fingerprint call and the
            // template editor need the bytes.
            _pdfBytes = await File.ReadAllBytesAsync(filePath);
            // Compute fingerprint for template lookup
            _detectedFingerprint = null;
            // Cleared before the lookup so a failed or empty lookup cannot leave the previous
            // file's template attached to this one.
            _detectedTemplate = null;
            HasDetectedTemplate = false;
            DetectedTemplateName = null;

            // Both services are needed; the parameterless constructor leaves them null, which
            // lands in the Debug branch.
            if (_pdfRendererService is not null && _mediator is not null)
            {
                try
                {
                    LoadingStatus = "Checking for saved template...";
                    await Task.Yield();

                    Serilog.Log.Information("[FileSelection] Checking for template by fingerprint...");
                    var fingerprint = await _pdfRendererService.GetFingerprintAsync(_pdfBytes);
                    _detectedFingerprint = fingerprint;
                    Serilog.Log.Information("[FileSelection] PDF fingerprint: {Fingerprint}", _detectedFingerprint ?? "(null)");

                    // A null or empty fingerprint skips the query entirely rather than searching
                    // with an empty key.
                    if (!string.IsNullOrEmpty(_detectedFingerprint))
                    {
                        // Example ranking: a Draft at 95% success and a Published at 60% give
                        // Published, because status is compared before success rate; two Published
                        // templates are then separated by SuccessRate, and any unlisted status
                        // ranks lowest at 0.
                        var templates = await _mediator.Send(
                            new Application.Import.Templates.Queries.GetTemplateByFingerprintQuery(_detectedFingerprint));

                        Serilog.Log.Information("[FileSelection] Found {Count} templates matching fingerprint", templates.Count());

                        // Pick best template: most trusted status (Published > Approved/Testing > Draft > Deprecated), then highest success rate
                        var bestTemplate = templates
                            .OrderByDescending(t => t.Status switch
                            {
                                Domain.Import.TemplateStatus.Published => 4,
                                Domain.Import.TemplateStatus.Approved or Domain.Import.TemplateStatus.Testing => 3,
                                Domain.Import.TemplateStatus.Draft => 2,
                                Domain.Import.TemplateStatus.Deprecated => 1,
                                _ => 0
                            })
                            .ThenByDescending(t => t.SuccessRate)
                            .FirstOrDefault();

                        // FirstOrDefault yields null only when the query returned no templates.
                        if (bestTemplate is not null)
                        {
                            _detectedTemplate = bestTemplate;
                            HasDetectedTemplate = true;
                            DetectedTemplateName = bestTemplate.BankName;
                            // ProcessingStatus carries the detected bank name to the view
                            // alongside DetectedTemplateName.
                            ProcessingStatus = $"Template detected: {bestTemplate.BankName}";
                            Serilog.Log.Information("[FileSelection] Best matching template: {TemplateName} (Status={Status}, SuccessRate={SuccessRate}%)",
                                bestTemplate.BankName, bestTemplate.Status, bestTemplate.SuccessRate);
                        }
                        else
                        {
                            Serilog.Log.Information("[FileSelection] No template selected (templates list may be empty or filtered out)");
                        }
                    }
                    else
                    {
                        Serilog.Log.Warning("[FileSelection] Failed to compute fingerprint - pdfRendererService returned null/empty");
                    }
                }
                catch (Exception ex)
                {
                    // If the query throws after the fingerprint was computed, _detectedFingerprint
                    // stays set while the template fields remain cleared.
                    Serilog.Log.Warning(ex, "[FileSelection] Template detection failed with exception");
                    // Template detection is optional - continue without it
                }
            }
            else
            {
                Serilog.Log.Debug("[FileSelection] Skipping template detection - pdfRendererService={HasRenderer}, mediator={HasMediator}",
                    _pdfRendererService != null, _mediator != null);
            }
        }
        else
        {
            // Non-PDF files clear every PDF-only field, so the editor command cannot open bytes
            // from an earlier PDF.
            _pdfBytes = null;
            _detectedFingerprint = null;
            _detectedTemplate = null;
            HasDetectedTemplate = false;
            DetectedTemplateName = null;
        }

        // Find appropriate parser
        var parser = _parsers.FirstOrDefault(p => p.CanParse(extension));
        // With no matching parser the file is returned with no metadata and a zero count, so
        // CanProceed is false.
        if (parser is null)
        {
            importFile.TransactionCount = 0;
            return importFile;
        }

        try
        {
            // Update status for PDF
            if (format == ImportFileFormat.PDF)
            {
                LoadingStatus = "Extracting statement metadata...";
                await Task.Yield();
            }

            // Extract metadata
            Application.Import.DTOs.ParsedFileMetadata metadata;
            // Metadata and transactions each get their own freshly opened stream, so each parser
            // call reads from the start of the file.
            await using (var metadataStream = File.OpenRead(filePath))
            {
                metadata = await parser.ExtractMetadataAsync(metadataStream);
            }

            // Update status for PDF transaction extraction
            if (format == ImportFileFormat.PDF)
            {
                LoadingStatus = "Extracting transactions (AI processing)...";
                await Task.Yield();
            }

            // Parse transactions
            await using var stream = File.OpenRead(filePath);
            // Duplicate detection and auto-categorisation are turned off because this step only
            // counts transactions and summarises the file.
            var options = new Application.Import.DTOs.ImportOptionsDto
            {
                DetectDuplicates = false,
                AutoCategorize = false
            };

            var parseResult = await parser.ParseAsync(stream, options);
            // Only valid rows that carry a date are counted; invalid rows stay in parseResult so
            // their error message can be shown below.
            var transactions = parseResult.Where(t => t.IsValid && t.Date.HasValue).ToList();

            // Calculate Calculated Ending Balance & Validate
            var totalNetChange = transactions.Sum(t => t.Amount ?? 0m);

            // Balances are checked only when the statement reports an ending balance. Example:
            // ending 1,000.00 with no beginning and a net change of -250.00 infers a beginning of
            // 1,250.00 and passes; beginning 500.00, change +120.50 and ending 620.00 gives
            // 620.50, a 0.50 variance, and fails with a warning.
            if (metadata.EndingBalance.HasValue)
            {
                if (!metadata.BeginningBalance.HasValue)
                {
                    // Inference: Beginning = Ending - Change
                    metadata = metadata with { BeginningBalance = metadata.EndingBalance.Value - totalNetChange };
                }

                // BeginningBalance is set by this point, either from the file or by the inference
                // above.
                var calculatedEnding = metadata.BeginningBalance.GetValueOrDefault() + totalNetChange;

                // Tolerance for float/rounding (e.g. 1 cent)
                var variance = Math.Abs(calculatedEnding - metadata.EndingBalance.Value);
                // The variance must be strictly below one cent; a difference of exactly 0.01
                // fails.
                var isValid = variance < 0.01m;

                metadata = metadata with
                {
                    CalculatedEndingBalance = calculatedEnding,
                    BalanceValidationPassed = isValid,
                    ValidationWarning = isValid ? null :
                        $"Balance Mismatch: Bank reports {metadata.EndingBalance:C2} but transactions result in {calculatedEnding:C2}."
                };
            }

            importFile.Metadata = metadata;
            // A full AccountId is preferred; otherwise the last four digits are used, which may
            // themselves be null.
            importFile.AccountInFile = !string.IsNullOrEmpty(metadata.AccountId)
                ? metadata.AccountId
                : metadata.AccountLast4;
            importFile.DetectedAccountType = metadata.AccountType;

            importFile.TransactionCount = transactions.Count;
            // A parser that read no rows reports why in an invalid entry (a PDF whose reading
            // failed); that reason is shown rather than a bare count of 0.
            if (transactions.Count == 0 && parseResult.FirstOrDefault(t => !t.IsValid)?.ErrorMessage is { Length: > 0 } reason)
                SetError(reason);

            // Dates come only from counted transactions. Example: rows dated 3 March and 28 March
            // give a StartDate and EndDate at midnight on those days.
            if (transactions.Count > 0)
            {
                var dates = transactions.Select(t => t.Date!.Value).ToList();
                importFile.StartDate = dates.Min().ToDateTime(TimeOnly.MinValue);
                importFile.EndDate = dates.Max().ToDateTime(TimeOnly.MinValue);
            }
        }
        catch (Exception ex)
        {
            // A parser exception zeroes the count; Metadata stays unset if the failure came before
            // it was assigned.
            importFile.TransactionCount = 0;
            SetError($"Failed to parse file: {ex.Message}");
        }

        return importFile;
    }

    /// <summary>
    /// Example: 10 negative and 3 non-negative amounts give 10 &gt; 9, so "Credit Card". Otherwise
    /// PAYMENT rows with no DIRECTDEP rows and more expenses than income also give "Credit Card";
    /// everything else is "Checking". Rows with a null Amount count as neither expense nor income.
    /// </summary>
    private static string DetermineAccountType(ImportFileFormat format, List<Application.Import.DTOs.ParsedTransaction> transactions)
    {
        var expenseCount = transactions.Count(t => t.Amount < 0);
        var incomeCount = transactions.Count(t => t.Amount >= 0);

        if (expenseCount > incomeCount * 3)
            return "Credit Card";

        var hasPayments = transactions.Any(t => t.TransactionType?.Equals("PAYMENT", StringComparison.OrdinalIgnoreCase) == true);
        var hasDeposits = transactions.Any(t => t.TransactionType?.Equals("DIRECTDEP", StringComparison.OrdinalIgnoreCase) == true);

        if (hasPayments && !hasDeposits && expenseCount > incomeCount)
            return "Credit Card";

        if (hasDeposits)
            return "Checking";

        return "Checking";
    }

    [RelayCommand]
    private async Task ChangeFileAsync()
    {
        // Clearing first means that a cancelled dialog leaves no file selected.
        SelectedFile = null;
        await BrowseAsync();
    }

    [RelayCommand]
    public void ClearFile()
    {
        // Nulling SelectedFile already disables the editor command through its notification, and
        // dropping the bytes keeps it disabled.
        SelectedFile = null;
        _pdfBytes = null;
        ClearError();
    }

    /// <summary>
    /// Uses the same two conditions as CanProceed, but also records an error message explaining
    /// which one failed.
    /// </summary>
    public bool Validate()
    {
        if (SelectedFile is null)
        {
            SetError("Please select a file to import.");
            return false;
        }

        if (SelectedFile.TransactionCount == 0)
        {
            SetError("The selected file contains no transactions.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Updates the selected file with results from an alternative parse of the same file.
    /// </summary>
    public void UpdateParseResults(int transactionCount, DateOnly? startDate, DateOnly? endDate,
        decimal? beginningBalance, decimal? endingBalance, decimal confidence)
    {
        // Without a selection there is nothing to update, so the call is a no-op.
        if (SelectedFile is null) return;

        SelectedFile.TransactionCount = transactionCount;

        // Dates are overwritten only when supplied; a null argument keeps the earlier value.
        if (startDate.HasValue)
            SelectedFile.StartDate = startDate.Value.ToDateTime(TimeOnly.MinValue);

        if (endDate.HasValue)
            SelectedFile.EndDate = endDate.Value.ToDateTime(TimeOnly.MinValue);

        // Update metadata if available
        var metadata = SelectedFile.Metadata ?? new Application.Import.DTOs.ParsedFileMetadata();
        SelectedFile.Metadata = metadata with
        {
            BeginningBalance = beginningBalance,
            EndingBalance = endingBalance,
            ParseConfidence = confidence
        };

        // Force UI refresh for ShowHelpParseButton and CanProceed
        OnPropertyChanged(nameof(HasFileSelected));
        // SelectedFile keeps the same reference, so its generated setter raises nothing; the
        // dependent properties must be notified by hand to see the mutated counts and confidence.
        OnPropertyChanged(nameof(CanProceed));
        OnPropertyChanged(nameof(ShowHelpParseButton));
        OnPropertyChanged(nameof(IsPdfWithNoTransactions));

        if (SelectedFile != null)
            OnFileSelected?.Invoke(SelectedFile);
    }

    /// <summary>
    /// Opens the template editor for the selected PDF by delegating to OnOpenTemplateEditor.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenTemplateEditor))]
    private async Task OpenTemplateEditorAsync()
    {
        // The body repeats the CanExecute conditions, so a direct call while the editor is already
        // opening returns without doing anything.
        if (_pdfBytes == null || SelectedFile == null || IsOpeningTemplateEditor)
            return;

        try
        {
            // Setting the flag re-evaluates CanExecute and disables the command until the finally
            // block runs.
            IsOpeningTemplateEditor = true;

            // Detect bank name from PDF or template
            var detectedBankName = _detectedTemplate?.BankName
                ?? SelectedFile.Metadata?.InstitutionName;

            // Yield to ensure loading overlay renders
            await Task.Yield();

            // Delegate to parent window if callback is set
            OnOpenTemplateEditor?.Invoke(_pdfBytes, detectedBankName);
        }
        finally
        {
            // Runs even if the callback throws. Because the callback is synchronous, the flag
            // clears as soon as it returns.
            IsOpeningTemplateEditor = false;
        }
    }

    /// <summary>
    /// The editor can open only when a file is selected, PDF bytes are cached and no opening is in
    /// progress.
    /// </summary>
    private bool CanOpenTemplateEditor() => !IsOpeningTemplateEditor && _pdfBytes != null && SelectedFile != null;

    /// <summary>
    /// Re-triggers parsing with the current file.
    /// </summary>
    public async Task<bool> ReParseAsync()
    {
        // Re-parsing reuses the stored format instead of detecting it again, and it does not touch
        // the loading indicator.
        if (SelectedFile == null || string.IsNullOrEmpty(SelectedFile.FilePath))
            return false;

        try
        {
            var format = SelectedFile.Format;
            var importFile = await ParseFileAsync(SelectedFile.FilePath, format);
            SelectedFile = importFile;
            OnFileSelected?.Invoke(importFile);
            // True only when the new parse found at least one valid dated transaction; any
            // exception is reported as false.
            return importFile.TransactionCount > 0;
        }
        catch
        {
            return false;
        }
    }
}
