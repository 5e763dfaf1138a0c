/*
 * Code-behind for a subscription list view that builds each row card in code and turns pointer
 * presses into view-model commands. A row is a Border holding a six-column grid whose texts,
 * badges and visibility are bound by path to the row's DataContext. The row's action buttons reach
 * commands on the enclosing ItemsControl's DataContext and pass the row's Id. Pressing a card
 * toggles that row's selection on the list view model, and the contact link sends an email through
 * a command. Theme brushes are bound as resource observables rather than assigned once.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Subscriptions;

public partial class SubscriptionListView : UserControl
{
    public SubscriptionListView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handled is set before the await because an async void handler hands control back to Avalonia
    /// at its first await, so a later assignment would come too late to stop the press from
    /// bubbling to parent handlers.
    /// </summary>
    private async void ContactLink_Click(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not ViewModels.Subscriptions.SubscriptionListViewModel vm) return;
        e.Handled = true;
        await vm.SendContactEmailCommand.ExecuteAsync(vm.ContactEmail);
    }

    /// <summary>
    /// Runs only when the view's DataContext is the list view model and the pressed card's
    /// DataContext is a row view model; any other combination returns without marking the event
    /// handled.
    /// </summary>
    private async void CardBorder_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not ViewModels.Subscriptions.SubscriptionListViewModel vm) return;
        if (sender is not Avalonia.Controls.Border border) return;
        if (border.DataContext is not ViewModels.Subscriptions.SubscriptionRowViewModel sub) return;

        // The press position is taken relative to the card.
        var position = e.GetCurrentPoint(border).Position;
        vm.ToggleSelectionCommand.Execute(sub);
        // Selection toggles on every press, but routing stops only on the left part. The threshold
        // compares the card-relative X with 40% of this view's own width. With a view 1000 wide, a
        // press at X 350 is below 400, so it is handled; a press at X 500 keeps bubbling.
        e.Handled = position.X < Bounds.Width * 0.4;
    }

    /// <summary>
    /// Builds one row template in which every binding is a relative path, so the same tree shows
    /// whichever row view model becomes the card's DataContext.
    /// </summary>
    private Control BuildSubscriptionRow()
    {
        var card = new Border
        {
            Padding = new Thickness(16, 12, 16, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        SetDynamicResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        // Presses raised on the card itself or bubbled up from its children reach the handler.
        // Presses a child has already marked handled are not delivered, because handledEventsToo
        // is left false.
        card.AddHandler(PointerPressedEvent, CardBorder_PointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The name column takes all leftover width. Amount, next payment, due, status and actions
        // get fixed widths of 120, 110, 110, 100 and 80.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,120,110,110,100,80") };
        card.Child = grid;

        // Name, badges and category
        var nameColumn = new StackPanel { Spacing = 2 };
        Grid.SetColumn(nameColumn, 0);
        grid.Children.Add(nameColumn);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        nameColumn.Children.Add(header);

        var name = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("Name")
        };
        SetDynamicResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        header.Children.Add(name);
        header.Children.Add(CreateBadge("BIZ", "IsBusiness", "AccentPrimaryBrush"));
        header.Children.Add(CreateBadge("NEW", "IsNew", "SemanticWarningBrush"));

        var category = new TextBlock
        {
            FontSize = 11,
            [!TextBlock.TextProperty] = new Binding("CategoryName")
        };
        SetDynamicResource(category, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        nameColumn.Children.Add(category);

        // Amount and frequency
        var amountColumn = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        Grid.SetColumn(amountColumn, 1);
        grid.Children.Add(amountColumn);

        var amount = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!TextBlock.TextProperty] = new Binding("FormattedAmount")
        };
        SetDynamicResource(amount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        amountColumn.Children.Add(amount);

        var frequency = new TextBlock
        {
            FontSize = 10,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!TextBlock.TextProperty] = new Binding("FrequencyLabel")
        };
        SetDynamicResource(frequency, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        amountColumn.Children.Add(frequency);

        // Next payment
        var nextPayment = new TextBlock
        {
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("NextPaymentDisplay")
        };
        SetDynamicResource(nextPayment, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        Grid.SetColumn(nextPayment, 2);
        grid.Children.Add(nextPayment);

        // Due, highlighted when overdue
        var duePanel = new Panel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(duePanel, 3);
        grid.Children.Add(duePanel);

        // Two text blocks share one Panel cell and show the same DueDisplay. IsOverdue makes the
        // red one visible, and its negation makes the plain one visible, so exactly one of them
        // shows at a time. This switches colour without a bool-to-brush converter.
        var dueOverdue = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("DueDisplay"),
            [!Visual.IsVisibleProperty] = new Binding("IsOverdue")
        };
        SetDynamicResource(dueOverdue, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        duePanel.Children.Add(dueOverdue);

        var dueRegular = new TextBlock
        {
            FontSize = 13,
            [!TextBlock.TextProperty] = new Binding("DueDisplay"),
            [!Visual.IsVisibleProperty] = new Binding("IsOverdue") { Converter = BoolConverters.Not }
        };
        SetDynamicResource(dueRegular, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        duePanel.Children.Add(dueRegular);

        // Status pill
        var statusPill = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 4, 10, 4),
            Child = new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                [!TextBlock.TextProperty] = new Binding("StatusLabel")
            }
        };
        Grid.SetColumn(statusPill, 4);
        grid.Children.Add(statusPill);

        // Actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 5);
        grid.Children.Add(actions);

        var confirmButton = CreateActionButton("ConfirmCommand", "Confirm subscription",
            FluentIcons.Common.Symbol.Checkmark, "SemanticSuccessBrush");
        // The confirm button appears only for rows flagged IsNew. The dismiss button below has no
        // visibility binding and appears on every row.
        confirmButton[!Visual.IsVisibleProperty] = new Binding("IsNew");
        actions.Children.Add(confirmButton);

        actions.Children.Add(CreateActionButton("DismissCommand", "Dismiss subscription",
            FluentIcons.Common.Symbol.Dismiss, "TextSecondaryBrush"));

        return card;
    }

    /// <summary>
    /// Makes a small fixed-text label with white text on a themed background. The label is visible
    /// only while the row property named by visibilityPath is true.
    /// </summary>
    private static Border CreateBadge(string text, string visibilityPath, string backgroundKey)
    {
        var badge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            [!Visual.IsVisibleProperty] = new Binding(visibilityPath),
            Child = new TextBlock
            {
                Text = text,
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White
            }
        };
        SetDynamicResource(badge, Border.BackgroundProperty, backgroundKey);
        return badge;
    }

    /// <summary>
    /// Builds an icon-only, borderless button. The icon brush follows the given resource key, and
    /// the tooltip carries the given text.
    /// </summary>
    private static Button CreateActionButton(string commandName, string tip, FluentIcons.Common.Symbol symbol, string iconBrushKey)
    {
        var icon = new FluentIcons.Avalonia.Fluent.SymbolIcon
        {
            Symbol = symbol,
            FontSize = 14
        };
        SetDynamicResource(icon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, iconBrushKey);

        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6),
            Content = icon,
            [!Button.CommandProperty] = new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            },
            [!Button.CommandParameterProperty] = new Binding("Id")
        };
        ToolTip.SetTip(button, tip);
        return button;
    }

    /// <summary>
    /// Binds the property to the resource found under key from the element's resource scope. Unlike
    /// a one-time lookup, the value updates when that resource changes, for example on a theme
    /// switch.
    /// </summary>
    private static void SetDynamicResource(StyledElement element, AvaloniaProperty property, string key)
    {
        element.Bind(property, element.GetResourceObservable(key));
    }
}
