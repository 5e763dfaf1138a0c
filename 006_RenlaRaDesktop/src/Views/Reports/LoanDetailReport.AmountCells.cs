/*
 * Builds the right-aligned, monospace currency cells for the report's amount columns. The four
 * variants differ only in which property they bind and which foreground resource they use, and all
 * of them go through one shared builder.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class LoanDetailReport : UserControl
{
    // ── Amount cells (voided / reversed / processing / open) ──────────────

    private static TextBlock BuildStampVoidedCell()
        => BuildAmountCell("StampVoided", "SemanticSuccessBrush");

    private static TextBlock BuildStampReversedCell()
        => BuildAmountCell("StampReversed", "SemanticWarningBrush");

    private static TextBlock BuildStampProcessingCell()
        => BuildAmountCell("StampProcessing", "TextSecondaryBrush");

    /// <summary>
    /// Passing null skips the foreground binding, so open amounts keep the inherited text colour.
    /// </summary>
    private static TextBlock BuildStampOpenCell()
        => BuildAmountCell("StampOpen", null);

    private static TextBlock BuildAmountCell(string propertyPath, string? foregroundKey)
    {
        var textBlock = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };

        // C2 uses the current culture's currency format with two decimals, so 1234.5 shows as
        // "$1,234.50" under en-US.
        textBlock.Bind(TextBlock.TextProperty,
            new Binding(propertyPath) { StringFormat = "{0:C2}" });
        // Resource observables resolve once the cell joins the tree and update when the resource
        // changes, such as on a theme switch.
        textBlock.Bind(TextBlock.FontFamilyProperty,
            textBlock.GetResourceObservable("MonospaceFont"));

        if (foregroundKey is not null)
            textBlock.Bind(TextBlock.ForegroundProperty,
                textBlock.GetResourceObservable(foregroundKey));

        return textBlock;
    }
}
