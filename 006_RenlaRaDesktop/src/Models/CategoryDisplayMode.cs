namespace RenlaRa.Desktop.Models;

/// <summary>
/// Controls how category paths are displayed in dropdowns and lists
/// </summary>
public enum CategoryDisplayMode
{
    /// <summary>
    /// Show full category path: "Transfers:Transfer:Savings"
    /// </summary>
    FullPath,

    /// <summary>
    /// Show only leaf category: "Savings"
    /// </summary>
    LeafOnly
}
