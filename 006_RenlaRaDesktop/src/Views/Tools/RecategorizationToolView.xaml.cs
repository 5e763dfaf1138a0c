/*
 * Code-behind for an Avalonia user control; its constructor only loads the layout defined in XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Tools
{
    /// <summary>
    /// Interaction logic for RecategorizationToolView.xaml
    /// </summary>
    public partial class RecategorizationToolView : UserControl
    {
        public RecategorizationToolView()
        {
            // Loads the XAML layout, so it must run before any code uses the named child controls.
            InitializeComponent();
        }
    }
}
