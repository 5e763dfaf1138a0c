namespace RenlaRa.Desktop.ViewModels.Common;

/// <summary>
/// How the Banking Center shows the account list: large cards, compact cards or a dropdown.
/// </summary>
public enum AccountCardDisplayMode
{
    LargeCards,
    CompactCards,
    DropdownList
}
