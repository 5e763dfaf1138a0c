/*
 * Static templates that build the trip dialog, vehicle view and items panel only when invoked,
 * each call creating a fresh control.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageLogView : UserControl
{
    // Deferred content declared in the view's markup.
    private static readonly FuncTemplate<Control> TripDialogTemplate =
        new(() => new MileageTripDialog());

    private static readonly FuncTemplate<Control> VehicleManagementTemplate =
        new(() => new VehicleManagementView());

    /// <summary>
    /// Stack items with 8 units between them.
    /// </summary>
    private static readonly FuncTemplate<Panel?> SpacedItemsPanelTemplate =
        new(() => new StackPanel { Spacing = 8 });
}
