/*
 * Maps each builder name InitializeLayout uses onto a shared row, card, panel or cell builder, so
 * both settlement grids and the card layouts reuse one set of cell code. Instance builders make
 * their template lambdas capture the view.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

// The builders InitializeLayout (MarketplaceDashboardView.Layout.cs) names, joined to the row,
// card and cell builders of the other pieces.
public partial class MarketplaceDashboardView
{
    private static Control BuildSummaryListItem() => OfferRowTemplates.BuildOfferRow();

    private static Panel BuildCompactCardsPanel() => BuildCardsPanel();

    private static Control BuildCompactCard() => BuildSettlementCard();

    private static Panel BuildLargeCardsPanel() => OfferRowTemplates.BuildItemsPanel();

    /// <summary>
    /// Large cards reuse the platform card, which returns a new tree per call, so each summary gets
    /// its own card.
    /// </summary>
    private static Control BuildLargeCard() => BuildPlatformCard();

    private Control BuildPendingNetPayoutCell() => CreateSignedAmountCell("NetPayout");

    private static Control BuildPendingLinesCell() => CreateRightAlignedCell("TotalLines", null);

    private static Control BuildPendingUnmappedCell()
    {
        var textBlock = CreateRightAlignedCell("UnmappedLines", null);
        // The warning brush is looked up from the cell's place in the tree, so it resolves once
        // the cell is attached.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticWarningBrush"));
        return textBlock;
    }

    private Control BuildRecentGrossCell() => BuildGrossSalesCell();

    private static Control BuildRecentFeesCell() => CreateBrushedAmountCell("TotalFees", "SemanticErrorBrush");

    private Control BuildRecentNetCell() => BuildNetPayoutCell();

    private Control BuildRecentActionsCell() => BuildViewDetailsButton();
}
