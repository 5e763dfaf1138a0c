/*
 * Avalonia user control whose only code loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageTripDialog : UserControl
{
    public MileageTripDialog()
    {
        // Without this call, the control shows none of its declared children.
        InitializeComponent();
    }
}
