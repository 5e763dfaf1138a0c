/*
 * Lets the user upload a mortgage statement PDF, has the statement parser extract its ending
 * balance and date range, and compares that balance with the loan amount taken from the shared
 * wizard state. The constructor copies loan figures and any earlier statement inputs out of
 * MortgageWizardState, and UploadStatementAsync fills the observable fields. SaveStateAsync writes
 * those fields back, deriving the adjustment and prior-servicer values, while SkipAsync clears the
 * statement fields instead. Whichever of the two runs last decides the statement values left in
 * the shared state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Loans.WizardSteps;

/// <summary>
/// Step 1: Capture "Actual UPB" from user's first servicer statement.
/// </summary>
public partial class FirstStatementStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MortgageWizardState _state;
    /// <summary>
    /// May be null; UploadStatementAsync then only sets ParseError and never opens the file picker.
    /// </summary>
    private readonly IStatementAIParser? _statementParser;

    [ObservableProperty]
    private bool _isStatementUploaded;

    [ObservableProperty]
    private string? _statementFilename;

    [ObservableProperty]
    private decimal? _statementUPB;

    [ObservableProperty]
    private string? _statementPeriod;

    /// <summary>
    /// Changing the loan amount re-raises IsMatch and Difference; HasDifference is only raised by
    /// hand after an upload.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMatch))]
    [NotifyPropertyChangedFor(nameof(Difference))]
    private decimal _loanAmount;

    [ObservableProperty]
    private bool _adjustToMatch;

    [ObservableProperty]
    private bool _isParsing;

    [ObservableProperty]
    private string? _parseError;

    // Prior Servicer Payment — when a prior servicer already applied a payment to UPB.
    // Determines which mode of the adjustment page is active.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAdjustmentMode))]
    private bool _isPriorServicerPayment;

    /// <summary>
    /// Inverse of IsPriorServicerPayment, so one flag switches the adjustment page between its two
    /// modes.
    /// </summary>
    public bool IsAdjustmentMode => !IsPriorServicerPayment;

    [ObservableProperty]
    private string? _priorServicerName;

    [ObservableProperty]
    private DateTime? _priorPaymentDate;

    /// <summary>
    /// Tolerance is under one cent: 200,000.005 against 200,000 matches, 200,000.01 does not.
    /// </summary>
    public bool IsMatch => IsStatementUploaded && StatementUPB.HasValue &&
                           Math.Abs(StatementUPB.Value - LoanAmount) < 0.01m;

    /// <summary>
    /// Statement balance minus loan amount, e.g. 199,850 − 200,000 = −150; 0 until a balance is
    /// parsed.
    /// </summary>
    public decimal Difference => IsStatementUploaded && StatementUPB.HasValue
        ? StatementUPB.Value - LoanAmount
        : 0;

    /// <summary>
    /// True only with a parsed balance that misses by a cent or more; SaveStateAsync uses it to
    /// gate the adjustment and prior-servicer flag.
    /// </summary>
    public bool HasDifference => IsStatementUploaded && !IsMatch && StatementUPB.HasValue;

    public decimal? MonthlyPayment { get; }
    public decimal? EscrowAmount { get; }

    /// <summary>
    /// MonthlyPayment and EscrowAmount are read once here and not refreshed afterwards.
    /// </summary>
    public FirstStatementStepViewModel(
        MortgageWizardState state,
        IStatementAIParser? statementParser)
    {
        _state = state;
        _statementParser = statementParser;
        LoanAmount = state.LoanAmount;
        MonthlyPayment = state.MonthlyPayment;
        EscrowAmount = state.EscrowAmount;

        // After SkipAsync, StatementUPB is null, so the step opens empty even if a filename
        // remains in state.
        if (state.HasStatement && state.StatementUPB.HasValue)
        {
            IsStatementUploaded = true;
            StatementUPB = state.StatementUPB;
            StatementFilename = state.StatementFilename;
            AdjustToMatch = state.AdjustToMatchStatement;
            IsPriorServicerPayment = state.IsPriorServicerPayment;
            PriorServicerName = state.PriorServicerName;
            PriorPaymentDate = state.PriorPaymentDate;

            // Rebuilds the period label in the same format used after an upload.
            if (state.StatementStartDate.HasValue && state.StatementEndDate.HasValue)
            {
                StatementPeriod = $"{state.StatementStartDate.Value:MMM d} - {state.StatementEndDate.Value:MMM d, yyyy}";
            }
        }
    }

    [RelayCommand]
    private async Task UploadStatementAsync()
    {
        if (_statementParser == null)
        {
            ParseError = "Statement parsing is not available. Please configure an AI provider in Settings.";
            return;
        }

        try
        {
            var mainWindow = GetMainWindow();
            if (mainWindow == null) return;

            var storageProvider = mainWindow.StorageProvider;
            var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select Mortgage Statement PDF",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("PDF Files") { Patterns = new[] { "*.pdf" } }
                }
            });

            // An empty list means the picker was cancelled; earlier values stay as they were.
            if (files.Count == 0) return;

            var file = files[0];
            // Set before parsing, so a failed parse still shows the new name next to the previous
            // balance.
            StatementFilename = file.Name;
            IsParsing = true;
            ParseError = null;

            await using var stream = await file.OpenReadAsync();
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            // The whole PDF is buffered because the parser takes a byte array.
            var bytes = ms.ToArray();

            var result = await _statementParser.ParseStatementFromPdfAsync(bytes, file.Name);

            // On failure the earlier balance and upload flag are kept.
            if (!result.Success)
            {
                ParseError = result.ErrorMessage ?? "Failed to parse statement.";
                IsParsing = false;
                return;
            }

            StatementUPB = result.EndingBalance;
            IsStatementUploaded = true;

            // If either date is missing, the previous period label and stored dates remain.
            if (result.StatementStartDate.HasValue && result.StatementEndDate.HasValue)
            {
                StatementPeriod = $"{result.StatementStartDate.Value:MMM d} - {result.StatementEndDate.Value:MMM d, yyyy}";
                _state.StatementStartDate = result.StatementStartDate;
                _state.StatementEndDate = result.StatementEndDate;
                _state.StatementDate = result.StatementEndDate;
            }

            _state.StatementPdfBytes = null;

            // StatementUPB and IsStatementUploaded declare no dependent notifications, so the
            // derived properties are raised here.
            OnPropertyChanged(nameof(IsMatch));
            OnPropertyChanged(nameof(Difference));
            OnPropertyChanged(nameof(HasDifference));
        }
        catch (Exception ex)
        {
            ParseError = $"Error parsing statement: {ex.Message}";
        }
        finally
        {
            IsParsing = false;
        }
    }

    [RelayCommand]
    private Task SkipAsync()
    {
        // StatementFilename, StatementAdjustment and the statement dates are not reset here.
        _state.HasStatement = false;
        _state.StatementPdfBytes = null;
        _state.StatementUPB = null;
        _state.AdjustToMatchStatement = false;
        _state.IsPriorServicerPayment = false;
        _state.PriorServicerName = null;
        _state.PriorPaymentDate = null;
        return Task.CompletedTask;
    }

    public Task SaveStateAsync()
    {
        _state.HasStatement = IsStatementUploaded;
        _state.StatementUPB = StatementUPB;
        _state.StatementFilename = StatementFilename;
        _state.AdjustToMatchStatement = AdjustToMatch;
        // The flag is saved only when adjusting with a real difference, while the name and date
        // below follow the checkbox alone, so they can be saved with the flag false.
        _state.IsPriorServicerPayment = IsPriorServicerPayment && HasDifference && AdjustToMatch;
        _state.PriorServicerName = IsPriorServicerPayment ? PriorServicerName : null;
        _state.PriorPaymentDate = IsPriorServicerPayment ? PriorPaymentDate : null;
        // E.g. statement 200,150, loan 200,000, adjust on: 150 is saved; adjust off or a match: 0.
        _state.StatementAdjustment = AdjustToMatch && HasDifference ? Difference : 0;
        return Task.CompletedTask;
    }

    private static Window? GetMainWindow()
    {
        // Outside a classic desktop lifetime there is no main window, and the upload returns
        // without a message.
        if (Avalonia.Application.Current?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return lifetime.MainWindow;
        }
        return null;
    }
}
