/*
 * Drives the first import step, where the user picks a QuickBooks transaction detail report and an
 * account list export, and the pair is checked and analysed. Picking or clearing either file
 * resets the shared analysis state and increments a version counter. Each picked file is validated
 * on its own. Analysis starts automatically once both files are valid and no analysis is running.
 * A run that finishes after its files have changed is dropped and started again on the current
 * pair. A valid result is handed to the parent through a callback.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.Parsers.QboTransactionDetail;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// Step 1: File selection and analysis for QBO Transaction Detail report.
/// </summary>
public partial class QboFileAnalysisStepViewModel : ViewModelBase
{
    private readonly QboMigrationService? _migrationService;
    private readonly QboTransactionDetailReader _transactionReader;
    /// <summary>
    /// Parses the account list and keeps its accounts in ParsedAccounts for later steps.
    /// </summary>
    private readonly QboAccountsExcelParser _accountsParser = new(null);
    /// <summary>
    /// Bumped on every file pick or clear; an analysis run remembers the value it started with and
    /// drops its result if the value has moved on.
    /// </summary>
    private int _analysisVersion;

    /// <summary>
    /// Holds the last successfully parsed accounts; only a successful parse sets it and only
    /// ClearAccountsFile empties it, so a failed re-pick leaves the earlier list in place.
    /// </summary>
    public IReadOnlyList<QboExportedAccountInfo> ParsedAccounts { get; private set; } =
        Array.Empty<QboExportedAccountInfo>();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFile))]
    [NotifyPropertyChangedFor(nameof(HasValidTransactionFile))]
    [NotifyPropertyChangedFor(nameof(HasInvalidTransactionFile))]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeFileCommand))]
    private string? _filePath;

    [ObservableProperty]
    private string? _fileName;

    [ObservableProperty]
    private string? _fileSize;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountsFile))]
    [NotifyPropertyChangedFor(nameof(HasValidAccountsFile))]
    [NotifyPropertyChangedFor(nameof(HasInvalidAccountsFile))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeFileCommand))]
    private string? _accountsFilePath;

    [ObservableProperty]
    private string? _accountsFileName;

    [ObservableProperty]
    private string? _accountsFileSize;

    [ObservableProperty]
    private int _accountsFileCount;

    /// <summary>
    /// While true, CanAnalyze is false, so both the command and the auto-start in the select
    /// methods are blocked; the finally block of AnalyzeFileAsync covers any change made during
    /// that window.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeFileCommand))]
    private bool _isAnalyzing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnalysis))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private QboMigrationAnalysisDto? _analysis;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _transactionFileValidationMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    [NotifyPropertyChangedFor(nameof(HasValidTransactionFile))]
    [NotifyPropertyChangedFor(nameof(HasInvalidTransactionFile))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeFileCommand))]
    private bool _transactionFileIsValid;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTransactionFileWarnings))]
    private IReadOnlyList<string> _transactionFileWarnings = [];

    [ObservableProperty]
    private string? _accountsFileValidationMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAnalyze))]
    [NotifyPropertyChangedFor(nameof(HasValidAccountsFile))]
    [NotifyPropertyChangedFor(nameof(HasInvalidAccountsFile))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeFileCommand))]
    private bool _accountsFileIsValid;

    [ObservableProperty]
    private bool _isValidatingTransactionFile;

    [ObservableProperty]
    private bool _isValidatingAccountsFile;

    public bool HasAccountsFile => !string.IsNullOrEmpty(AccountsFilePath);
    public bool HasValidAccountsFile => HasAccountsFile && AccountsFileIsValid;
    public bool HasInvalidAccountsFile => HasAccountsFile && !AccountsFileIsValid;
    public bool HasFile => !string.IsNullOrEmpty(FilePath);
    public bool HasValidTransactionFile => HasFile && TransactionFileIsValid;
    public bool HasInvalidTransactionFile => HasFile && !TransactionFileIsValid;
    /// <summary>
    /// An analysis object that reports IsValid false still counts as no analysis, which keeps
    /// CanProceed false.
    /// </summary>
    public bool HasAnalysis => Analysis != null && Analysis.IsValid;
    public bool CanProceed => HasAnalysis && !IsAnalyzing;
    /// <summary>
    /// All five conditions must hold; for example a valid transaction file with no accounts file
    /// picked gives false, so nothing starts until the second file arrives.
    /// </summary>
    public bool CanAnalyze => HasFile && HasAccountsFile && TransactionFileIsValid && AccountsFileIsValid && !IsAnalyzing;
    public bool HasTransactionFileWarnings => TransactionFileWarnings.Count > 0;

    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Called when analysis is complete, to pass data to next step.
    /// </summary>
    public System.Action<QboMigrationAnalysisDto>? OnAnalysisComplete { get; set; }

    public QboFileAnalysisStepViewModel(QboMigrationService migrationService)
    {
        _migrationService = migrationService;
        // The reader gets a no-op logger, so its log output is discarded.
        _transactionReader = new QboTransactionDetailReader(Microsoft.Extensions.Logging.Abstractions.NullLogger<QboTransactionDetailReader>.Instance);
    }

    /// <summary>
    /// Design-time constructor.
    /// </summary>
    public QboFileAnalysisStepViewModel()
    {
        // With no service, AnalyzeFileAsync returns at its first guard, and the sample analysis
        // below has IsValid true so the designer shows the completed state.
        _migrationService = null;
        _transactionReader = new QboTransactionDetailReader(null);
        Analysis = new QboMigrationAnalysisDto
        {
            FilePath = "journal.xlsx",
            FileName = "journal.xlsx",
            FileSize = 1234567,
            StartDate = new DateOnly(2018, 1, 15),
            EndDate = new DateOnly(2026, 1, 20),
            TotalTransactionCount = 3095,
            UniqueAccountCount = 12,
            UniqueCategoryCount = 45,
            UniquePayeeCount = 847,
            IsValid = true
        };
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        // Without a TopLevel there is no storage provider to open a picker, so the command does
        // nothing.
        if (TopLevel == null) return;

        var storageProvider = TopLevel.StorageProvider;
        var fileTypes = new[]
        {
            new FilePickerFileType("QuickBooks Transaction Detail (Excel)")
            {
                Patterns = ["*.xlsx", "*.xls"],
                MimeTypes = ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.ms-excel"]
            },
            new FilePickerFileType("All Files") { Patterns = ["*.*"] }
        };

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select QuickBooks Transaction Detail Report",
            AllowMultiple = false,
            FileTypeFilter = fileTypes
        });

        // A cancelled picker returns an empty list and leaves the current selection untouched.
        if (files.Count > 0)
            await SelectFileAsync(files[0].Path.LocalPath);
    }

    [RelayCommand]
    private async Task FileDroppedAsync(string? filePath)
    {
        await SelectFileAsync(filePath);
    }

    private async Task SelectFileAsync(string? path)
    {
        // Every piece of earlier transaction state is reset before validation, so a failed pick
        // never shows old warnings or an old analysis.
        FilePath = path;
        FileName = Path.GetFileName(path);
        TransactionFileIsValid = false;
        TransactionFileValidationMessage = null;
        TransactionFileWarnings = [];
        ErrorMessage = null;
        Analysis = null;
        // Invalidates any analysis still running for the previous file.
        _analysisVersion++;

        IsValidatingTransactionFile = true;
        try
        {
            // Get file size
            var fileInfo = new FileInfo(path);
            // A null path makes the FileInfo constructor throw, which lands in the catch below as
            // an "Error reading file" message.
            FileSize = FormatFileSize(fileInfo.Length);

            var schema = QboTransactionDetailSchema.Default;
            // Format validation reads the workbook on a thread-pool thread so the UI stays
            // responsive.
            var validation = await Task.Run(() => _transactionReader.ValidateFormat(path, schema));

            if (!validation.IsValid)
            {
                TransactionFileValidationMessage = validation.ErrorMessage;
                // The return still passes through finally, so the validating flag is always
                // cleared.
                return;
            }

            TransactionFileIsValid = true;
            TransactionFileValidationMessage = $"Valid: {validation.TransactionCount:N0} transactions in {validation.AccountCount} accounts";
            TransactionFileWarnings = validation.Warnings;

            // Auto-start analysis if we can
            if (CanAnalyze)
                await AnalyzeFileAsync();
        }
        catch (Exception ex)
        {
            TransactionFileValidationMessage = $"Error reading file: {ex.Message}";
        }
        finally
        {
            IsValidatingTransactionFile = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAnalyze))]
    private async Task AnalyzeFileAsync()
    {
        // The guard also covers the design-time instance, where there is no migration service.
        if (string.IsNullOrEmpty(FilePath) || string.IsNullOrEmpty(AccountsFilePath) || _migrationService == null)
            return;

        IsAnalyzing = true;
        ErrorMessage = null;
        // Captures the version this run belongs to, so file changes made while awaiting the
        // service can be detected.
        var version = _analysisVersion;

        try
        {
            var analysis = await _migrationService.AnalyzeTransactionDetailFileAsync(FilePath, AccountsFilePath);
            // A run whose files were replaced or cleared meanwhile is discarded.
            if (version != _analysisVersion)
                return;
            Analysis = analysis;

            if (Analysis.IsValid)
            {
                // Notify parent that analysis is complete
                OnAnalysisComplete?.Invoke(Analysis);
            }
            else
            {
                // A result marked invalid is stored and so stays visible, but the callback is
                // skipped and a fallback message is used when the service gave none.
                ErrorMessage = Analysis.ErrorMessage ?? "Analysis failed";
            }
        }
        catch (Exception ex)
        {
            // A failure from a run that is already stale is ignored, so it cannot overwrite state
            // that belongs to the newer files.
            if (version != _analysisVersion)
                return;
            ErrorMessage = $"Error analyzing file: {ex.Message}";
            Analysis = null;
        }
        finally
        {
            IsAnalyzing = false;
            // The rerun is needed because picks made while this run was active could not
            // auto-start; for example, with the version at 2, the user picks a new transaction
            // file (the version becomes 3), this run's result is dropped, and once IsAnalyzing is
            // false the new pair is analysed.
            if (version != _analysisVersion && CanAnalyze)
                await AnalyzeFileAsync();
        }
    }

    [RelayCommand]
    private void ClearFile()
    {
        FilePath = null;
        FileName = null;
        FileSize = null;
        TransactionFileIsValid = false;
        TransactionFileValidationMessage = null;
        TransactionFileWarnings = [];
        Analysis = null;
        // Incrementing here makes any in-flight analysis discard its result; the accounts file
        // selection is left as it is.
        _analysisVersion++;
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task BrowseAccountsAsync()
    {
        if (TopLevel == null) return;

        var storageProvider = TopLevel.StorageProvider;

        var fileTypes = new[]
        {
            new FilePickerFileType("QuickBooks Account List (Excel)")
            {
                Patterns = ["*.xlsx", "*.xls"],
                MimeTypes = ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.ms-excel"]
            },
            new FilePickerFileType("All Files") { Patterns = ["*.*"] }
        };

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select QuickBooks Account List Export",
            AllowMultiple = false,
            FileTypeFilter = fileTypes
        });

        if (files.Count > 0)
        {
            await SelectAccountsFileAsync(files[0].Path.LocalPath);
        }
    }

    private async Task SelectAccountsFileAsync(string? path)
    {
        // Mirrors SelectFileAsync for the account list, but the size is read before the try, so a
        // FileInfo failure leaves IsValidatingAccountsFile unchanged and the exception goes to the
        // caller.
        AccountsFilePath = path;
        AccountsFileName = Path.GetFileName(path);
        AccountsFileIsValid = false;
        AccountsFileValidationMessage = null;
        ErrorMessage = null;
        Analysis = null;
        _analysisVersion++;

        // Get file size
        var fileInfo = new FileInfo(path);
        AccountsFileSize = FormatFileSize(fileInfo.Length);

        IsValidatingAccountsFile = true;
        try
        {
            // Validate format
            var validation = _accountsParser.ValidateFormat(path);
            if (!validation.IsValid)
            {
                AccountsFileValidationMessage = validation.ErrorMessage;
                return;
            }

            // Parse to get count
            var result = await _accountsParser.ParseAsync(path);
            // A file can pass the format check and still fail parsing; only a successful parse
            // marks it valid and records the account count.
            if (result.IsSuccess)
            {
                ParsedAccounts = result.Accounts;
                AccountsFileCount = result.Accounts.Count;
                AccountsFileIsValid = true;
                AccountsFileValidationMessage = $"Valid: {result.Accounts.Count:N0} accounts";

                // Auto-start analysis if we can
                if (CanAnalyze)
                    await AnalyzeFileAsync();
            }
            else
            {
                AccountsFileValidationMessage = result.ErrorMessage;
            }
        }
        finally
        {
            IsValidatingAccountsFile = false;
        }
    }

    [RelayCommand]
    private void ClearAccountsFile()
    {
        AccountsFilePath = null;
        AccountsFileName = null;
        AccountsFileSize = null;
        AccountsFileCount = 0;
        AccountsFileIsValid = false;
        AccountsFileValidationMessage = null;
        // Resets to an empty list rather than null, so readers can always enumerate it.
        ParsedAccounts = Array.Empty<QboExportedAccountInfo>();
        Analysis = null;
        // Drops any analysis still running against the cleared account list.
        _analysisVersion++;
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the largest unit is reached; for example
    /// 1234567 bytes gives 1205.6 KB and then 1.18 MB, printed as "1.2 MB", while 500 bytes prints
    /// as "500.0 B".
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB"];
        int order = 0;
        double size = bytes;
        // Values of a terabyte or more stay in GB, because the loop stops at the last unit.
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        // N1 formats with the current culture, so the decimal and grouping separators follow the
        // user's locale.
        return $"{size:N1} {sizes[order]}";
    }
}
