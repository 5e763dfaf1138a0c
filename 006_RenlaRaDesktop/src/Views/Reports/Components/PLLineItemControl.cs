/*
 * Avalonia user control whose constructor only runs its generated InitializeComponent setup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports.Components
{
    public partial class PLLineItemControl : UserControl
    {
        public PLLineItemControl()
        {
            this.InitializeComponent();
        }
    }
}
