namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// The glyph the month header rows of the income vs. expense detail and transaction views show:
/// pointing down while the month is expanded, right while it is collapsed.
/// </summary>
public partial class MonthDetailGroupViewModel
{
    public string Expander => IsExpanded ? "▾" : "▸";

    partial void OnIsExpandedChanged(bool value) => OnPropertyChanged(nameof(Expander));
}
