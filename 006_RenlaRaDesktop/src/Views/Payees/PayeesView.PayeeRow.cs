/*
 * Builds, in code rather than markup, the card that shows one payee in a list, and binds each part
 * to the PayeeItemViewModel that the card inherits as its DataContext. BuildPayeeRow lays out a
 * grid with a stretching details column and five auto-sized columns: the business badge, the
 * last-used date, and the hide, edit and delete buttons. Colours, brushes and radii are dynamic
 * resource lookups, so they update when those resources change. Converters are looked up by key
 * through FindConverter. The buttons reach commands on the list's own view model through
 * AncestorCommand and pass the payee's Id as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;
using RenlaRa.Desktop.ViewModels.Payees;

namespace RenlaRa.Desktop.Views.Payees;

public partial class PayeesView : UserControl
{
    /// <summary>
    /// Each call builds a new control tree. The plain Binding objects name no source, so they
    /// resolve against the DataContext the returned card inherits. Only the command bindings look
    /// elsewhere.
    /// </summary>
    private Control BuildPayeeRow()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16)
        };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderMutedBrush"));
        card.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusMedium"));
        // Opacity follows IsHidden through a converter taken from resources, so a hidden payee can
        // be drawn differently while it stays in the list. The actual mapping lives in that
        // converter.
        card.Bind(Visual.OpacityProperty, new Binding(nameof(PayeeItemViewModel.IsHidden))
        {
            Converter = FindConverter("BoolToOpacityConverter")
        });
        card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
            }
        });

        // The star column takes all leftover width, and the five Auto columns size to their
        // content. The column indices 1 to 5 set on the controls below must match this order. When
        // the business badge is not visible, its Auto column measures to zero width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto,Auto,Auto")
        };
        card.Child = grid;

        // Name, hidden badge, category and transaction count
        var details = new StackPanel { [Grid.ColumnProperty] = 0, VerticalAlignment = VerticalAlignment.Center, Spacing = 4 };
        grid.Children.Add(details);

        var nameRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(nameRow);

        var name = new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold };
        name.Bind(TextBlock.TextProperty, new Binding(nameof(PayeeItemViewModel.Name)));
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        nameRow.Children.Add(name);

        var hiddenBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2)
        };
        // The badge fill uses a text brush, and its label below uses the card's background brush.
        // This inverts the usual colours so the badge stands out.
        hiddenBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        // IsVisible takes the boolean IsHidden directly, so no converter is involved here.
        hiddenBadge.Bind(Visual.IsVisibleProperty, new Binding(nameof(PayeeItemViewModel.IsHidden)));
        var hiddenText = new TextBlock
        {
            Text = "Hidden",
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        hiddenText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));
        hiddenBadge.Child = hiddenText;
        nameRow.Children.Add(hiddenBadge);

        var infoRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
        details.Children.Add(infoRow);

        // The category value is a separate Run so that only the value is set in medium weight. The
        // plain "Category:" label and a literal space inline come before it.
        var categoryRun = new Run { FontWeight = FontWeight.Medium };
        categoryRun.Bind(Run.TextProperty, new Binding(nameof(PayeeItemViewModel.CategoryDisplay)));
        var category = new TextBlock
        {
            FontSize = 13,
            Inlines = { new Run("Category:"), " ", categoryRun }
        };
        category.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        infoRow.Children.Add(category);

        var countRun = new Run();
        // The count is bound on its own Run, so the text updates when UsageCount changes without
        // rebuilding the TextBlock.
        countRun.Bind(Run.TextProperty, new Binding(nameof(PayeeItemViewModel.UsageCount)));
        var transactions = new TextBlock
        {
            FontSize = 13,
            Inlines = { countRun, " ", new Run(" transactions") }
        };
        transactions.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        infoRow.Children.Add(transactions);

        // Business badge
        var businessBadge = new Border
        {
            [Grid.ColumnProperty] = 1,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 4),
            Margin = new Thickness(16, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        businessBadge.Bind(Visual.IsVisibleProperty, new Binding(nameof(PayeeItemViewModel.IsBusiness)));
        businessBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryMutedBrush"));
        var businessText = new TextBlock
        {
            Text = "Business",
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        businessText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
        businessBadge.Child = businessText;
        grid.Children.Add(businessBadge);

        // Last used
        var lastUsed = new StackPanel { [Grid.ColumnProperty] = 2, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0) };
        grid.Children.Add(lastUsed);

        var lastUsedLabel = new TextBlock
        {
            Text = "Last used",
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        lastUsedLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        lastUsed.Children.Add(lastUsedLabel);

        var lastUsedValue = new TextBlock
        {
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // LastUsedDisplay is shown as given; any formatting or empty-state text comes from the
        // view model.
        lastUsedValue.Bind(TextBlock.TextProperty, new Binding(nameof(PayeeItemViewModel.LastUsedDisplay)));
        lastUsedValue.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        lastUsed.Children.Add(lastUsedValue);

        // Hide / unhide
        var toggleButton = new Button
        {
            [Grid.ColumnProperty] = 3,
            Background = Brushes.Transparent,
            Padding = new Thickness(8)
        };
        // The command lives on the page view model, not on the row. The row's Id is passed as the
        // parameter so the command can tell which payee to toggle.
        toggleButton.Bind(Button.CommandProperty, AncestorCommand("DataContext.ToggleHiddenCommand"));
        toggleButton.Bind(Button.CommandParameterProperty, new Binding(nameof(PayeeItemViewModel.Id)));
        // The tooltip and the icon below both come from IsHidden through their own converters.
        // When the flag changes, the tip and the symbol switch together.
        toggleButton.Bind(ToolTip.TipProperty, new Binding(nameof(PayeeItemViewModel.IsHidden))
        {
            Converter = FindConverter("BoolToHideToggleTipConverter")
        });
        var toggleIcon = new SymbolIcon
        {
            FontSize = 16
        };
        toggleIcon.Bind(SymbolIcon.SymbolProperty, new Binding(nameof(PayeeItemViewModel.IsHidden))
        {
            Converter = FindConverter("BoolToHideSymbolConverter")
        });
        // The icon is set as the button content, so the button has no text and the tooltip is its
        // only label.
        toggleButton.Content = toggleIcon;
        grid.Children.Add(toggleButton);

        // Edit
        var editButton = new Button
        {
            [Grid.ColumnProperty] = 4,
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon
            {
                Symbol = Symbol.Edit,
                FontSize = 16
            }
        };
        // This follows the same pattern as the toggle: a page-level command found through the
        // ancestor ItemsControl, with the payee Id as the argument.
        editButton.Bind(Button.CommandProperty, AncestorCommand("DataContext.EditPayeeCommand"));
        editButton.Bind(Button.CommandParameterProperty, new Binding(nameof(PayeeItemViewModel.Id)));
        ToolTip.SetTip(editButton, "Edit");
        grid.Children.Add(editButton);

        // Delete
        var deleteButton = new Button
        {
            [Grid.ColumnProperty] = 5,
            Background = Brushes.Transparent,
            Padding = new Thickness(8)
        };
        // The bound command is the confirm step, not the delete itself. The button hands only the
        // Id to ConfirmDeletePayeeCommand on the page view model.
        deleteButton.Bind(Button.CommandProperty, AncestorCommand("DataContext.ConfirmDeletePayeeCommand"));
        deleteButton.Bind(Button.CommandParameterProperty, new Binding(nameof(PayeeItemViewModel.Id)));
        ToolTip.SetTip(deleteButton, "Delete payee");
        var deleteIcon = new SymbolIcon
        {
            Symbol = Symbol.Delete,
            FontSize = 16
        };
        // The delete icon's foreground comes from the error brush, which sets it apart from the
        // plain edit icon.
        deleteIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
        deleteButton.Content = deleteIcon;
        grid.Children.Add(deleteButton);

        return card;
    }

    /// <summary>
    /// Each row's DataContext is its PayeeItemViewModel, so row buttons search up the visual tree
    /// for the enclosing ItemsControl and bind through its DataContext to reach commands on the
    /// page view model. The path must therefore start with "DataContext.".
    /// </summary>
    private static Binding AncestorCommand(string path) =>
        new(path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        };

    /// <summary>
    /// FindResource searches this view and then its ancestors' and the application's resources. The
    /// result is null when the key is not found or the resource is not an IValueConverter. In that
    /// case the binding gets a null converter and passes the raw value through.
    /// </summary>
    private IValueConverter? FindConverter(string key) => this.FindResource(key) as IValueConverter;
}
