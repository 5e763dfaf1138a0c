/*
 * Avalonia user control whose constructor only loads the layout defined in its XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class FieldMappingStep : UserControl
{
    public FieldMappingStep()
    {
        InitializeComponent();
    }
}
