namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// How the mortgage wizard takes the closing costs: itemized fees (the default), one lump
/// adjustment, or none.
/// </summary>
public enum ClosingCostMode
{
    Itemize,
    SingleAdjustment,
    Skip
}
