/*
 * Builds the header cell for one month column: a bordered horizontal row holding an income arrow,
 * the month label and a rollover icon. Each data binding names a MonthColumnHeader property and
 * sets no source, so it resolves against whatever DataContext the returned border gets from its
 * caller or parent. That object decides whether each icon shows and what colour the label takes.
 */
namespace RenlaRa.Desktop.Views.Budgets
{
    using global::Avalonia.Controls;
    using global::Avalonia.Interactivity;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media;
    using global::FluentIcons.Avalonia.Fluent;
    using global::FluentIcons.Common;
    using global::RenlaRa.Desktop.Models;
    using global::RenlaRa.Desktop.Services;
    using global::RenlaRa.Desktop.ViewModels;
    using global::RenlaRa.Domain.Entities;
    using System;

    public partial class AnnualBudgetView : UserControl
    {
        private Border CreateMonthColumnHeaders()
        {
            // Only the right and bottom edges get a thickness, so cells placed side by side and
            // stacked in rows draw one dividing line between neighbours instead of doubled
            // borders.
            var headerBorder = new Border
            {
                BorderThickness = new global::Avalonia.Thickness(0, 0, 1, 1),
                Padding = new global::Avalonia.Thickness(12, 8, 12, 8),
                Height = 40
            };
            // Dynamic resources let the brushes follow theme changes at runtime instead of being
            // fixed when the header is built.
            headerBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderMutedBrush"));
            headerBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));

            var contentPanel = new StackPanel
            {
                Orientation = global::Avalonia.Layout.Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
            };

            var incomeIcon = new SymbolIcon
            {
                Symbol = Symbol.ArrowDown,
                FontSize = 14
            };
            incomeIcon.Bind(global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticPositiveBrush"));
            ToolTip.SetTip(incomeIcon, "Income");
            // The income arrow shows only while IsIncome is true.
            incomeIcon.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding(nameof(MonthColumnHeader.IsIncome)));
            contentPanel.Children.Add(incomeIcon);

            var monthText = new TextBlock
            {
                FontWeight = global::Avalonia.Media.FontWeight.Medium,
                VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center
            };
            monthText.Bind(TextBlock.TextProperty, new global::Avalonia.Data.Binding(nameof(MonthColumnHeader.MonthText)));
            monthText.Bind(TextBlock.ForegroundProperty, new global::Avalonia.Data.Binding(nameof(MonthColumnHeader.IsIncome))
            {
                // The converter is looked up once, when the header is built, from this view's
                // resource scope; it turns the IsIncome flag into the label's brush.
                Converter = this.FindResource("IncomeToBrushConverter") as global::Avalonia.Data.Converters.IValueConverter
            });
            contentPanel.Children.Add(monthText);

            var rolloverIcon = new SymbolIcon
            {
                Symbol = Symbol.ArrowClockwise,
                FontSize = 12
            };
            rolloverIcon.Bind(global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
            ToolTip.SetTip(rolloverIcon, "Rollover enabled");
            // The rollover icon shows only while IsRolloverEnabled is true, whatever the income
            // flag is.
            rolloverIcon.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding(nameof(MonthColumnHeader.IsRolloverEnabled)));
            contentPanel.Children.Add(rolloverIcon);

            headerBorder.Child = contentPanel;
            return headerBorder;
        }
    }
}
