/*
 * Avalonia view code-behind that turns a pointer press on an entry card into selecting that card's
 * mileage entry.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Mileage;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageLogView : UserControl
{
    public MileageLogView()
    {
        InitializeComponent();
    }

    private void OnEntryCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses from anything other than a Border bound to an entry item are ignored.
        if (sender is Border { DataContext: MileageEntryItemViewModel entry })
        {
            entry.Select();
        }
    }
}
