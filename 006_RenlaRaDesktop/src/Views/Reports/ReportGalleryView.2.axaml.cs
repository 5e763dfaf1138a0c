/*
 * Builds the Reports gallery view in code. PopulateLayout sets automation metadata, registers a
 * converter resource and adds the styles from AddStyles, then fills a two-row grid with a header
 * and a scrolling gallery. The header's three mode buttons share ChangeDisplayModeCommand, each
 * passing its own ReportDisplayMode, and each takes an "active" class from a boolean view-model
 * property. The same three booleans decide which of the gallery's three overlapping ItemsControls
 * is visible. The data context therefore has to expose Groups, AllCards, IsLargeCardsMode,
 * IsCompactCardsMode, IsListMode and the command.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports
{
    public partial class ReportGalleryView : UserControl
    {
        /// <summary>
        /// Maps each group style class to the resource key of its brush. AddStyles walks this table
        /// twice, once for titles and once for icons, so one new row colors both for a new group.
        /// For example, a TextBlock with classes "report-title" and "group-tax" inside a card
        /// button gets ReportGroupTaxBrush.
        /// </summary>
        private static readonly (string GroupClass, string BrushKey)[] GroupBrushes =
        {
            ("group-spending", "ReportGroupSpendingBrush"),
            ("group-income", "ReportGroupIncomeBrush"),
            ("group-tax", "ReportGroupTaxBrush"),
            ("group-debt", "ReportGroupDebtBrush"),
            ("group-investments", "ReportGroupInvestmentsBrush"),
            ("group-marketplace", "ReportGroupMarketplaceBrush"),
        };

        private static void PopulateLayout(IServiceProvider serviceProvider, ReportGalleryView view)
        {
            AutomationProperties.SetAutomationId(view, "ReportGalleryView");
            AutomationProperties.SetName(view, "Reports");

            // Registered on the view so that descendants can find the converter by this key
            // through the resource tree.
            view.Resources.Add("ReportIconConverter", new ReportIconConverter());

            AddStyles(view.Styles);

            var root = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
            };
            view.Content = root;

            root.Children.Add(CreateHeader());
            root.Children.Add(CreateGallery(serviceProvider));

            // The scope is attached after the whole content tree has been built. Completing it
            // closes the scope to further name registrations.
            var nameScope = new NameScope();
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }

        private static void AddStyles(Styles styles)
        {
            // Base look of a report card. The padding and stretch alignments let the card's
            // content fill the button instead of centering at its natural size.
            var cardStyle = new Style(x => x.OfType<Button>().Class("report-card-button"));
            cardStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush")));
            cardStyle.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")));
            cardStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1, 1, 1, 1)));
            cardStyle.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("RadiusLarge")));
            cardStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(20, 20, 20, 20)));
            cardStyle.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            cardStyle.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
            cardStyle.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            styles.Add(cardStyle);

            // The hover background is set on the template's PART_ContentPresenter, which is where
            // the theme applies its own pointer-over background. A setter on the Button alone
            // would be covered by the theme's presenter style.
            var cardHoverPresenterStyle = new Style(x => x.OfType<Button>().Class("report-card-button").Class(":pointerover")
                .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
            cardHoverPresenterStyle.Add(new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")));
            styles.Add(cardHoverPresenterStyle);

            var cardHoverStyle = new Style(x => x.OfType<Button>().Class("report-card-button").Class(":pointerover"));
            cardHoverStyle.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("AccentPrimaryBrush")));
            styles.Add(cardHoverStyle);

            // Disabled cards stay visible but fade to 60% opacity. The hand cursor from the base
            // style still applies.
            var cardDisabledStyle = new Style(x => x.OfType<Button>().Class("report-card-button").Class(":disabled"));
            cardDisabledStyle.Add(new Setter(Visual.OpacityProperty, 0.6));
            styles.Add(cardDisabledStyle);

            // One title rule per group. A title only takes a group color when it carries both
            // "report-title" and that group's class.
            foreach (var (groupClass, brushKey) in GroupBrushes)
            {
                var titleStyle = new Style(x => x.OfType<Button>().Class("report-card-button")
                    .Descendant().OfType<TextBlock>().Class("report-title").Class(groupClass));
                titleStyle.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(brushKey)));
                styles.Add(titleStyle);
            }

            // Same pairing as the title loop, but for SymbolIcon elements with the "report-icon"
            // class, using the icon's Foreground property.
            foreach (var (groupClass, brushKey) in GroupBrushes)
            {
                var iconStyle = new Style(x => x.OfType<Button>().Class("report-card-button")
                    .Descendant().OfType<SymbolIcon>().Class("report-icon").Class(groupClass));
                iconStyle.Add(new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension(brushKey)));
                styles.Add(iconStyle);
            }

            // Mode buttons are transparent by default. The "active" class, toggled by
            // CreateDisplayModeButton, swaps in the accent background.
            var displayModeStyle = new Style(x => x.OfType<Button>().Class("display-mode-btn"));
            displayModeStyle.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent));
            styles.Add(displayModeStyle);

            var displayModeActiveStyle = new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active"));
            displayModeActiveStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush")));
            styles.Add(displayModeActiveStyle);

            var displayModeActiveIconStyle = new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active")
                .Descendant().OfType<SymbolIcon>());
            displayModeActiveIconStyle.Add(new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush")));
            styles.Add(displayModeActiveIconStyle);
        }

        private static Control CreateHeader()
        {
            var header = new Border
            {
                Padding = new Thickness(32, 24, 32, 24),
                BorderThickness = new Thickness(0, 0, 0, 1),
            };
            // Row 0 is the Auto row, so the header takes only its own height and the gallery gets
            // the rest.
            Grid.SetRow(header, 0);
            header.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));

            // The star column holds the title, and the Auto column pushes the mode switcher to the
            // right edge.
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            };
            header.Child = headerGrid;

            var title = new TextBlock
            {
                Text = "Reports",
                FontSize = 28,
                FontWeight = FontWeight.SemiBold,
            };
            title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            headerGrid.Children.Add(title);

            var switcherBorder = new Border
            {
                CornerRadius = new CornerRadius(6, 6, 6, 6),
                Padding = new Thickness(2, 2, 2, 2),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(switcherBorder, 1);
            switcherBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
            headerGrid.Children.Add(switcherBorder);

            var switcher = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
            };
            switcherBorder.Child = switcher;

            // Each call supplies the mode passed to the command, a tooltip, an icon and the name
            // of the boolean that marks the button as active. These flag names must match the ones
            // CreateGallery binds for visibility.
            switcher.Children.Add(CreateDisplayModeButton(ReportDisplayMode.LargeCards, "Large cards", Symbol.Grid, "IsLargeCardsMode"));
            switcher.Children.Add(CreateDisplayModeButton(ReportDisplayMode.CompactCards, "Compact cards", Symbol.Table, "IsCompactCardsMode"));
            switcher.Children.Add(CreateDisplayModeButton(ReportDisplayMode.ListView, "List view", Symbol.TextBulletListSquare, "IsListMode"));

            return header;
        }

        private static Button CreateDisplayModeButton(ReportDisplayMode mode, string toolTip, Symbol symbol, string activeProperty)
        {
            // Because the mode travels as CommandParameter, a single command can serve all three
            // buttons.
            var button = new Button
            {
                CommandParameter = mode,
                Padding = new Thickness(6, 4, 6, 4),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
            };
            button.Bind(Button.CommandProperty, new Binding("ChangeDisplayModeCommand"));
            ToolTip.SetTip(button, toolTip);
            button.Classes.Add("display-mode-btn");
            // The class is added while the bound property is true and removed when it is false, so
            // exactly as many buttons look active as there are true flags.
            button.BindClass("active", new Binding(activeProperty), null);

            var icon = new SymbolIcon
            {
                Symbol = symbol,
                FontSize = 14,
            };
            icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            // The icon receives the same "active" class as its button, following the same flag.
            icon.BindClass("active", new Binding(activeProperty), null);
            button.Content = icon;

            return button;
        }

        private static Control CreateGallery(IServiceProvider serviceProvider)
        {
            // Horizontal scrolling is disabled, which holds the content width to the viewport,
            // while vertical scrolling appears only when the content overflows.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            Grid.SetRow(scrollViewer, 1);

            // A plain Panel stacks all three presentations in the same cell. Only their IsVisible
            // bindings decide which one shows.
            var panel = new Panel();
            scrollViewer.Content = panel;

            // The template ignores both its arguments and returns a new control from Build_2 for
            // each group. That control reaches the item through the data context the ItemsControl
            // gives each container.
            var largeCards = new ItemsControl
            {
                Margin = new Thickness(32, 24, 32, 24),
                ItemTemplate = new FuncDataTemplate<ReportGroupViewModel>((_, _) => (Control?)Build_2(serviceProvider)),
            };
            largeCards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Groups"));
            largeCards.Bind(Visual.IsVisibleProperty, new Binding("IsLargeCardsMode"));
            panel.Children.Add(largeCards);

            // Same Groups source as the large cards, but each group is rendered by Build_5.
            var compactCards = new ItemsControl
            {
                Margin = new Thickness(32, 24, 32, 24),
                ItemTemplate = new FuncDataTemplate<ReportGroupViewModel>((_, _) => (Control?)Build_5(serviceProvider)),
            };
            compactCards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Groups"));
            compactCards.Bind(Visual.IsVisibleProperty, new Binding("IsCompactCardsMode"));
            panel.Children.Add(compactCards);

            // List mode flattens the data to AllCards and renders each card with Build_9. It also
            // replaces the default items panel with the panel built by Build_8.
            var list = new ItemsControl
            {
                Margin = new Thickness(32, 24, 32, 24),
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel?)Build_8(serviceProvider)),
                ItemTemplate = new FuncDataTemplate<ReportCardViewModel>((_, _) => (Control?)Build_9(serviceProvider)),
            };
            // All three controls keep their ItemsSource bindings even while hidden, so switching
            // modes only toggles visibility and rebuilds nothing here.
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding("AllCards"));
            list.Bind(Visual.IsVisibleProperty, new Binding("IsListMode"));
            panel.Children.Add(list);

            return scrollViewer;
        }
    }
}
