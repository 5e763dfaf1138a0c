namespace RenlaRa.Desktop.Resources.Strings;

/// <summary>
/// User-facing strings the views name.
/// </summary>
public static class Strings
{
    /// <summary>Title of the Profit and Loss report.</summary>
    public static string Report_ProfitLossTitle => "Profit and Loss";
}
