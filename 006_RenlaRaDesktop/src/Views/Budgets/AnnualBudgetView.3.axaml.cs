/*
 * Builds a budget card in code whose content binds to properties of its data context, such as
 * Name, PercentUsed, BudgetAmount, SpentAmount, Remaining and the Edit and Delete commands.
 * BuildBudgetCard makes a two-column grid holding a thin accent stripe and a four-row body, then
 * fills the body through the header, amounts, progress and footer builders, each of which places
 * itself in its own row. Brushes and corner radius use dynamic resource bindings, so they follow
 * theme changes. Converters and the monospace font are read once through Resource while the card
 * is built, so those keys must be findable from this control at that time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Entities;
using System;
using System.Linq;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class AnnualBudgetView : UserControl
{
    public AnnualBudgetView()
    {
        // Loads the companion XAML; no card is built here.
        InitializeComponent();
    }

    /// <summary>
    /// Each call creates a new, independent control tree; the only things cards share are looked-up
    /// resources.
    /// </summary>
    private Control BuildBudgetCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 12, 12),
            Width = 320,
            ClipToBounds = true
        };
        BindResource(card, Border.BackgroundProperty, "CardBackgroundBrush");
        BindResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        // This style is local to this card and swaps its background for SurfaceHoverBrush only
        // while the pointer is over it.
        card.Styles.Add(HoverStyle<Border>(Border.BackgroundProperty, "SurfaceHoverBrush"));

        // The first column is a fixed 4-pixel stripe and the second takes the rest of the card's
        // 320 width.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("4,*") };
        card.Child = layout;

        // Only the left corners are rounded, to follow the card's left edge; the stripe color
        // comes from PercentUsed through the same converter as the progress fill, so both always
        // match.
        var accent = new Border { CornerRadius = new CornerRadius(4, 0, 0, 4) };
        Grid.SetColumn(accent, 0);
        accent.Bind(Border.BackgroundProperty, new Binding("PercentUsed")
        {
            Converter = Resource<IValueConverter>("BudgetPercentToBrushConverter")
        });
        layout.Children.Add(accent);

        // Row placement comes from Grid.SetRow inside each builder (rows 0 to 3), not from the
        // order of the Add calls, so each builder's row index must stay distinct.
        var body = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
            Margin = new Thickness(12, 16, 16, 16)
        };
        Grid.SetColumn(body, 1);
        layout.Children.Add(body);

        body.Children.Add(BuildCardHeader());
        body.Children.Add(BuildCardAmounts());
        body.Children.Add(BuildCardProgress());
        body.Children.Add(BuildCardFooter());

        return card;
    }

    private Control BuildCardHeader()
    {
        // The title takes the free width and the action buttons are sized to their content at the
        // right edge.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(header, 0);

        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

        var name = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        BindResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        title.Children.Add(name);

        var rollover = new SymbolIcon
        {
            Symbol = Symbol.ArrowRepeatAll,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(rollover, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
        ToolTip.SetTip(rollover, "Rollover enabled");
        // The rollover icon is shown only while RolloverEnabled is true.
        rollover.Bind(Visual.IsVisibleProperty, new Binding("RolloverEnabled"));
        title.Children.Add(rollover);

        header.Children.Add(title);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        Grid.SetColumn(actions, 1);
        // The commands are bound by path on the card's data context, so the bound item needs
        // EditCommand and DeleteCommand properties for the buttons to act.
        actions.Children.Add(CreateActionButton("EditCommand", "Edit", Symbol.Edit, "AccentPrimaryBrush"));
        actions.Children.Add(CreateActionButton("DeleteCommand", "Remove", Symbol.Delete, "SemanticErrorBrush"));
        header.Children.Add(actions);

        return header;
    }

    private Control BuildCardAmounts()
    {
        var amounts = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };
        Grid.SetRow(amounts, 1);

        amounts.Children.Add(CreateAmountColumn("Budget", "BudgetAmount", 0));
        amounts.Children.Add(CreateAmountColumn("Spent", "SpentAmount", 1));

        return amounts;
    }

    private Control BuildCardProgress()
    {
        // The track and the fill share one cell, and the fill is added second, so it draws over
        // the track; left alignment makes it grow from the left edge.
        var progress = new Grid { Margin = new Thickness(0, 12, 0, 0) };
        Grid.SetRow(progress, 2);

        var track = new Border { CornerRadius = new CornerRadius(4), Height = 8 };
        BindResource(track, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        progress.Children.Add(track);

        var fill = new Border
        {
            CornerRadius = new CornerRadius(4),
            Height = 8,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        fill.Bind(Border.BackgroundProperty, new Binding("PercentUsed")
        {
            Converter = Resource<IValueConverter>("BudgetPercentToBrushConverter")
        });
        // The fill width comes from PercentToWidthConverter with the string "280" as its
        // parameter; this value is fixed and does not follow changes to the card width or margins.
        fill.Bind(Layoutable.WidthProperty, new Binding("PercentUsed")
        {
            Converter = Resource<IValueConverter>("PercentToWidthConverter"),
            ConverterParameter = "280"
        });
        progress.Children.Add(fill);

        return progress;
    }

    private Control BuildCardFooter()
    {
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 8, 0, 0)
        };
        Grid.SetRow(footer, 3);

        var usage = new TextBlock { FontSize = 12 };
        BindResource(usage, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // The percentage is a bound Run followed by a space and a literal Run, so a PercentUsed of
        // 75 reads "75 % used".
        var percent = new Run();
        percent.Bind(Run.TextProperty, new Binding("PercentUsed"));
        usage.Inlines!.Add(percent);
        usage.Inlines.Add(" ");
        usage.Inlines.Add(new Run { Text = "% used" });
        footer.Children.Add(usage);

        // Column 0 is a star column, so the label and the value are pushed to the right end of the
        // footer.
        var remainingLabel = new TextBlock { Text = "Remaining: ", FontSize = 12 };
        Grid.SetColumn(remainingLabel, 1);
        BindResource(remainingLabel, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        footer.Children.Add(remainingLabel);

        var remaining = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            FontFamily = Resource<FontFamily>("MonospaceFont")
        };
        Grid.SetColumn(remaining, 2);
        // C0 formats the value as currency with no decimal places in the current culture, so
        // 1234.5 shows as a rounded whole amount.
        remaining.Bind(TextBlock.TextProperty, new Binding("Remaining") { StringFormat = "{0:C0}" });
        // The same Remaining value also sets the text color through VarianceToColorConverter.
        remaining.Bind(TextBlock.ForegroundProperty, new Binding("Remaining")
        {
            Converter = Resource<IValueConverter>("VarianceToColorConverter")
        });
        footer.Children.Add(remaining);

        return footer;
    }

    /// <summary>
    /// The label is static text, amountPath is the binding path on the data context, and column
    /// selects the cell in the two-column amounts grid.
    /// </summary>
    private Control CreateAmountColumn(string label, string amountPath, int column)
    {
        var panel = new StackPanel();
        Grid.SetColumn(panel, column);

        var caption = new TextBlock { Text = label, FontSize = 11 };
        BindResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(caption);

        var amount = new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeight.Medium,
            FontFamily = Resource<FontFamily>("MonospaceFont")
        };
        amount.Bind(TextBlock.TextProperty, new Binding(amountPath) { StringFormat = "{0:C0}" });
        BindResource(amount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        panel.Children.Add(amount);

        return panel;
    }

    /// <summary>
    /// This method is static because it only uses dynamic resource bindings and static helpers, not
    /// instance lookups.
    /// </summary>
    private static Button CreateActionButton(string commandPath, string tip, Symbol symbol, string iconBrushKey)
    {
        var icon = new SymbolIcon { Symbol = symbol, FontSize = 14 };
        BindResource(icon, FAIconElement.ForegroundProperty, iconBrushKey);

        var button = new Button
        {
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6),
            Content = icon
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        ToolTip.SetTip(button, tip);
        button.Styles.Add(HoverStyle<Button>(TemplatedControl.BackgroundProperty, "BackgroundTertiaryBrush"));

        return button;
    }

    /// <summary>
    /// The selector matches any T in the :pointerover state, and the setter holds a dynamic
    /// resource, so the hover brush also follows theme changes.
    /// </summary>
    private static Style HoverStyle<T>(AvaloniaProperty property, string brushKey) where T : StyledElement =>
        new(x => x.OfType<T>().Class(":pointerover"))
        {
            Setters = { new Setter(property, new DynamicResourceExtension(brushKey)) }
        };

    /// <summary>
    /// The binding is dynamic, so the property updates whenever the resource behind the key
    /// changes, for example when the theme switches.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
        target.Bind(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Unlike BindResource, this reads the value once through FindResource and casts it to T, so
    /// later changes to the resource are not picked up.
    /// </summary>
    private T Resource<T>(string key) => (T)this.FindResource(key)!;
}
