using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;

using RenlaRa.Application;
using RenlaRa.Application.Features;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Side-by-side Profit &amp; Loss between two arbitrary accounting periods. Mirrors the
/// drill-in tree pattern used by the P&amp;L dashboard: top-level rows expand to show
/// children, whose children can in turn expand to show grandchildren, to the full
/// chart-of-account depth. The view never has to compare dates against the row tree —
/// any activity in either period surfaces the row. Everything is driven by CoA rows
/// from <see cref="GetProfitLossComparisonQuery"/>, with no hardcoded ledger lists.
/// </summary>
public sealed partial class ProfitLossComparisonReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// These defaults compare the current year up to the end of last month against the same window
    /// a year earlier. The constructor overwrites them with the persisted range.
    /// </summary>
    private DateTime _startDate1 = GetCurrentYearStartDate().AddYears(-1);
    private DateTime _endDate1 = GetPreviousMonthEndDate().AddYears(-1);
    private DateTime _startDate2 = GetCurrentYearStartDate();
    private DateTime _endDate2 = GetPreviousMonthEndDate();

    // Root collection the view binds to — set once per Generate. Its identity is
    // preserved across Generate calls because rows are mutated in place
    // (ClearChildren + InsertChildRange), so the DataGrid's HierarchicalModel keeps
    // its expanded/scroll state across re-renders.
    [ObservableProperty]
    private ObservableCollection<ProfitLossComparisonRowViewModel>? _reportRows;

    /// <summary>
    /// SetProperty raises a change notification only when the value actually differs.
    /// </summary>
    public DateTime StartDate1 { get => _startDate1; private set => SetProperty(ref _startDate1, value); }
    public DateTime EndDate1 { get => _endDate1; private set => SetProperty(ref _endDate1, value); }
    public DateTime StartDate2 { get => _startDate2; private set => SetProperty(ref _startDate2, value); }
    public DateTime EndDate2 { get => _endDate2; private set => SetProperty(ref _endDate2, value); }

    public ProfitLossComparisonReportViewModel(
        IMediator mediator,
        CompanySettings companyContext,
        IExportService? exportService = null,
        ReportPreferences? preferences = null,
        ILogger<ProfitLossComparisonReportViewModel>? logger = null)
        : base(mediator, companyContext, exportService, preferences, logger)
    {
        // This runs after the base constructor, so the range helpers from the base class are
        // already set up.
        BindPersistedRange();
    }

    /// <summary>
    /// Seeds the transient (period 1, period 2) selection with the shared
    /// window <see cref="ReportPreferences.BindRange"/> hands back — never writing to it. The
    /// second period always carries through; only the shared prior-year recipe
    /// writes period 1. This keeps "make that the prior year too" a deliberate action rather
    /// than a silent consequence of reopening the report.
    /// </summary>
    private void BindPersistedRange()
    {
        // The tuple comes back in the order period 1 start, period 1 end, period 2 start, period 2
        // end.
        var (p1Start, p1End, p2Start, p2End) = BindRange();
        StartDate1 = p1Start;
        EndDate1 = p1End;
        StartDate2 = p2Start;
        EndDate2 = p2End;
    }

    protected override async Task GenerateReportAsync()
    {
        // Overlapping periods would double-count — the "change" column derived from two
        // overlapping windows is nonsense and almost always a UI mistake rather than the
        // user's intent.
        if (StartDate1 <= EndDate1 && StartDate2 <= EndDate2 &&
            StartDate1 <= EndDate2 && StartDate2 <= EndDate1)
        {
            // Two inclusive ranges overlap when each one starts on or before the other ends. For
            // example, Jan 1–Mar 31 and Mar 31–Jun 30 share Mar 31, so they are rejected. The
            // check only applies when both ranges run forward (start on or before end).
            ErrorMessage = "The two periods overlap. Choose non-overlapping date ranges.";
            // A null collection hides the report expander through its IsNotNull binding. The next
            // Generate then builds a fresh collection, so any earlier expanded state is not kept.
            ReportRows = null;
            return;
        }

        var query = new GetProfitLossComparisonQuery(
            StartDate1, EndDate1,
            StartDate2, EndDate2,
            MultiCurrency ? ResolvedReportCurrency : null);
        // The same line list feeds both the shape check and the row count in the status message.
        var lines = await _mediator.Send(query);

        // Rows mutate in place so the DataGrid keeps its expanded state. Any subtree
        // the user had drilled into before this Generate falls out of its lazy-load
        // marker and snaps back to collapsed on the next expand.
        var target = ReportRows ??= new ObservableCollection<ProfitLossComparisonRowViewModel>();
        // This branch runs on the first Generate, and again after an overlap error has nulled the
        // rows.
        if (target.Count == 0)
        {
            foreach (var line in lines)
                target.Add(new ProfitLossComparisonRowViewModel(line.AccountCode, line.AccountName, line.Depth, line.IsHeader, line.Amount1, line.Amount2, line.Change, line.ChartSide));
        }
        else
        {
            // A row set is the same shape from run to run — the roots are fixed by the
            // chart side and the tree structure is fixed by parent/child links — so a
            // repeat Generate can refresh the amounts in place and keep every expanded row
            // exactly where it was. Replacing instead (Clear + re-Add) hands the DataGrid a
            // fresh row set and collapses it to roots.
            if (EqualsShape(target, lines))
            {
                // Refresh each root in turn against its line at the same position.
                for (int i = 0; i < target.Count; i++)
                    Refresh(target[i], lines, i);
            }
            else
            {
                // Clearing and re-adding hands the view new row objects, so every row shows
                // collapsed.
                target.Clear();
                foreach (var line in lines)
                    target.Add(new ProfitLossComparisonRowViewModel(line.AccountCode, line.AccountName, line.Depth, line.IsHeader, line.Amount1, line.Amount2, line.Change, line.ChartSide));
            }
        }

        // The count reflects the lines returned by this query, not any lazily loaded children.
        StatusMessage = $"Loaded {PeriodLabelFormatter.Format(StartDate1, EndDate1)} vs {PeriodLabelFormatter.Format(StartDate2, EndDate2)} ({lines.Count} rows).";
    }

    // Two row sets are "the same shape" when they bind to the same (depth, code) in the
    // same pre-order walk. That pins down parent/child links at once: an ancestry change
    // alters the Depth sequence, and a different account alters the code, so equal
    // sequences mean an identical tree.
    private static bool EqualsShape(
        ObservableCollection<ProfitLossComparisonRowViewModel> rows,
        List<ProfitLossComparisonLine> lines)
    {
        if (rows.Count != lines.Count)
            return false;

        for (int i = 0; i < lines.Count; i++)
        {
            // The key is the depth followed directly by the code. For example, depth 2 and code
            // "4100" give "24100". Rows must store the same form in Lookup for this comparison to
            // match.
            if (rows[i].Lookup != Key(lines[i]))
                return false;
        }

        return true;
    }

    // Same row and — if it has materialized children — same descendants, each
    // rewritten against its fresh amounts/badge.
    private static void Refresh(
        ProfitLossComparisonRowViewModel row,
        List<ProfitLossComparisonLine> lines,
        int pos)
    {
        var line = lines[pos];
        row.Update(line.AccountCode, line.AccountName, line.Depth, line.IsHeader, line.Amount1, line.Amount2, line.Change, line.ChartSide);
        // In pre-order, pos now points at the first descendant of this row.
        pos++;

        // `Children[0]` being the lazy marker means the row was never expanded, so there
        // are no materialized descendants to refresh — they will load fresh, against the
        // new windows, if the user drills in later.
        if (!row.HasChildren || row.Children.Count == 0 || row.Children[0].IsLazyMarker)
            return;

        foreach (var child in row.Children)
        {
            // The child itself is refreshed against the line at pos, its place in the pre-order walk.
            Refresh(child, lines, pos);
            // Skips pos past the whole subtree of this child, so the next sibling reads its own
            // line.
            pos += child.DescendantSlotCount;
        }
    }

    private static string Key(ProfitLossComparisonLine line)
        => $"{line.Depth}{line.AccountCode}";

    /// <summary>
    /// Fetch the children of <paramref name="parent"/> from the query and insert them
    /// in place, sorted by code. Called from
    /// <see cref="ProfitLossComparisonRowViewModel.EnsureChildrenLoaded"/> when the
    /// view expands a parent with a lazy marker.
    /// </summary>
    public async Task LoadChildrenForAsync(ProfitLossComparisonRowViewModel parent)
    {
        // This uses the same two periods and currency as Generate, so child amounts add up against
        // their parent's figures. If the dates change between Generate and expand, the two will
        // not line up.
        var query = new GetProfitLossComparisonQuery(
            StartDate1, EndDate1,
            StartDate2, EndDate2,
            MultiCurrency ? ResolvedReportCurrency : null,
            ParentCode: parent.AccountCode);

        var children = await _mediator.Send(query);

        var sortedChildren = children
            .Select(line => new ProfitLossComparisonRowViewModel(
                line.AccountCode, line.AccountName, line.Depth, line.IsHeader,
                line.Amount1, line.Amount2, line.Change, line.ChartSide))
            .OrderBy(child => child.AccountCode, StringComparer.Ordinal)
            .ToList();

        // This replaces the parent's lazy marker with the fetched children.
        parent.InsertChildRange(sortedChildren);
    }

    /// <summary>
    /// The PDF export passes its format label alongside the result.
    /// </summary>
    [RelayCommand]
    private async Task ExportToPdf(string filePath) => await ExportReportAsync(export: () =>
        (_exportService!.ProfitLossComparisonReportPdf(
            new DateTimeOffset(StartDate1), new DateTimeOffset(EndDate1),
            new DateTimeOffset(StartDate2), new DateTimeOffset(EndDate2),
            filePath), "PDF"));

    /// <summary>
    /// The Excel export reports failures through a custom error message instead of a label.
    /// </summary>
    [RelayCommand]
    private async Task ExportToExcel(string filePath) => await ExportReportAsync(
        export: () => _exportService!.IncomeStatementComparisonToExcel(
            new DateTimeOffset(StartDate1), new DateTimeOffset(EndDate1),
            new DateTimeOffset(StartDate2), new DateTimeOffset(EndDate2),
            filePath),
        formatError: $"Failed to export comparison to Excel{ReportOrdinalSuffix}");
}
