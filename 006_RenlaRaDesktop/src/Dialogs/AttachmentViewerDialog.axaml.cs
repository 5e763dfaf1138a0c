/*
 * Avalonia user control whose constructor just builds its content from the paired XAML.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Dialogs;

public partial class AttachmentViewerDialog : UserControl
{
    public AttachmentViewerDialog()
    {
        // Without this call, the control shows no XAML-defined content.
        InitializeComponent();
    }
}
