/*
 * Drives a settlement detail screen. When navigation passes a Guid, it loads the settlement and
 * its lines through mediator queries, then the clearing account balance, and then bank deposit
 * match suggestions if the settlement is not yet reconciled. In matching mode the user picks one
 * suggestion and sends a match command, after which the whole detail is reloaded. The loaded
 * Settlement and Lines feed three outputs: a PDF saved under Documents and opened, a print preview
 * that regenerates that PDF on demand, and a CSV saved through a file picker. Only OnNavigatedTo
 * sets _settlementId, which the detail and suggestion queries and the match command read.
 */
using System.Diagnostics;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.Commands.MatchSettlementToDeposit;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetClearingAccountBalance;
using RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;
using RenlaRa.Application.Marketplace.Queries.GetSettlementMatchSuggestions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class SettlementDetailViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// Stays null until a detail load succeeds; the export paths return early on null, and print
    /// falls back to an empty period label.
    /// </summary>
    [ObservablePropertyAttribute]
    private SettlementDto? _settlement;

    [ObservablePropertyAttribute]
    private ClearingAccountBalanceDto? _clearingAccountBalance;

    [ObservablePropertyAttribute]
    private SettlementMatchSuggestionDto? _selectedSuggestion;

    /// <summary>
    /// Recomputed from the settlement status on every load and decides whether match suggestions
    /// are fetched.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _isReconciled;

    [ObservablePropertyAttribute]
    private bool _hasUnmappedLines;

    [ObservablePropertyAttribute]
    private bool _isMatchingMode;

    [ObservablePropertyAttribute]
    private bool _isMatching;

    /// <summary>
    /// Both collections are cleared and refilled rather than replaced, so bindings to these
    /// instances stay valid across reloads.
    /// </summary>
    public ObservableCollection<SettlementLineDto> Lines { get; } = new();
    public ObservableCollection<SettlementMatchSuggestionDto> MatchSuggestions { get; } = new();

    /// <summary>
    /// Keeps its default until navigation supplies an id, so running the load command before
    /// navigation queries with that default.
    /// </summary>
    private Guid _settlementId;

    [ObservablePropertyAttribute]
    private bool _isSortEnabled = true;

    public SettlementDetailViewModel(
        IMediator mediator,
        INavigationService navigationService,
        ILogger<SettlementDetailViewModel> logger) : base() {
        _mediator = mediator;
        _navigationService = navigationService;
        Logger = logger;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Any other parameter type is ignored and the view keeps whatever it already shows.
        if (parameter is Guid id)
        {
            _settlementId = id;
            // The task is discarded because load failures are reported through the catch inside
            // LoadDetailAsync.
            _ = LoadDetailAsync();
        }
    }

    public void OnNavigatedFrom() { }

    [RelayCommandAttribute]
    private async Task LoadDetailAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var result = await _mediator.Send(new GetSettlementDetailQuery(_settlementId));
            // The early return still runs the finally block, so IsLoading resets, while Settlement
            // and Lines keep their previous contents.
            if (result is null)
            {
                SetError("Settlement not found.");
                return;
            }

            Settlement = result.Settlement;
            // For example, a status of Reconciled sets IsReconciled to true, which skips the
            // suggestion load below; any other status sets it to false.
            IsReconciled = result.Settlement.Status == Domain.Marketplace.SettlementStatus.Reconciled;
            HasUnmappedLines = result.Settlement.UnmappedLineCount > 0;

            Lines.Clear();
            foreach (var line in result.Lines)
                Lines.Add(line);

            // Runs after Settlement is assigned because the balance query reads
            // MarketplaceAccountId from it.
            await LoadClearingBalanceAsync();

            // For reconciled settlements MatchSuggestions is not cleared, so it keeps any list
            // from an earlier load.
            if (!IsReconciled)
            {
                await LoadMatchSuggestionsAsync();
            }
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load settlement detail");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task LoadClearingBalanceAsync()
    {
        // Without a loaded settlement there is no account id to query.
        if (Settlement is null) return;

        try
        {
            var balance = await _mediator.Send(
                new GetClearingAccountBalanceQuery(Settlement.MarketplaceAccountId));
            ClearingAccountBalance = balance;
        }
        catch (Exception ex)
        {
            // A failure is only logged, so the rest of the detail still shows and the previous
            // balance stays in place.
            Logger?.LogWarning(ex, "Failed to load clearing account balance");
        }
    }

    private async Task LoadMatchSuggestionsAsync()
    {
        try
        {
            var suggestions = await _mediator.Send(
                new GetSettlementMatchSuggestionsQuery(_settlementId));

            // Clearing happens only after the query returns, so a failed query leaves the old list
            // untouched.
            MatchSuggestions.Clear();
            foreach (var suggestion in suggestions)
            {
                MatchSuggestions.Add(suggestion);
            }
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Failed to load match suggestions");
        }
    }

    [RelayCommandAttribute]
    private void ShowMatchingMode()
    {
        IsMatchingMode = true;
    }

    [RelayCommandAttribute]
    private void CancelMatching()
    {
        IsMatchingMode = false;
        // Dropping the selection means the next matching session starts with no suggestion chosen.
        SelectedSuggestion = null;
    }

    [RelayCommandAttribute]
    private async Task MatchToDepositAsync()
    {
        // Does nothing until a suggestion is selected.
        if (SelectedSuggestion is null) return;

        IsMatching = true;

        try
        {
            var command = new MatchSettlementToDepositCommand(_settlementId, SelectedSuggestion.TransactionId);
            await _mediator.Send(command);

            ShowSuccess("Settlement matched to bank deposit successfully.");
            IsMatchingMode = false;
            SelectedSuggestion = null;

            // The nested load toggles IsLoading on its own, while IsMatching stays true until this
            // method's finally block runs.
            await LoadDetailAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "match settlement to deposit");
        }
        finally
        {
            IsMatching = false;
        }
    }

    [RelayCommandAttribute]
    private void BackToDashboard()
    {
        _navigationService.NavigateTo<MarketplaceDashboardViewModel>();
    }

    private byte[]? GeneratePdfBytes()
    {
        // Returns null when nothing is loaded, and both callers treat null as a failed generation.
        if (Settlement == null) return null;

        // The PDF date uses the current culture's month names, and the description falls back to
        // AmountDescription when NormalizedDescription is null.
        var lineData = Lines.Select(l => new SettlementLineData
        {
            PostingDate = l.PostingDate.ToString("MMM d"),
            TransactionType = l.TransactionType,
            Description = l.NormalizedDescription ?? l.AmountDescription,
            OrderId = l.OrderId,
            Sku = l.Sku,
            Category = l.LineCategory.ToString(),
            Amount = l.Amount
        }).ToList();

        var report = new MarketplaceSettlementDetailReportDocument(new MarketplaceSettlementDetailReportData
        {
            Title = "Settlement Detail",
            PeriodLabel = $"Settlement {Settlement.ExternalSettlementId} | {Settlement.MarketplaceAccountName} | {Settlement.PeriodStart:MMM d, yyyy} - {Settlement.PeriodEnd:MMM d, yyyy}",
            GrossSales = Settlement.GrossSales,
            TotalFees = Settlement.TotalFees,
            TotalRefunds = Settlement.TotalRefunds,
            NetPayout = Settlement.NetPayout,
            Status = Settlement.Status.ToString(),
            Lines = lineData
        });

        return report.GeneratePdf();
    }

    [RelayCommandAttribute]
    private async Task ExportToPdfAsync()
    {
        if (Settlement == null) return;

        try
        {
            var pdfBytes = GeneratePdfBytes();
            // An empty array is treated the same as null, so no zero-byte file is written.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                SetError("PDF generation failed");
                return;
            }

            var documentsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            // CreateDirectory does nothing when the folder already exists, so repeated exports are
            // fine.
            Directory.CreateDirectory(documentsPath);

            // The timestamp goes down to the second, so two exports of the same settlement only
            // collide within the same second.
            var fileName = $"Settlement_Detail_{Settlement.ExternalSettlementId}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(documentsPath, fileName);

            await File.WriteAllBytesAsync(filePath, pdfBytes);

            // UseShellExecute lets the operating system open the file with its default PDF
            // handler.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetError($"Failed to export PDF: {ex.Message}");
        }
    }

    [RelayCommandAttribute]
    private async Task PrintAsync()
    {
        try
        {
            // The service is resolved at call time, and a null result is reported instead of
            // throwing.
            var printService = App.GetService<IPrintService>();
            if (printService == null)
            {
                SetError("Print service not available");
                return;
            }

            var periodLabel = Settlement != null
                ? $"{Settlement.PeriodStart:MMM d, yyyy} - {Settlement.PeriodEnd:MMM d, yyyy}"
                : "";

            // PdfGenerator is passed as a delegate, so the preview builds bytes from the
            // Settlement and Lines current at the time it calls it, and gets null if nothing is
            // loaded.
            var document = new PrintableDocument
            {
                Title = "Settlement Detail",
                DefaultOrientation = PageOrientation.Landscape,
                DefaultPaperSize = PaperSize.Letter,
                DateRangeText = periodLabel,
                IncludePageNumbers = true,
                PdfGenerator = GeneratePdfBytes
            };

            await printService.ShowPrintPreviewAsync(document, App.MainWindow);
        }
        catch (Exception ex)
        {
            SetError($"Print failed: {ex.Message}");
        }
    }

    [RelayCommandAttribute]
    private async Task ExportToCsvAsync()
    {
        if (Settlement == null) return;

        try
        {
            // The main window exists only under the classic desktop lifetime; without it the
            // export quietly returns and shows no error.
            var topLevel = Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime
                    desktopLifetime
                ? desktopLifetime.MainWindow
                : null;

            if (topLevel is null)
                return;

            var storageProvider = topLevel.StorageProvider;
            var file = await storageProvider.SaveFilePickerAsync(new()
            {
                Title = "Export Settlement Detail",
                SuggestedFileName = $"settlement-detail-{Settlement.ExternalSettlementId}.csv",
                FileTypeChoices = [new("CSV files") { Patterns = ["*.csv"] }]
            });

            // A null file means the user cancelled the picker.
            if (file == null) return;

            var csv = BuildCsvContent();
            await using var stream = await file.OpenWriteAsync();
            // Encoding.UTF8 makes StreamWriter write a byte order mark before the text.
            await using var writer = new StreamWriter(stream, Encoding.UTF8);
            await writer.WriteAsync(csv);

            ShowSuccess("Settlement detail exported successfully.");
        }
        catch (Exception ex)
        {
            SetError($"Failed to export: {ex.Message}");
        }
    }

    private string BuildCsvContent()
    {
        var sb = new StringBuilder();
        // The null-forgiving operator relies on ExportToCsvAsync having already returned when
        // Settlement is null.
        sb.AppendLine($"Settlement Detail: {Settlement!.ExternalSettlementId}");
        sb.AppendLine($"Account: {Settlement.MarketplaceAccountName}");
        sb.AppendLine($"Period: {Settlement.PeriodStart:yyyy-MM-dd} to {Settlement.PeriodEnd:yyyy-MM-dd}");
        sb.AppendLine($"Status: {Settlement.Status}");
        sb.AppendLine();
        // Amounts are formatted with the invariant culture, so the decimal separator is always a
        // period and never splits a field.
        sb.AppendLine(FormattableString.Invariant($"Gross Sales,{Settlement.GrossSales:F2}"));
        sb.AppendLine(FormattableString.Invariant($"Total Fees,{Settlement.TotalFees:F2}"));
        sb.AppendLine(FormattableString.Invariant($"Total Refunds,{Settlement.TotalRefunds:F2}"));
        sb.AppendLine(FormattableString.Invariant($"Net Payout,{Settlement.NetPayout:F2}"));
        sb.AppendLine();
        // The column order here must match the order of the appends in the loop below.
        sb.AppendLine("Date,Type,Description,Order,SKU,Category,Amount");

        foreach (var line in Lines)
        {
            // The ISO date has no commas or quotes, so it needs no escaping.
            sb.Append($"{line.PostingDate:yyyy-MM-dd},");
            sb.Append($"{EscapeCsv(line.TransactionType)},");
            sb.Append($"{EscapeCsv(line.NormalizedDescription ?? line.AmountDescription)},");
            // A null order id or SKU becomes an empty field, so every row keeps seven columns.
            sb.Append($"{EscapeCsv(line.OrderId ?? "")},");
            sb.Append($"{EscapeCsv(line.Sku ?? "")},");
            sb.Append($"{EscapeCsv(line.LineCategory.ToString())},");
            // Line amounts use the same invariant two-decimal format as the totals above.
            sb.AppendLine(FormattableString.Invariant($"{line.Amount:F2}"));
        }

        return sb.ToString();
    }

    private static string EscapeCsv(string value)
    {
        // Only values containing a comma or a quote are wrapped, with inner quotes doubled; for
        // example a,"b" becomes "a,""b""" and plain text passes through unchanged.
        if (value.Contains(',') || value.Contains('"'))
            return $"\"{value.Replace("\"", "\"\"")}\"";
        return value;
    }
}
