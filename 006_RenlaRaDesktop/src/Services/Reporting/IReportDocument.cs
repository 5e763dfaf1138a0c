using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// A report that QuestPDF can compose into pages (see <see cref="BaseReportDocument"/>).
/// </summary>
public interface IReportDocument : IDocument
{
}
