/*
 * Avalonia user control whose constructor loads its markup-defined layout at construction.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Customers
{
    public partial class CustomerEditorDialog : UserControl
    {
        public CustomerEditorDialog()
        {
            InitializeComponent();
        }
    }
}
