/*
 * Avalonia user control whose constructor just loads its layout, defined in the paired XAML, via
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.Categories;

public partial class MoveCategoryDialog : UserControl
{
    public MoveCategoryDialog()
    {
        InitializeComponent();
    }
}
