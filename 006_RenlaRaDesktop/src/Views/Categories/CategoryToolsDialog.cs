/*
 * Avalonia user control whose code-behind only loads its XAML-defined layout in the constructor.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryToolsDialog : UserControl
{
    public CategoryToolsDialog()
    {
        // Without this call, the XAML-declared child controls are never created.
        InitializeComponent();
    }
}
