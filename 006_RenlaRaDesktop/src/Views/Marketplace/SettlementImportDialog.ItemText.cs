/*
 * Builds a text block whose text follows the DisplayName property of whatever object becomes its
 * data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace RenlaRa.Desktop.Views.Marketplace
{
    public partial class SettlementImportDialog : Window
    {
        // The constructor is in SettlementImportDialog.axaml.cs.

        private static TextBlock BuildItemText()
        {
            var text = new TextBlock();
            // The path is a string looked up at runtime, so renaming DisplayName raises no compile
            // error.
            text.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            return text;
        }
    }
}
