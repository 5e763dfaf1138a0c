/*
 * Avalonia user control whose content is built from its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Controls
{
    public partial class RecentFileCard : UserControl
    {
        public RecentFileCard()
        {
            // Must run first; named child controls are unset until it returns.
            InitializeComponent();
        }
    }
}
