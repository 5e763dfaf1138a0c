/*
 * Builds the card that shows one scheduled transaction in code, binding each part to properties of
 * the card's data context. The card has four columns: a status icon, a name and details stack, due
 * information, and the amount. Colours come from dynamic theme resources, and the selection look
 * comes from converters looked up by key. Pressing a card hands the item in its Tag to the view
 * model's select command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Scheduled;

namespace RenlaRa.Desktop.Views.Scheduled;

public partial class ScheduledTransactionsView : UserControl
{
    private void OnScheduleCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // The press is acted on only when the card's Tag holds a ScheduleItem and the DataContext
        // is the view model. Otherwise it is left unhandled and keeps bubbling.
        if (sender is Border { Tag: ScheduleItem item }
            && DataContext is ScheduledTransactionsViewModel vm)
        {
            // Marking the press handled stops ancestors from also reacting to the same press.
            e.Handled = true;
            vm.SelectItemCommand.Execute(item);
        }
    }

    private Control BuildScheduleCard()
    {
        var card = new Border();
        card.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusMedium"));
        card.Padding = new Thickness(16);
        card.Cursor = new Cursor(StandardCursorType.Hand);
        // The handler is registered for both direct and bubbling routes, so presses on the card's
        // child elements also reach it.
        card.AddHandler(PointerPressedEvent, OnScheduleCardPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // All three selection bindings read IsSelected. If a converter key is missing,
        // FindConverter yields null and that binding runs without a converter.
        card.Bind(Border.BorderBrushProperty, new Binding("IsSelected") { Converter = FindConverter("SelectedBorderConverter") });
        card.Bind(Border.BorderThicknessProperty, new Binding("IsSelected") { Converter = FindConverter("SelectedThicknessConverter") });
        card.Bind(Border.BackgroundProperty, new Binding("IsSelected") { Converter = FindConverter("SelectedBackgroundConverter") });
        card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")) }
        });

        // Columns are icon (Auto), details (star, takes the remaining width), due info (Auto) and
        // amount (Auto).
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
        card.Child = grid;

        // A Panel stacks its children on top of each other. The circle is drawn first and the two
        // status icons are drawn over it.
        var iconPanel = new Panel { Width = 40, Height = 40, Margin = new Thickness(0, 0, 16, 0) };
        Grid.SetColumn(iconPanel, 0);
        grid.Children.Add(iconPanel);

        var circle = new Ellipse { Width = 40, Height = 40 };
        circle.Bind(Shape.FillProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
        iconPanel.Children.Add(circle);
        // Each icon's visibility follows its own flag: IsActive for the first and IsPaused for the
        // second. With both flags false, only the empty circle shows.
        iconPanel.Children.Add(CreateStatusIcon((Symbol)593, "AccentPrimaryBrush", "IsActive"));
        iconPanel.Children.Add(CreateStatusIcon((Symbol)208, "TextTertiaryBrush", "IsPaused"));

        var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(titleRow);

        var title = new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        titleRow.Children.Add(title);

        var businessBadge = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 2, 6, 2) };
        businessBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticInfoMutedBrush"));
        // The badge is hidden unless IsBusiness is true.
        businessBadge.Bind(Visual.IsVisibleProperty, new Binding("IsBusiness"));
        var badgeText = new TextBlock { Text = "Business", FontSize = 11, FontWeight = FontWeight.Medium };
        badgeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticInfoBrush"));
        businessBadge.Child = badgeText;
        titleRow.Children.Add(businessBadge);

        var infoRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(infoRow);
        infoRow.Children.Add(CreateDetailText("AccountName"));
        infoRow.Children.Add(CreateDetailSeparator());
        infoRow.Children.Add(CreateDetailText("FrequencyText"));

        // The separator and the category text share the same visibility test. For example, an
        // empty CategoryName hides both, so the row reads "account • frequency" with no trailing
        // bullet.
        var categorySeparator = CreateDetailSeparator();
        categorySeparator.Bind(Visual.IsVisibleProperty, new Binding("CategoryName") { Converter = StringConverters.IsNotNullOrEmpty });
        infoRow.Children.Add(categorySeparator);

        var category = CreateDetailText("CategoryName");
        category.Bind(Visual.IsVisibleProperty, new Binding("CategoryName") { Converter = StringConverters.IsNotNullOrEmpty });
        infoRow.Children.Add(category);

        var dueColumn = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 16, 0) };
        Grid.SetColumn(dueColumn, 2);
        grid.Children.Add(dueColumn);

        var dueLabel = new TextBlock { FontSize = 14, FontWeight = FontWeight.Medium, HorizontalAlignment = HorizontalAlignment.Right };
        dueLabel.Bind(TextBlock.TextProperty, new Binding("DueLabel"));
        // The due label's colour is computed from two values together, DaysUntilDue and IsOverdue.
        dueLabel.Bind(TextBlock.ForegroundProperty, new MultiBinding
        {
            Converter = DueDateColorConverter.Instance,
            Bindings = { new Binding("DaysUntilDue"), new Binding("IsOverdue") }
        });
        dueColumn.Children.Add(dueLabel);

        var dueDate = new TextBlock { FontSize = 12, HorizontalAlignment = HorizontalAlignment.Right };
        // The format applies the current culture's month abbreviation and day/year pattern to
        // NextDueDate.
        dueDate.Bind(TextBlock.TextProperty, new Binding("NextDueDate") { StringFormat = "{0:MMM d, yyyy}" });
        dueDate.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        // The date line is shown or hidden by passing DueInDays through NotZeroConverter.
        dueDate.Bind(Visual.IsVisibleProperty, new Binding("DueInDays") { Converter = NotZeroConverter.Instance });
        dueColumn.Children.Add(dueDate);

        var amount = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            MinWidth = 100,
            TextAlignment = TextAlignment.Right
        };
        Grid.SetColumn(amount, 3);
        // If the MonospaceFont resource is missing or is not a FontFamily, the default font is
        // kept.
        if (this.FindResource("MonospaceFont") is FontFamily monospace)
            amount.FontFamily = monospace;
        // A MultiBinding with StringFormat produces the text using the current culture's currency
        // pattern. Under en-US, an Amount of 1234.5 becomes "$1,234.50".
        amount.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "{0:C}",
            Bindings = { new Binding("Amount") }
        });
        // The amount's colour comes from SignedAmount rather than Amount.
        amount.Bind(TextBlock.ForegroundProperty, new Binding("SignedAmount") { Converter = FindConverter("MoneyToColorConverter") });
        grid.Children.Add(amount);

        return card;
    }

    /// <summary>
    /// Resources are searched from this view upward. The result is null when the key is absent or
    /// the resource is not an IValueConverter.
    /// </summary>
    private IValueConverter? FindConverter(string key) => this.FindResource(key) as IValueConverter;

    /// <summary>
    /// Builds one overlay icon whose brush follows the theme resource named by brushKey and whose
    /// visibility is bound to the boolean at visibilityPath.
    /// </summary>
    private static SymbolIcon CreateStatusIcon(Symbol symbol, string brushKey, string visibilityPath)
    {
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        icon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension(brushKey));
        icon.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return icon;
    }

    /// <summary>
    /// Builds a secondary-coloured detail line bound to the given property path. The path is
    /// resolved against the card's data context.
    /// </summary>
    private static TextBlock CreateDetailText(string path)
    {
        var text = new TextBlock { FontSize = 13 };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        return text;
    }

    /// <summary>
    /// Builds a bullet separator in the tertiary colour. Each call returns a new instance, because
    /// one control cannot be placed under two parents.
    /// </summary>
    private static TextBlock CreateDetailSeparator()
    {
        var separator = new TextBlock { Text = "•", FontSize = 13 };
        separator.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        return separator;
    }
}
