/*
 * Turns each kind of report data object into PDF bytes by wrapping it in the matching QuestPDF
 * document class along with an optional company name, then calling GeneratePdf. Every Generate
 * method follows the same two steps, and the only state is the optional settings service. The
 * company name is looked up again on every call, so each generated PDF uses whatever the service
 * reports at that moment.
 */
using RenlaRa.Desktop.Services.Reporting.Documents;
using QuestPDF.Fluent;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Generates report PDF documents on demand using QuestPDF.
/// Each report type calls its own document class.
/// </summary>
public class ReportDocumentService : IReportDocumentService
{
    private readonly IDesktopSettingsService? _settingsService;

    /// <summary>
    /// The settings service may be omitted, in which case every report is generated with a null
    /// company name.
    /// </summary>
    public ReportDocumentService(IDesktopSettingsService? settingsService = null)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// A missing service and a blank or whitespace-only name both become null, so documents receive
    /// either a non-blank name or null.
    /// </summary>
    private string? GetCompanyName()
    {
        var name = _settingsService?.CompanyName;
        return string.IsNullOrWhiteSpace(name) ? null : name;
    }

    public byte[] GenerateProfitLossReport(ProfitLossReportData data)
    {
        var document = new ProfitLossReportDocument(data, GetCompanyName());
        // GeneratePdf renders the whole document in memory and returns its bytes; nothing is
        // written to disk here.
        return document.GeneratePdf();
    }

    public byte[] GenerateScheduleCReport(ScheduleCReportData data)
    {
        var document = new ScheduleCReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateBalanceSheetReport(BalanceSheetReportData data)
    {
        var document = new BalanceSheetReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateCashFlowReport(CashFlowReportData data)
    {
        var document = new CashFlowReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateIncomeVsExpenseReport(IncomeVsExpenseReportData data)
    {
        var document = new IncomeVsExpenseReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateSpendingByCategoryReport(SpendingByCategoryReportData data)
    {
        var document = new SpendingByCategoryReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateNetWorthReport(NetWorthReportData data)
    {
        var document = new NetWorthReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateARAgingReport(ARAgingReportData data)
    {
        var document = new ARAgingReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] Generate1099SummaryReport(Vendor1099ReportData data)
    {
        var document = new Vendor1099ReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateBudgetVsActualReport(BudgetVsActualReportData data)
    {
        var document = new BudgetVsActualReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }

    public byte[] GenerateProfitLossComparisonReport(ProfitLossComparisonReportData data)
    {
        // Same pattern as the other reports: the data object is handed over as-is, so its column
        // headers and Show flags reach the document unchanged.
        var document = new ProfitLossComparisonReportDocument(data, GetCompanyName());
        return document.GeneratePdf();
    }
}
