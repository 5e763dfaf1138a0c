/*
 * Builds, in code rather than markup, the card shown for one payee in the category tools dialog: a
 * selection checkbox, the payee name with its counts, a category picker for the fix, a
 * per-category breakdown list and an apply button. Every binding uses a plain path with no source,
 * so each one resolves against the row's DataContext. That context must expose IsSelected,
 * PayeeName, TransactionCount, CategoryCount, Categories, FixCategoryId, Breakdown,
 * ApplyFixCommand and IsApplying. Brushes come from named resources through BindResource, so the
 * card follows resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryToolsDialog : UserControl
{
    public CategoryToolsDialog()
    {
        // Loads the dialog's paired XAML markup and must run before any named control from it is
        // used.
        InitializeComponent();
    }

    private partial class PayeeFixTemplate
    {
        /// <summary>
        /// Returns the root Border as object. The serviceProvider is not used here directly and is
        /// only handed on to BuildItemsPanel and BuildBreakdownItem for the breakdown list.
        /// </summary>
        public static object BuildPayeeRow(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(8, 8, 8, 8),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 8)
            };
            // Colours are bound to resource keys instead of fixed brushes so the card picks up
            // whatever the current resources define.
            BindResource(border, Border.BackgroundProperty, "BackgroundSecondaryBrush");
            BindResource(border, Border.BorderBrushProperty, "BorderDefaultBrush");

            // Columns 1 and 3 are fixed 12-pixel gutters, giving the layout checkbox | gap |
            // stretching content | gap | fix controls. Rows hold the header, the breakdown list
            // and the apply button, in that order.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                ColumnDefinitions = new ColumnDefinitions("Auto,12,*,12,Auto")
            };
            border.Child = grid;

            var selectCheckBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(selectCheckBox, 0);
            Grid.SetColumn(selectCheckBox, 0);
            // TwoWay writes a tick back to IsSelected, so the row's selection state lives in the
            // data item, not in the control.
            selectCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            grid.Children.Add(selectCheckBox);

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetRow(headerPanel, 0);
            Grid.SetColumn(headerPanel, 2);
            grid.Children.Add(headerPanel);

            var payeeText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            payeeText.Bind(TextBlock.TextProperty, new Binding("PayeeName"));
            BindResource(payeeText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            headerPanel.Children.Add(payeeText);

            var transactionCountText = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            // With TransactionCount 5, the text reads "(5 transactions)".
            transactionCountText.Bind(TextBlock.TextProperty, new Binding("TransactionCount") { StringFormat = "({0} transactions)" });
            BindResource(transactionCountText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            headerPanel.Children.Add(transactionCountText);

            var categoryCountText = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            categoryCountText.Bind(TextBlock.TextProperty, new Binding("CategoryCount") { StringFormat = "· {0} categories" });
            BindResource(categoryCountText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            headerPanel.Children.Add(categoryCountText);

            var fixPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetRow(fixPanel, 0);
            Grid.SetColumn(fixPanel, 4);
            grid.Children.Add(fixPanel);

            var fixLabel = new TextBlock
            {
                Text = "Fix to:",
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(fixLabel, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            fixPanel.Children.Add(fixLabel);

            var categoryPicker = new CategoryAutoComplete
            {
                Watermark = "Search category...",
                IncludeNoCategoryOption = false,
                MinWidth = 250
            };
            // The picker gets its list from the row's Categories. It hides the no-category entry,
            // so a fix always targets a real category.
            categoryPicker.Bind(CategoryAutoComplete.CategoriesProperty, new Binding("Categories"));
            categoryPicker.Bind(CategoryAutoComplete.SelectedCategoryIdProperty, new Binding("FixCategoryId"));
            fixPanel.Children.Add(categoryPicker);

            var breakdownList = new ItemsControl
            {
                Margin = new Thickness(0, 8, 0, 0),
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel?)BuildItemsPanel(serviceProvider)),
                ItemTemplate = new FuncDataTemplate<PayeeCategoryBreakdownDto>((_, _) => (Control)BuildBreakdownItem(serviceProvider))
            };
            Grid.SetRow(breakdownList, 1);
            Grid.SetColumn(breakdownList, 2);
            // Spanning columns 2 to 4 lines the list up under the header and fix panel, leaving
            // the checkbox column empty below row 0.
            Grid.SetColumnSpan(breakdownList, 3);
            breakdownList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Breakdown"));
            grid.Children.Add(breakdownList);

            var applyButton = new Button
            {
                Padding = new Thickness(10, 4, 10, 4),
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 6, 0, 0)
            };
            Grid.SetRow(applyButton, 2);
            Grid.SetColumn(applyButton, 2);
            Grid.SetColumnSpan(applyButton, 3);
            // Through the command binding, the button's enabled state follows ApplyFixCommand's
            // CanExecute.
            applyButton.Bind(Button.CommandProperty, new Binding("ApplyFixCommand"));
            applyButton.Classes.Add("accent");
            ToolTip.SetTip(applyButton, "Apply fix for this payee only");
            grid.Children.Add(applyButton);

            var buttonContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            applyButton.Content = buttonContent;

            var applyIcon = new SymbolIcon
            {
                Symbol = (Symbol)81,
                FontSize = 12
            };
            // A leading "!" in an Avalonia binding path negates the boolean. When IsApplying is
            // false the icon and "Apply Fix" show. When it is true the ring and "Applying..." show
            // instead, so exactly one pair is visible.
            applyIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsApplying"));
            buttonContent.Children.Add(applyIcon);

            var busyRing = new FluentAvalonia.UI.Controls.ProgressRing
            {
                Width = 12,
                Height = 12,
                IsIndeterminate = true
            };
            busyRing.Bind(Visual.IsVisibleProperty, new Binding("IsApplying"));
            buttonContent.Children.Add(busyRing);

            var applyText = new TextBlock { Text = "Apply Fix" };
            applyText.Bind(Visual.IsVisibleProperty, new Binding("!IsApplying"));
            buttonContent.Children.Add(applyText);

            var applyingText = new TextBlock { Text = "Applying..." };
            applyingText.Bind(Visual.IsVisibleProperty, new Binding("IsApplying"));
            buttonContent.Children.Add(applyingText);

            return border;
        }

        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            // GetResourceObservable resolves the key from this control's position in the resource
            // scope. It pushes a new value when that resource changes, so the property keeps
            // tracking the resource rather than holding a one-time lookup.
            control.Bind(property, control.GetResourceObservable(key));
        }
    }
}
