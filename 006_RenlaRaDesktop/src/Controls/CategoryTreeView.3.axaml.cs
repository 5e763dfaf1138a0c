/*
 * Registers four value converters in this control's own resource dictionary under string keys, so
 * its markup bindings can find them by key.
 */
using Avalonia;
using Avalonia.Controls;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Controls;

public partial class CategoryTreeView : UserControl
{
    private void AddConverterResources()
    {
        // Setting by indexer replaces an entry with the same key, so repeated calls swap in new
        // instances instead of failing.
        Resources["LevelToMarginConverter"] = new LevelToMarginConverter();
        Resources["HasChildrenToFontWeightConverter"] = new HasChildrenToFontWeightConverter();
        Resources["GreaterThanZeroConverter"] = new GreaterThanZeroConverter();
        Resources["ResourceKeyToBrushConverter"] = new ResourceKeyToBrushConverter();
    }
}
