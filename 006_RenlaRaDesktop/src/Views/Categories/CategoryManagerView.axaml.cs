/*
 * Code-behind for an Avalonia user control whose constructor loads its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryManagerView : UserControl
{
    public CategoryManagerView()
    {
        InitializeComponent();
    }
}
