/*
 * Builds the price-history control from its XAML markup, and marks its construction as relying on
 * reflection and runtime code generation under trimming and Native AOT.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Investments;
using System.Diagnostics.CodeAnalysis;

namespace RenlaRa.Desktop.Views.Investments;

public partial class PriceHistoryView : UserControl
{
    [RequiresUnreferencedCode("PriceHistoryView uses Avalonia XAML bindings that may require reflection on unreferenced code.")]
    [RequiresDynamicCode("Avalonia XAML compiled bindings call Type.MakeGenericType, which requires runtime code generation not available under Native AOT.")]
    public PriceHistoryView()
    {
        // Loads the XAML-declared content into this control; without this call the view shows none
        // of its markup.
        InitializeComponent();
    }
}
