using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryTreeView
{
    /// <summary>
    /// Row template of the top-level tree (InitializeComponent); the same row as nested children.
    /// </summary>
    private Control BuildCategoryItem(CategoryTreeItemViewModel item, INameScope scope) => BuildChildCategoryItem();

    /// <summary>
    /// Row template of the children of an expanded row, which nest the same row again.
    /// </summary>
    private Control BuildNestedCategoryItem() => BuildChildCategoryItem();
}
