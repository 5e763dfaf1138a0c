/*
 * Builds the objects that the view's markup needs: a dialog, value converters, and a panel for the
 * item list. Each factory makes a new instance on every call. Some converters are first set up
 * with resource key names or thickness values.
 */
#pragma warning disable 1591

namespace RenlaRa.Desktop.Views.Scheduled
{
    using global::Avalonia.Controls;
    using RenlaRa.Desktop.Converters;

    /// <summary>
    /// Shows scheduled transactions.
    /// </summary>
    public partial class ScheduledTransactionsView : UserControl
    {
        private static object CreateScheduledTransactionDialog()
        {
            var obj = new ScheduledTransactionDialog();
            return obj;
        }

        private static object CreateMoneyToColorConverter()
        {
            return new MoneyToColorConverter();
        }

        private static object CreateBoolToVisibilityConverter()
        {
            return new BoolToVisibilityConverter();
        }

        /// <summary>
        /// For a true value the converter gets the accent brush key, and for false the muted border
        /// key, so the two states of the border use different resources.
        /// </summary>
        private static object CreateSelectionBorderBrushConverter()
        {
            var obj = new BoolToColorConverter();
            obj.TrueColorKey = "AccentPrimaryBrush";
            obj.FalseColorKey = "BorderMutedBrush";
            return obj;
        }

        private static object CreateSelectionBackgroundConverter()
        {
            var obj = new BoolToColorConverter();
            obj.TrueColorKey = "AccentPrimaryMutedBrush";
            obj.FalseColorKey = "SurfaceBrush";
            return obj;
        }

        /// <summary>
        /// A true value maps to a thickness of 2 and a false value to 1.
        /// </summary>
        private static object CreateSelectionThicknessConverter()
        {
            var obj = new BoolToThicknessConverter();
            obj.SelectedThickness = 2D;
            obj.DefaultThickness = 1D;
            return obj;
        }

        /// <summary>
        /// Items in the panel stack with 8 units of space between them.
        /// </summary>
        private static StackPanel CreateItemsPanel()
        {
            var obj = new StackPanel();
            obj.Spacing = 8D;
            return obj;
        }
    }
}
