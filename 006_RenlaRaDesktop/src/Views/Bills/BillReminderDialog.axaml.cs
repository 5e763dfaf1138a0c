/*
 * Avalonia user control whose constructor loads the layout from its paired AXAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Bills;

public partial class BillReminderDialog : UserControl
{
    public BillReminderDialog()
    {
        InitializeComponent();
    }
}
