/*
 * Builds and runs a profit and loss report screen with Avalonia. The control creates its own view
 * model, and its code-built cell templates bind by property name to whatever row object a grid or
 * list supplies. The view model reloads through MediatR whenever either date changes, then fills
 * separate income and expense rows and totals. A load counter together with a shared
 * CancellationTokenSource lets a newer load cancel older ones, and only the newest load clears
 * IsLoading. PDF export runs a separate report-data query, passes the result to the export service
 * and opens the file it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Resources.Strings;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Common;
using RenlaRa.Application.Features.Reports.Queries.GetProfitAndLoss;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossReport : UserControl
{
    /// <summary>
    /// Label cells with a 24-unit left margin instead of 12, so these rows sit indented under the
    /// plain LabelCellTemplate rows.
    /// </summary>
    internal static readonly IDataTemplate IndentedLabelCellTemplate =
        new FuncDataTemplate<object>((_, _) => BuildLabelCell(new Thickness(24, 0, 12, 0)));

    internal static readonly IDataTemplate AmountCellTemplate =
        new FuncDataTemplate<object>((_, _) => BuildAmountCell());

    internal static readonly IDataTemplate ComparisonCellTemplate =
        new FuncDataTemplate<object>((_, _) => BuildComparisonCell());

    internal static readonly IDataTemplate LabelCellTemplate =
        new FuncDataTemplate<object>((_, _) => BuildLabelCell(new Thickness(12, 0, 12, 0)));

    public ProfitLossReport()
    {
        InitializeComponent();
        // The view model is created here rather than injected, so every instance of this control
        // owns its own report state and load.
        DataContext = new ProfitLossReportViewModel();
    }

    /// <summary>
    /// Builds a label followed by a rounded badge; the badge is shown only while the row's HasBadge
    /// binding is true.
    /// </summary>
    private static Control BuildLabelCell(Thickness margin)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = margin,
        };

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        // Binding to the resource observable rather than reading the brush once makes the text
        // follow theme resource changes.
        label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextPrimaryBrush"));
        panel.Children.Add(label);

        var badge = new Border();
        badge.Bind(Visual.IsVisibleProperty, new Binding("HasBadge"));
        badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("AccentBackgroundBrush"));
        badge.CornerRadius = new CornerRadius(10);
        badge.Padding = new Thickness(6, 2, 6, 2);
        badge.VerticalAlignment = VerticalAlignment.Center;
        panel.Children.Add(badge);

        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, new Binding("Badge"));
        badgeText.FontSize = 11;
        badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("TextPrimaryBrush"));
        badge.Child = badgeText;

        return panel;
    }

    private static Control BuildAmountCell()
    {
        var text = new TextBlock();
        // The "C" format renders the decimal as currency under the current culture.
        text.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        text.TextAlignment = TextAlignment.Right;
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("MonospaceFont"));
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Margin = new Thickness(12, 0, 12, 0);
        return text;
    }

    private static Control BuildComparisonCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("ComparisonDisplay"));
        text.TextAlignment = TextAlignment.Right;
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("MonospaceFont"));
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Margin = new Thickness(12, 0, 12, 0);
        // The comparison text is hidden whenever ComparisonAmount is null, so rows with nothing to
        // compare show an empty cell.
        text.Bind(Visual.IsVisibleProperty, new Binding("ComparisonAmount") { Converter = ObjectConverters.IsNotNull });
        return text;
    }
}

public partial class ProfitLossReportViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    private readonly ILongRunningTask? _longRunningTask;
    private readonly IExportService _exportService;
    /// <summary>
    /// Token source of the load currently allowed to finish; a newer load cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Increases on every load that passes the date check; a load compares its captured value with
    /// this to tell whether it is still the newest.
    /// </summary>
    private int _loadVersion;

    public ProfitLossReportViewModel()
    {
        // Services come from a static locator; the long-running task service is optional, and null
        // means no progress reporting.
        _mediator = ServiceLocator.GetMediator();
        _longRunningTask = ServiceLocator.TryGetLongRunningTask();
        _exportService = ServiceLocator.GetExportService();

        // Defaults to the first day of the current month through today. Setting FromDate first
        // starts a load that returns at once because ToDate is still null; setting ToDate then
        // starts the real load.
        FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate = DateTime.Today;
    }

    [ObservableProperty]
    private DateTime? _fromDate;

    [ObservableProperty]
    private DateTime? _toDate;

    [ObservableProperty]
    private DateTimeOffset? _lastRefreshTime;

    public string LastRefreshDisplay => LastRefreshTime is not { } t
        ? "Last updated: —"
        : $"Last updated: {DateDisplayConvention.FormatRelativeTimestamp(t.UtcDateTime)}";

    /// <summary>
    /// LastRefreshDisplay is computed, so it needs its own change notification whenever the
    /// timestamp changes.
    /// </summary>
    partial void OnLastRefreshTimeChanged(DateTimeOffset? value) => OnPropertyChanged(nameof(LastRefreshDisplay));

    /// <summary>
    /// Each date edit starts a fire-and-forget reload; overlapping reloads are handled by the
    /// version check inside LoadReportAsync.
    /// </summary>
    partial void OnFromDateChanged(DateTime? value) => _ = LoadReportAsync(CancellationToken.None);
    partial void OnToDateChanged(DateTime? value) => _ = LoadReportAsync(CancellationToken.None);

    [RelayCommand(IncludeCancelCommand = true)]
    private async Task LoadReportAsync(CancellationToken ct)
    {
        if (FromDate is not { } from || ToDate is not { } to) return;
        // Suppose load A takes version 1 and, while it awaits RunAsync, load B takes version 2.
        // When A resumes, 1 != 2, so A cancels its own source and never stores it, leaving B's
        // source in _cts.
        var version = ++_loadVersion;
        _cts?.Cancel();
        IsLoading = true;

        CancellationTokenSource cts;
        if (_longRunningTask != null)
            cts = await _longRunningTask.RunAsync(Strings.Report_ProfitLossTitle, "Loading...", onCancel: () => _cts?.Cancel());
        else
            cts = new CancellationTokenSource();
        if (version != _loadVersion) cts.Cancel(); else _cts = cts;

        var tok = cts.Token;
        try
        {
            _longRunningTask?.ReportProgress(0.1, "Loading P&L...");
            var result = await _mediator.Send(new GetProfitAndLossQuery(from, to), tok);
            // Stops a superseded load after the query returns, so it cannot overwrite rows set by
            // a newer load.
            tok.ThrowIfCancellationRequested();
            _longRunningTask?.ReportProgress(0.8, "Rendering...");

            var income = new List<ReportRow>();
            foreach (var r in result.Revenue)
                income.Add(new ReportRow { Label = r.AccountName, Amount = r.Amount });
            IncomeRows = income;
            // Totals are summed from the query result, not from the row lists, although both hold
            // the same amounts.
            IncomeTotal = result.Revenue.Sum(r => r.Amount);

            var expenses = new List<ReportRow>();
            foreach (var r in result.Expenses)
                expenses.Add(new ReportRow { Label = r.AccountName, Amount = r.Amount });
            ExpenseRows = expenses;
            ExpenseTotal = result.Expenses.Sum(r => r.Amount);

            // Empty only when both sections have no rows; the getters below return an empty list,
            // never null.
            IsEmpty = IncomeRows.Count == 0 && ExpenseRows.Count == 0;
            LastRefreshTime = DateTimeOffset.UtcNow;
            _longRunningTask?.ReportProgress(1);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as progress, not as an error.
            _longRunningTask?.ReportProgress(0, "Cancelled");
        }
        catch (Exception ex)
        {
            _longRunningTask?.ReportProgress(0, $"Error: {ex.Message}");
        }
        finally
        {
            // Cleared on every exit path of the latest load, including cancellation and errors.
            if (version == _loadVersion) IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ExportPdfAsync()
    {
        if (FromDate is not { } from || ToDate is not { } to) return;
        try
        {
            // Export uses its own query with no cancellation token and does not reuse the rows
            // already on screen.
            var reportData = await _mediator.Send(new GetProfitAndLossReportDataQuery(from, to));
            var filePath = await _exportService.ExportProfitLossReportPdfAsync(reportData.Title, reportData.PeriodFrom, reportData.PeriodTo, reportData.GeneratedAt, reportData.FiscalYear, reportData.Revenue, reportData.Expenses, reportData.Options);
            ToastService.ShowSuccess($"{Strings.Report_ProfitLossTitle} PDF exported");
            LauncherManager.Instance.OpenFileOrFolder(filePath);
        }
        catch (Exception ex)
        {
            // Failures in either the query or the file export end up here as an error toast.
            ToastService.ShowError($"Failed to export: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ResetDatesAsync()
    {
        // Changing the dates can start loads through the change handlers; the explicit load below
        // then takes a higher version and supersedes them.
        FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate = DateTime.Today;
        await LoadReportAsync(CancellationToken.None);
    }

    public record ReportRow
    {
        public string? Label { get; init; }
        public decimal Amount { get; init; }
        public bool IsBold { get; init; }
    }

    private List<ReportRow>? _incomeRows;
    public List<ReportRow> IncomeRows
    {
        // The null field is exposed as an empty list, so bindings and the Count checks see no
        // null.
        get => _incomeRows ?? [];
        set => SetProperty(ref _incomeRows, value);
    }

    [ObservableProperty]
    private bool _isEmpty;

    private decimal _incomeTotal;
    public decimal IncomeTotal
    {
        get => _incomeTotal;
        set => SetProperty(ref _incomeTotal, value);
    }

    private List<ReportRow>? _expenseRows;
    public List<ReportRow> ExpenseRows
    {
        get => _expenseRows ?? [];
        set => SetProperty(ref _expenseRows, value);
    }

    private decimal _expenseTotal;
    public decimal ExpenseTotal
    {
        get => _expenseTotal;
        set => SetProperty(ref _expenseTotal, value);
    }


    /// <summary>
    /// Set true at the start of each load and cleared only by the newest load.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;
    [ObservableProperty]
    private decimal _netAmount;
    [ObservableProperty]
    private bool _isNetPositive;
    [ObservableProperty]
    private bool _hasNetComparison;
    [ObservableProperty]
    private string? _netAmountTrend;

}
