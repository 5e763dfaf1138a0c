/*
 * Avalonia window whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonCaptureWindow : Window
{
    public AmazonCaptureWindow()
    {
        InitializeComponent();
    }
}
