/*
 * Avalonia user control whose constructor builds its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Services;

public partial class ServiceEditorDialog : UserControl
{
    public ServiceEditorDialog()
    {
        InitializeComponent();
    }
}
