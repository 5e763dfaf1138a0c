/*
 * Avalonia user control whose constructor only loads its paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class VehicleManagementView : UserControl
{
    public VehicleManagementView()
    {
        // Builds the child controls declared in the markup file.
        InitializeComponent();
    }
}
