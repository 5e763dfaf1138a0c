/*
 * Backs an Avalonia user control whose constructor loads its layout from the matching XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class FileSelectionStep : UserControl
{
    public FileSelectionStep()
    {
        InitializeComponent();
    }
}
