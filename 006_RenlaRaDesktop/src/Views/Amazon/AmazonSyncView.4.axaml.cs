/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;
namespace RenlaRa.Desktop.Views.Amazon;
public partial class AmazonSyncView : UserControl
{
    public AmazonSyncView()
    {
        InitializeComponent();
    }
}
