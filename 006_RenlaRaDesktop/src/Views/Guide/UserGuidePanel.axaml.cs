/*
 * Avalonia user control whose constructor builds its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Guide;

public partial class UserGuidePanel : UserControl
{
    public UserGuidePanel()
    {
        InitializeComponent();
    }
}
