using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class VehicleManagementView
{
    /// <summary>
    /// The view has no markup; its layout is built in code by BuildLayout.
    /// </summary>
    private void InitializeComponent() => BuildLayout();

    /// <summary>
    /// The vehicle list's item is the card VehicleManagementView.cs builds.
    /// </summary>
    private static Control BuildVehicleItem() => BuildVehicleCard();
}
