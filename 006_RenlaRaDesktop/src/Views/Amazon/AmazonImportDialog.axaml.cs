/*
 * Avalonia user control code-behind; its constructor only loads the markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonImportDialog : UserControl
{
    public AmazonImportDialog()
    {
        InitializeComponent();
    }
}
