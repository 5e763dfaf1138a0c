/*
 * Wraps a PageMargins value with its display name, computed once in the constructor, for dialog
 * lists.
 */
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public class PageMarginsItem
{
    public PageMargins Margins { get; }
    public string DisplayName { get; }

    public PageMarginsItem(PageMargins margins)
    {
        Margins = margins;
        DisplayName = margins.GetDisplayName();
    }
}
