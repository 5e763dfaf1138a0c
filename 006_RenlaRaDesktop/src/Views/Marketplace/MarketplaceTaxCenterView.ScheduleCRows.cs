/*
 * Builds Schedule C display controls in code. One factory yields a right-aligned currency total
 * bound to YearNum. The other yields a three-column grid row showing a line label, its description
 * and a currency amount, taken from the row's ScheduleCLine, Description and Amount properties.
 * Both return untyped objects and bind by property name, so values come from whatever data context
 * the returned control inherits where it is placed.
 */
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
            /// Ignores its service provider argument. The TextBlock shows no value of its own until
            /// a data context supplying YearNum is present.
            /// </summary>
            public static object BuildHeadlineAmount(global::System.IServiceProvider _)
            {
                var amountText = new global::Avalonia.Controls.TextBlock
                {
                    FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                    HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                    Margin = new global::Avalonia.Thickness(0.0, 0.0, 8.0, 0.0)
                };
                var yearBinding = new global::Avalonia.Data.Binding("YearNum")
                {
                    // The currency format follows the current culture, so a YearNum of 1234.5
                    // shows as $1,234.50 under en-US.
                    StringFormat = "{0:C}"
                };
                amountText.Bind(global::Avalonia.Controls.TextBlock.TextProperty, yearBinding);
                return amountText;
            }

            public static object BuildLineRow(global::System.IServiceProvider _)
            {
                var grid = new global::Avalonia.Controls.Grid
                {
                    // The label column is a fixed 100 pixels, the description column takes all
                    // remaining width, and the amount column is sized to its text. For a 500-pixel
                    // row with a 90-pixel amount, the description gets 310.
                    ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions
                    {
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(100.0, global::Avalonia.Controls.GridUnitType.Pixel)),
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.0, global::Avalonia.Controls.GridUnitType.Star)),
                        new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(0.0, global::Avalonia.Controls.GridUnitType.Auto))
                    },
                    Margin = new global::Avalonia.Thickness(0.0, 4.0, 0.0, 4.0)
                };

                var label = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                // Placement comes from the attached Grid.Column property, so the order in which
                // children are added does not decide their column.
                global::Avalonia.Controls.Grid.SetColumn(label, 0);
                label.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("ScheduleCLine"));
                // The brush comes from a resource lookup that resolves once the label joins a tree
                // holding AccentPrimaryBrush, and it updates if that resource later changes.
                label.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, label.GetResourceObservable("AccentPrimaryBrush"));
                grid.Children.Add(label);

                var description = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                global::Avalonia.Controls.Grid.SetColumn(description, 1);
                description.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Description"));
                description.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, description.GetResourceObservable("TextPrimaryBrush"));
                grid.Children.Add(description);

                var amount = new global::Avalonia.Controls.TextBlock
                {
                    FontSize = 12.0,
                    FontWeight = global::Avalonia.Media.FontWeight.Medium,
                    HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right,
                    VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
                };
                global::Avalonia.Controls.Grid.SetColumn(amount, 2);
                amount.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Amount")
                {
                    // Uses the same culture-dependent currency format as the headline amount, and
                    // is right-aligned so figures line up across rows.
                    StringFormat = "{0:C}"
                });
                amount.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, amount.GetResourceObservable("TextPrimaryBrush"));
                grid.Children.Add(amount);

                return grid;
            }
        }
    }
}
