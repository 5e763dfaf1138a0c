/*
 * Builds, in code rather than markup, the visual tree for one row of an account list: a full-width
 * button whose parts bind by name to properties and commands of the row's data context.
 * CreateAccountRow assembles the row from four areas: an icon, the name with status badges and a
 * type and institution line, a grid of figures, and an actions flyout. Small static helpers supply
 * figure columns, captions and menu items. Theme brushes are attached through BindResource so they
 * follow resource changes, while converters are looked up once with FindResource when the row is
 * built.
 */
namespace RenlaRa.Desktop.Views.Accounts;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

using RenlaRa.Desktop.Controls;

public partial class AccountListView : UserControl
{
    /// <summary>
    /// Each call returns a new, independent tree; every binding inside is relative to the row's
    /// DataContext, so the same method yields a row for whichever account object the row is given.
    /// </summary>
    private Control CreateAccountRow()
    {
        // Zero padding and square corners let the card fill the button edge to edge, so a click
        // anywhere on the card runs SelectAccountCommand.
        var row = new Button
        {
            [!Button.CommandProperty] = new Binding("SelectAccountCommand"),
            Background = Brushes.Transparent,
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(0, 0, 0, 0),
        };

        // Only the bottom border is 1 unit thick, which draws a single divider line between rows
        // stacked one under another.
        var card = new Border
        {
            Padding = new Thickness(16, 12, 16, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
            [!Border.BackgroundProperty] = new Binding("IsSelected")
            {
                Converter = (IValueConverter?)this.FindResource("BoolToSelectedBackgroundConverter"),
            },
        };
        BindResource(card, Border.BorderBrushProperty, "BorderSubtleBrush");
        row.Content = card;

        // Column 1 is star-sized and takes whatever width is left, so a long name is squeezed
        // there while the Auto columns for the icon, figures and menu keep their natural widths.
        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
        };
        card.Child = layout;

        // Account icon
        var iconHolder = new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(20, 20, 20, 20),
            Margin = new Thickness(0, 0, 12, 0),
        };
        // A corner radius of 20 on a 40 by 40 holder makes a circle; with its 12-unit right
        // margin, the Auto column 0 comes to 52 units.
        Grid.SetColumn(iconHolder, 0);
        BindResource(iconHolder, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
        layout.Children.Add(iconHolder);

        var accountIcon = new SymbolIcon
        {
            [!SymbolIcon.SymbolProperty] = new Binding("Symbol"),
            FontSize = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(accountIcon, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
        iconHolder.Child = accountIcon;

        // Name, badges and details
        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
        };
        Grid.SetColumn(details, 1);
        layout.Children.Add(details);

        var titleLine = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        details.Children.Add(titleLine);

        var nameText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DisplayName"),
            FontSize = 15,
            FontWeight = FontWeight.Medium,
        };
        BindResource(nameText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titleLine.Children.Add(nameText);

        // Badges sit after the name in a horizontal stack; when the bound flag is false the icon
        // is hidden and leaves no gap, because invisible children take no space in the layout.
        var syncIcon = new SymbolIcon
        {
            Symbol = Symbol.Link,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding("IsSimpleFin"),
        };
        BindResource(syncIcon, FAIconElement.ForegroundProperty, "SemanticWarningBrush");
        ToolTip.SetTip(syncIcon, "SimpleFin bank sync enabled");
        titleLine.Children.Add(syncIcon);

        var credentialsIcon = new SymbolIcon
        {
            Symbol = Symbol.LockClosed,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding("HasSimpleFinCredentials"),
        };
        BindResource(credentialsIcon, FAIconElement.ForegroundProperty, "SemanticSuccessBrush");
        ToolTip.SetTip(credentialsIcon, "Login credentials stored");
        titleLine.Children.Add(credentialsIcon);

        // The badge border carries the visibility binding, so hiding it also hides the "Business"
        // text inside it.
        var businessBadge = new Border
        {
            [!Visual.IsVisibleProperty] = new Binding("IsBusinessAccount"),
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(6, 2, 6, 2),
        };
        BindResource(businessBadge, Border.BackgroundProperty, "AIAccentMutedBrush");
        titleLine.Children.Add(businessBadge);

        var businessText = new TextBlock
        {
            Text = "Business",
            FontSize = 10,
        };
        BindResource(businessText, TextBlock.ForegroundProperty, "AIAccentBrush");
        businessBadge.Child = businessText;

        var subtitleLine = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        details.Children.Add(subtitleLine);

        var typeText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("AccountTypeDisplay"),
            FontSize = 12,
        };
        BindResource(typeText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        subtitleLine.Children.Add(typeText);

        // The separator is a literal with no visibility binding, so it appears between the type
        // and institution texts on every row.
        var separatorText = new TextBlock
        {
            Text = "*",
            FontSize = 12,
        };
        BindResource(separatorText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        subtitleLine.Children.Add(separatorText);

        var institutionText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("InstitutionName"),
            FontSize = 12,
        };
        BindResource(institutionText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        subtitleLine.Children.Add(institutionText);

        // Figures
        var figures = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("55,16,120,120,130"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0),
        };
        Grid.SetColumn(figures, 2);
        layout.Children.Add(figures);

        var transactionsColumn = CreateFigureColumn(0);
        figures.Children.Add(transactionsColumn);
        transactionsColumn.Children.Add(CreateCaption("TXN"));

        // The N0 format adds group separators and drops decimals; for example, 12345 shows as
        // "12,345" in a culture that groups with commas.
        var transactionCountText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("TransactionCount") { StringFormat = "{0:N0}" },
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        BindResource(transactionCountText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        transactionsColumn.Children.Add(transactionCountText);

        var bankColumn = CreateFigureColumn(2);
        figures.Children.Add(bankColumn);
        bankColumn.Children.Add(CreateCaption("BANK"));

        // This amount and the "--" text below share one stack and bind to HasBankBalance and its
        // negation "!HasBankBalance", so only one of the two is visible at a time. FallbackValue
        // "0" is used when the BankBalance path cannot be resolved.
        bankColumn.Children.Add(new MoneyDisplay
        {
            [!MoneyDisplay.AmountProperty] = new Binding("BankBalance") { FallbackValue = "0" },
            Size = MoneySize.Small,
            ColorCode = true,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!Visual.IsVisibleProperty] = new Binding("HasBankBalance"),
        });

        var noBankBalanceText = new TextBlock
        {
            Text = "--",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!Visual.IsVisibleProperty] = new Binding("!HasBankBalance"),
        };
        BindResource(noBankBalanceText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        bankColumn.Children.Add(noBankBalanceText);

        var reconciledColumn = CreateFigureColumn(3);
        figures.Children.Add(reconciledColumn);
        reconciledColumn.Children.Add(CreateCaption("RECON BAL"));

        // Unlike the bank figure, the reconciled balance has no visibility binding and shows on
        // every row.
        reconciledColumn.Children.Add(new MoneyDisplay
        {
            [!MoneyDisplay.AmountProperty] = new Binding("ReconciledBalance") { FallbackValue = "0" },
            Size = MoneySize.Small,
            ColorCode = true,
            HorizontalAlignment = HorizontalAlignment.Right,
        });

        var totalColumn = CreateFigureColumn(4);
        figures.Children.Add(totalColumn);
        totalColumn.Children.Add(CreateCaption("TOTAL"));

        // The total uses the Default size, larger than the Small amounts beside it, and has no
        // fallback value.
        totalColumn.Children.Add(new MoneyDisplay
        {
            [!MoneyDisplay.AmountProperty] = new Binding("CurrentBalance"),
            Size = MoneySize.Default,
            ColorCode = true,
            HorizontalAlignment = HorizontalAlignment.Right,
        });

        // Actions menu
        var menuButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8, 8, 8, 8),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Column 3 is Auto, so the menu button keeps its own size at the far right of the row.
        Grid.SetColumn(menuButton, 3);
        layout.Children.Add(menuButton);

        // BottomEdgeAlignedRight opens the flyout below the button with their right edges aligned.
        var menu = new MenuFlyout
        {
            Placement = PlacementMode.BottomEdgeAlignedRight,
        };
        menu.Items.Add(CreateMenuItem("Edit Account", "EditAccountCommand", Symbol.Edit));
        menu.Items.Add(CreateMenuItem("View Transactions", "ViewTransactionsCommand", Symbol.Receipt));
        menu.Items.Add(CreateMenuItem("Reconcile", "StartReconcileCommand", Symbol.Beaker));
        menu.Items.Add(new Separator());

        // The header text and icon are both derived from IsListContextMenuAccount through separate
        // converters, so the item's label and icon change together as ToggleListVisibilityCommand
        // flips that flag.
        var visibilityItem = new MenuItem
        {
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("IsListContextMenuAccount")
            {
                Converter = (IValueConverter?)this.FindResource("BoolToHideTextConverter"),
            },
            [!MenuItem.CommandProperty] = new Binding("ToggleListVisibilityCommand"),
            Icon = new SymbolIcon
            {
                [!SymbolIcon.SymbolProperty] = new Binding("IsListContextMenuAccount")
                {
                    Converter = (IValueConverter?)this.FindResource("BoolToHideIconConverter"),
                },
            },
        };
        menu.Items.Add(visibilityItem);
        menu.Items.Add(new Separator());

        var deleteIcon = new SymbolIcon
        {
            Symbol = Symbol.Delete,
        };
        BindResource(deleteIcon, FAIconElement.ForegroundProperty, "SemanticErrorBrush");

        var deleteItem = new MenuItem
        {
            Header = "Delete Account",
            [!MenuItem.CommandProperty] = new Binding("DeleteAccountCommand"),
            Icon = deleteIcon,
        };
        // The item's foreground and its icon both use the error brush, which marks the delete item
        // apart from the other actions.
        BindResource(deleteItem, TemplatedControl.ForegroundProperty, "SemanticErrorBrush");
        menu.Items.Add(deleteItem);

        // The flyout is attached to the button as its Flyout, so it opens when the button is
        // clicked.
        menuButton.Flyout = menu;

        var moreIcon = new SymbolIcon
        {
            Symbol = Symbol.MoreHorizontal,
            FontSize = 16,
        };
        BindResource(moreIcon, FAIconElement.ForegroundProperty, "TextTertiaryBrush");
        menuButton.Content = moreIcon;

        return row;
    }

    /// <summary>
    /// Only the attached Grid.Column value is set here; the caller must add the panel to the
    /// figures grid, where the index selects one of its five fixed columns.
    /// </summary>
    private static StackPanel CreateFigureColumn(int column)
    {
        var panel = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(panel, column);
        return panel;
    }

    /// <summary>
    /// Captions are right-aligned to line up with the right-aligned values placed beneath them in
    /// each figure column.
    /// </summary>
    private static TextBlock CreateCaption(string text)
    {
        var caption = new TextBlock
        {
            Text = text,
            FontSize = 9,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        BindResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return caption;
    }

    /// <summary>
    /// The command is bound by path rather than passed as an object, so it resolves against the
    /// item's data context.
    /// </summary>
    private static MenuItem CreateMenuItem(string header, string commandPath, Symbol symbol)
    {
        return new MenuItem
        {
            Header = header,
            [!MenuItem.CommandProperty] = new Binding(commandPath),
            Icon = new SymbolIcon
            {
                Symbol = symbol,
            },
        };
    }

    /// <summary>
    /// GetResourceObservable yields the resource's current value for the key and then yields new
    /// values when that resource changes or the control moves in the tree. Brushes bound here
    /// therefore follow theme switches without the row being rebuilt, unlike the converter lookups
    /// made once with FindResource.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
