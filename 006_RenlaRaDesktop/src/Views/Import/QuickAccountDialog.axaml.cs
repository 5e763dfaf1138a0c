/*
 * Avalonia user control whose constructor only calls InitializeComponent to build its
 * markup-defined content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Import;

public partial class QuickAccountDialog : UserControl
{
    public QuickAccountDialog()
    {
        InitializeComponent();
    }
}
