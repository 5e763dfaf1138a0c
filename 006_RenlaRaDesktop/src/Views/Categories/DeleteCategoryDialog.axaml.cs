using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Categories;

#pragma warning disable CS0411, CA1513, CA1861, IL2026, IL3050

/// <summary>
/// Code-behind for the delete-category dialog; all behaviour comes from bindings to
/// DeleteCategoryViewModel in the XAML.
/// </summary>
public partial class DeleteCategoryDialog : UserControl
{
    public DeleteCategoryDialog()
    {
        // Must run before use so the XAML content and compiled bindings exist.
        InitializeComponent();
    }

    // InitializeComponent is generated from DeleteCategoryDialog.axaml.
}
