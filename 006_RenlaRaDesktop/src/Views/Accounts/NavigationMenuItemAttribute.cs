namespace RenlaRa.Desktop.UiMessages;

/// <summary>
/// Names the menu and the menu path under which a view is offered.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class NavigationMenuItemAttribute : Attribute
{
    public NavigationMenuItemAttribute(string menu, string path)
    {
        Menu = menu;
        Path = path;
    }

    public string Menu { get; }

    /// <summary>Comma-separated menu levels leading to the view.</summary>
    public string Path { get; }

    /// <summary>Position among the items of the same menu; lower comes first.</summary>
    public int DisplayOrder { get; set; }
}
