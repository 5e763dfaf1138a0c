/*
 * Backs an Avalonia user control whose only logic is loading its XAML-defined content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Import;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class PreviewStep : UserControl
{
    public PreviewStep()
    {
        // Without this call the control shows none of its markup-defined children.
        AvaloniaXamlLoader.Load(this);
    }
}
