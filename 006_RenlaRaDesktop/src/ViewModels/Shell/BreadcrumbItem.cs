/*
 * Immutable breadcrumb segment: a display name plus flags telling whether it is the current one
 * and the first.
 */
namespace RenlaRa.Desktop.ViewModels.Shell;

public class BreadcrumbItem
{
    public string DisplayName { get; }
    public bool IsCurrent { get; }
    public bool IsFirst { get; }

    public BreadcrumbItem(string displayName, bool isCurrent, bool isFirst)
    {
        DisplayName = displayName;
        IsCurrent = isCurrent;
        IsFirst = isFirst;
    }
}
