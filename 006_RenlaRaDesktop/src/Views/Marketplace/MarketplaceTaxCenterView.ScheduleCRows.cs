#pragma warning disable 1591

namespace RenlaRa.Desktop.Views.Marketplace
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Imaging;
    using global::Avalonia.Styling;

    public partial class MarketplaceTaxCenterView : global::Avalonia.Controls.UserControl
    {
        
        private partial class ScheduleCTemplates
        {
            /// <summary>
            /// Builds the headline figure. The bound YearNum value is shown in the current
            /// culture's currency format.
            /// </summary>
            public static object BuildHeadlineAmount(global::System.IServiceProvider _)
            {
                var __default = new global::Avalonia.Controls.TextBlock
                {
                    FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                    HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                    Margin = new global::Avalonia.Thickness(0.0, 0.0, 8.0, 0.0)
                };
                var __1 = new global::Avalonia.Data.Binding("YearNum")
                {
                    StringFormat = "{0:C}"
                };
                __default.Bind(global::Avalonia.Controls.TextBlock.TextProperty, __1);
                return __default;
            }

            /// <summary>
            /// Builds one breakdown row. Name, Description and Amount are resolved against the
            /// row's data context when bound.
            /// </summary>
            public static object BuildLineRow(global::System.IServiceProvider _)
            {
                var __grid = new global::Avalonia.Controls.Grid
                {
                    ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions
                    {
                        // Columns are a fixed 100 px label, a star description that takes the
                        // leftover width, and an auto amount sized to its text. The amount
                        // therefore stays fully visible, and longer labels do not widen their
                        // column.
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(100.0, global::Avalonia.Controls.GridUnitType.Pixel)),
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.0, global::Avalonia.Controls.GridUnitType.Star)),
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(0.0, global::Avalonia.Controls.GridUnitType.Auto))
                    },
                    Margin = new global::Avalonia.Thickness(0.0, 4.0, 0.0, 4.0)
                };

                var __label = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                // The column comes from Grid.SetColumn, not from the order children are added.
                global::Avalonia.Controls.Grid.SetColumn(__label, 0);
                __label.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("ScheduleCLine"));
                // Binding the brush to the resource observable re-colours the text when the
                // theme's AccentPrimaryBrush changes. A fixed lookup here would not update.
                __label.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, __label.GetResourceObservable("AccentPrimaryBrush"));
                __grid.Children.Add(__label);

                var __description = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                global::Avalonia.Controls.Grid.SetColumn(__description, 1);
                __description.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Description"));
                __description.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, __description.GetResourceObservable("TextPrimaryBrush"));
                __grid.Children.Add(__description);

                var __amount = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    FontWeight = global::Avalonia.Media.FontWeight.Medium,
                    HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                global::Avalonia.Controls.Grid.SetColumn(__amount, 2);
                // Amount is formatted as currency like the headline, so both figures read alike.
                __amount.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Amount")
                {
                    StringFormat = "{0:C}"
                });
                __amount.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, __amount.GetResourceObservable("TextPrimaryBrush"));
                __grid.Children.Add(__amount);

                return __grid;
            }
        }
    }
}
