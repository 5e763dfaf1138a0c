/*
 * Code-behind for a user control whose constructor builds it from its paired XAML markup.
 */
using Avalonia.Controls;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Placeholders;

public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        InitializeComponent();
    }
}
