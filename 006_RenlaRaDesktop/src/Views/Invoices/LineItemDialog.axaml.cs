/*
 * Defines a user control whose only behavior is loading its Avalonia markup on construction.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.Views.Invoices
{
    public partial class LineItemDialog : UserControl
    {
        public LineItemDialog()
        {
            // Controls declared in the markup exist only after this call.
            InitializeComponent();
        }
    }
}
