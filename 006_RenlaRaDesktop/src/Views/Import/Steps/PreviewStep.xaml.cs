/*
 * User control whose visual content is built from its paired XAML markup when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Import.Steps;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class PreviewStep : UserControl
{
    public PreviewStep()
    {
        // Without this load the control would stay empty.
        AvaloniaXamlLoader.Load(this);
    }
}
