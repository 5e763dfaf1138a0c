using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

// The cell builders the grids of SettlementDetailView.Layout.cs name, made from the amount and
// percent cells of SettlementDetailView.ConstructorAndCells.cs.
public partial class SettlementDetailView
{
    private Control BuildLineAmountCell() => CreateAmountCell("Amount");
    private Control BuildDepositAmountCell() => CreateAmountCell("Amount");
    private Control BuildDepositVarianceCell() => CreateAmountCell("Variance");
    private Control BuildDepositConfidenceCell() => CreatePercentCell("Confidence");
}
