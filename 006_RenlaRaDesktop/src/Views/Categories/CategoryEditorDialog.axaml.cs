/*
 * Avalonia user control whose constructor only builds the layout declared in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryEditorDialog : UserControl
{
    public CategoryEditorDialog()
    {
        InitializeComponent();
    }
}
