namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Represents a selectable tax year in the Schedule C report.
/// </summary>
public class TaxYearItem
{
    /// <summary>
    /// Year is the value used for the report; DisplayName is only the label shown in the picker.
    /// </summary>
    public int Year { get; init; }
    public string DisplayName { get; init; } = string.Empty;
}
