/*
 * Pairs a PaperSize with its display name, fixed once when the item is built.
 */
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public class PaperSizeItem
{
    public PaperSize PaperSize { get; }
    public string DisplayName { get; }

    public PaperSizeItem(PaperSize size)
    {
        PaperSize = size;
        DisplayName = size.GetDisplayName();
    }
}
