/*
 * Builds the controls shown in the cells of a transaction list: a coloured method tag, two
 * attachment icons, amount text, a transaction count and total, and an inline money editor. Each
 * static builder takes a service provider, creates a control, sets its properties and bindings
 * between BeginInit and EndInit, and returns it as object. Most bindings read properties of the
 * data context the control inherits. Two builders first fetch the root TransactionListView from
 * the provider so its event handlers can be attached to the new controls.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Transactions
{
    public partial class TransactionListView : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_255
        {
            private static TransactionListView GetRootView(IServiceProvider sp)
            {
                // The cast on the next line throws if the root object is not a
                // TransactionListView.
                var provider = (IRootObjectProvider)sp.GetService(typeof(IRootObjectProvider));
                return (TransactionListView)provider.RootObject;
            }

            public static object Build_28(IServiceProvider sp)
            {
                var border = new Border();
                // BeginInit defers initialization until the matching EndInit at the end of the
                // method, so the child, bindings and properties are applied as one batch.
                border.BeginInit();
                // The tag is visible only while the row's HasMethodTag is true.
                border.Bind(Visual.IsVisibleProperty, new Binding("HasMethodTag"));
                // The colour comes from the row's Category through the converter, so each category
                // can have its own tag colour.
                border.Bind(Border.BackgroundProperty, new Binding("Category")
                {
                    Converter = TransactionConverters.CategoryMethodToBrushConverter
                });
                border.CornerRadius = new CornerRadius(3.0d, 3.0d, 3.0d, 3.0d);
                border.Padding = new Thickness(4.0d, 1.0d, 4.0d, 1.0d);
                border.HorizontalAlignment = HorizontalAlignment.Center;
                border.VerticalAlignment = VerticalAlignment.Center;
                border.Bind(ToolTip.TipProperty, new Binding("MethodTooltip"));

                var tagText = new TextBlock();
                tagText.BeginInit();
                // The text is attached as the border's child inside the border's init scope,
                // before its own properties are set.
                border.Child = tagText;
                tagText.Bind(TextBlock.TextProperty, new Binding("MethodTag"));
                tagText.FontSize = 10.0d;
                tagText.FontWeight = FontWeight.SemiBold;
                // The value is ARGB: alpha FF with white channels gives opaque white text over the
                // coloured background.
                tagText.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
                tagText.EndInit();

                border.EndInit();
                return border;
            }

            public static object Build_29(IServiceProvider sp)
            {
                var icon = new FluentIcons.Avalonia.Fluent.SymbolIcon();
                icon.BeginInit();
                icon.Symbol = FluentIcons.Common.Symbol.Attach;
                icon.FontSize = 14.0d;
                icon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
                    new DynamicResourceExtension("TextSecondaryBrush"));
                icon.HorizontalAlignment = HorizontalAlignment.Center;
                ToolTip.SetTip(icon, "Has Attachments");
                icon.EndInit();
                return icon;
            }

            public static object Build_30(IServiceProvider sp)
            {
                // The root view is needed so that presses on this panel are handled by the view
                // instance.
                var root = GetRootView(sp);
                var panel = new Panel();
                panel.BeginInit();
                // Registering for both Direct and Bubble routing also catches presses raised on
                // the child icon that bubble up to the panel.
                panel.AddHandler(InputElement.PointerPressedEvent,
                    root.AttachmentIcon_PointerPressed,
                    RoutingStrategies.Direct | RoutingStrategies.Bubble);
                // Alpha 00 makes the background fully transparent. A non-null background still
                // makes the whole panel area respond to the pointer, not just the icon.
                panel.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                panel.Cursor = new Cursor(StandardCursorType.Hand);

                var icon = new FluentIcons.Avalonia.Fluent.SymbolIcon();
                icon.BeginInit();
                panel.Children.Add(icon);
                icon.Symbol = FluentIcons.Common.Symbol.Attach;
                icon.FontSize = 14.0d;
                icon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
                    new DynamicResourceExtension("AccentPrimaryBrush"));
                icon.HorizontalAlignment = HorizontalAlignment.Center;
                // When HasAttachments is false, the icon is hidden, but the panel keeps its hand
                // cursor and press handler.
                icon.Bind(Visual.IsVisibleProperty, new Binding("HasAttachments"));
                // The count is formatted into the tooltip; for example, an AttachmentCount of 3
                // shows "3 attachment(s)".
                icon.Bind(ToolTip.TipProperty, new Binding("AttachmentCount")
                {
                    StringFormat = "{0} attachment(s)"
                });
                icon.EndInit();

                panel.EndInit();
                return panel;
            }

            public static object Build_31(IServiceProvider sp)
            {
                var text = new TextBlock();
                text.BeginInit();
                text.Bind(TextBlock.TextProperty, new Binding("Amount")
                {
                    Converter = (IValueConverter)new StaticResourceExtension("AmountToStringConverter").ProvideValue(sp)
                });
                // The same Amount value drives both the displayed text and its colour, through two
                // separate converters.
                text.Bind(TextBlock.ForegroundProperty, new Binding("Amount")
                {
                    Converter = (IValueConverter)new StaticResourceExtension("AmountToBrushConverter").ProvideValue(sp)
                });
                text.FontWeight = FontWeight.Medium;
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(0.0d, 0.0d, 8.0d, 0.0d);
                text.EndInit();
                return text;
            }

            public static object Build_32(IServiceProvider sp)
            {
                var text = new TextBlock();
                text.BeginInit();
                // FindAncestor walks up to the nearest DataGrid and reads TransactionCount from
                // that grid's DataContext, not from the row item.
                text.Bind(TextBlock.TextProperty, new Binding("DataContext.TransactionCount")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(DataGrid)
                    }
                });
                text.FontSize = 12.0d;
                text.FontWeight = FontWeight.Medium;
                text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(0.0d, 0.0d, 8.0d, 0.0d);
                text.EndInit();
                return text;
            }

            public static object Build_33(IServiceProvider sp)
            {
                var text = new TextBlock();
                text.BeginInit();
                // TotalAmount is shown without a converter, and its colour is always the
                // negative-money brush, whatever the sign of the value.
                text.Bind(TextBlock.TextProperty, new Binding("TotalAmount"));
                text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("MoneyNegativeBrush"));
                text.FontWeight = FontWeight.Medium;
                text.HorizontalAlignment = HorizontalAlignment.Right;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(0.0d, 0.0d, 8.0d, 0.0d);
                text.EndInit();
                return text;
            }

            public static object Build_34(IServiceProvider sp)
            {
                var root = GetRootView(sp);
                var editor = new InlineMoneyEditor();
                editor.BeginInit();
                // TwoWay mode writes amounts edited in the control back to the row's Amount
                // property.
                editor.Bind(InlineMoneyEditor.AmountProperty, new Binding("Amount")
                {
                    Mode = BindingMode.TwoWay
                });
                editor.HorizontalAlignment = HorizontalAlignment.Right;
                editor.Margin = new Thickness(0.0d, 0.0d, 8.0d, 0.0d);
                // Each editor that is built adds its own subscription to the root view's handler.
                editor.EditComplete += root.InlineChargeEditor_EditComplete;
                editor.EndInit();
                return editor;
            }
        }
    }
}
