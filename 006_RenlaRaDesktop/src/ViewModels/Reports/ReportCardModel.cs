/*
 * Describes one report card: its identity, title, description, icon glyph and group, and whether
 * it is available or shows coming-soon text.
 */
namespace RenlaRa.Desktop.ViewModels.Reports;

public class ReportCardModel
{
    public string Id { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string IconGlyph { get; init; } = string.Empty;
    public string GroupName { get; init; } = string.Empty;
    public bool IsAvailable { get; init; } = true;
    public string? ComingSoonText { get; init; }
}
