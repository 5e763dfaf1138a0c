/*
 * Defines a window whose constructor loads its markup, plus a static helper that builds one
 * suggestion row in code. The row is a padded border around a three-column grid holding a status
 * glyph, a horizontal description-arrow-category strip, and trailing detail text. Every text comes
 * from bindings on property names, so a row shows data only once its data context carries those
 * names; colors come from theme resources looked up by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace RenlaRa.Desktop.Views.Banking;

public partial class CategorizationAssistantDialog : Window
{
    public CategorizationAssistantDialog()
    {
        // Loads the window's markup; controls declared there exist only after this call.
        InitializeComponent();
    }

    private static Control BuildSuggestionRow()
    {
        var border = new Border
        {
            Padding = new Thickness(12, 4, 12, 4),
            Margin = new Thickness(0, 1, 0, 1)
        };

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("20,*,Auto")
        };
        border.Child = grid;

        var statusText = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusIcon"));
        // A style on the glyph itself applies the success brush, resolved dynamically so it
        // follows theme changes.
        statusText.Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"))
            }
        });
        grid.Children.Add(statusText);

        var contentPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        // Without a column index the panel would default to column 0 and overlap the status glyph.
        Grid.SetColumn(contentPanel, 1);
        grid.Children.Add(contentPanel);

        // With caps of 280 here and 200 on the category, plus two 6-unit gaps, the strip reaches
        // at most 492 units plus the arrow before trimming.
        var descriptionText = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 280
        };
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        contentPanel.Children.Add(descriptionText);

        var arrowText = new TextBlock
        {
            Text = "→",
            FontSize = 12
        };
        arrowText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        // The arrow and category both hide when HasSuggestion is false, leaving only the
        // description.
        arrowText.Bind(Visual.IsVisibleProperty, new Binding("HasSuggestion"));
        contentPanel.Children.Add(arrowText);

        var categoryText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 200
        };
        categoryText.Bind(TextBlock.TextProperty, new Binding("SuggestedCategoryName"));
        categoryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
        categoryText.Bind(Visual.IsVisibleProperty, new Binding("HasSuggestion"));
        contentPanel.Children.Add(categoryText);

        var detailText = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(detailText, 2);
        detailText.Bind(TextBlock.TextProperty, new Binding("DetailText"));
        detailText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        grid.Children.Add(detailText);

        return border;
    }
}
