/*
 * Builds in code the small pieces of the transaction filter panel: a tab header with an icon and a
 * label, status text blocks, count text blocks, and a summary that switches between a count and a
 * separator. Each builder returns a new control whose bindings name their source properties as
 * strings. Those paths resolve against whatever DataContext the control inherits once it is placed
 * in the tree. Only the tab builder depends on the panel, which it uses for a resource lookup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Transactions.Components
{
    public partial class TransactionFilterPanel : UserControl
    {
        /// <summary>
        /// Static factories with no fields, so repeated calls never share control instances.
        /// </summary>
        private static class LayoutTemplates
        {
            /// <summary>
            /// Creates a new converter on each call and exposes it only as object.
            /// </summary>
            public static object CreateExpandChevronConverter()
            {
                return new BoolToExpandChevronConverter();
            }

            public static object CreateHexToBrushConverter()
            {
                return new HexStringToBrushConverter();
            }

            public static Control BuildFilterTab(TransactionFilterPanel root)
            {
                var panel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8.0d
                };

                var icon = new SymbolIcon();
                icon.Bind(SymbolIcon.SymbolProperty, new Binding("Icon"));
                icon.FontSize = 14.0d;
                // If root is null, or the "HexToBrushConverter" resource is missing or is not an
                // IValueConverter, the converter ends up null and the binding passes IsSelected
                // through unconverted.
                icon.Bind(FAIconElement.ForegroundProperty, new Binding("IsSelected")
                {
                    Converter = root?.FindResource("HexToBrushConverter") as IValueConverter
                });
                panel.Children.Add(icon);

                var label = new TextBlock();
                label.Bind(TextBlock.TextProperty, new Binding("Label"));
                label.VerticalAlignment = VerticalAlignment.Center;
                panel.Children.Add(label);

                return panel;
            }

            public static Control BuildBackendStatus()
            {
                var text = new TextBlock();
                // The bound value is shown as plain text, so a bool appears as True or False.
                text.Bind(TextBlock.TextProperty, new Binding("BackendConnected"));
                return text;
            }

            public static Control BuildFilteredStatus()
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding("IsFiltered"));
                return text;
            }

            public static Control BuildActiveFilterSummary()
            {
                var panel = new Panel();

                var count = new TextBlock();
                count.Bind(TextBlock.TextProperty, new Binding("ActiveFilterCount"));
                count.FontSize = 12.0d;
                // The leading ! negates the bound bool. When IsExpanded is true, the count is
                // hidden and the separator below is shown, and when it is false the reverse holds,
                // so the shared Panel shows one of them at a time.
                count.Bind(Visual.IsVisibleProperty, new Binding("!IsExpanded"));
                panel.Children.Add(count);

                var separator = new Separator();
                separator.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
                // The -8 left and right margins let the separator reach 8 units past each side of
                // its container.
                separator.Margin = new Thickness(-8.0d, 2.0d, -8.0d, 2.0d);
                // A dynamic resource keeps the background in step if BorderDefaultBrush is
                // redefined at runtime, for example by a theme change.
                separator.Bind(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("BorderDefaultBrush"));
                panel.Children.Add(separator);

                return panel;
            }

            /// <summary>
            /// This builder and the two below differ only in their binding path, each producing a
            /// 12-point text block.
            /// </summary>
            public static Control BuildTotalCount()
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding("TotalCount"));
                text.FontSize = 12.0d;
                return text;
            }

            public static Control BuildPayoutCount()
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding("PayoutCount"));
                text.FontSize = 12.0d;
                return text;
            }

            public static Control BuildDepositCount()
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding("DepositCount"));
                text.FontSize = 12.0d;
                return text;
            }
        }
    }
}
