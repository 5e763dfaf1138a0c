/*
 * Creates the price history control and fills it from its XAML markup when it is constructed.
 */
namespace RenlaRa.Desktop.Views.Investments;


using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;

using RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// Interaction logic for <see cref="PriceHistoryView"/>.
/// </summary>
public partial class PriceHistoryView : UserControl
{
    public PriceHistoryView()
    {
        // Child controls declared in the markup exist only after this load.
        AvaloniaXamlLoader.Load(this);
    }
}
