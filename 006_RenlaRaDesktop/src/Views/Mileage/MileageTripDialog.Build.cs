using Avalonia.Controls;
using Avalonia.Data;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageTripDialog
{
    /// <summary>
    /// The dialog has no markup; its layout is built in code by BuildLayout.
    /// </summary>
    private void InitializeComponent() => BuildLayout();

    /// <summary>
    /// A vehicle in the picker (a VehicleLookupDto), shown by its display name.
    /// </summary>
    private static Control BuildVehicleItem()
    {
        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        return name;
    }
}
