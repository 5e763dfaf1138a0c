/*
 * Holds a user's export choices: output format and page layout, grouping levels, visible columns,
 * and switches for totals, counts and running-balance display.
 */
namespace RenlaRa.Application.Export.Models;

public class ExportConfiguration
{
    public ExportFormat Format { get; set; }
    public ExportPaperSize PaperSize { get; set; }
    /// <summary>
    /// Orientation defaults to landscape, while subtotals, transaction count and grand total all
    /// start on.
    /// </summary>
    public ExportPageOrientation Orientation { get; set; } = ExportPageOrientation.Landscape;
    public ExportPageMargins Margins { get; set; }

    public List<ExportGroupLevel> GroupLevels { get; set; } = new();
    public List<string> VisibleColumnKeys { get; set; } = new();

    public bool ShowSubtotals { get; set; } = true;
    public bool ShowTransactionCount { get; set; } = true;
    public bool ShowGrandTotal { get; set; } = true;
    public bool SummaryOnly { get; set; }

    public bool UseDebitCreditMode { get; set; }
    public bool ShowRunningBalance { get; set; }
    public bool ResetBalancePerGroup { get; set; }
}
