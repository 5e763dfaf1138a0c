/*
 * Builds the category cell for one preview row as a horizontal panel whose children bind by name
 * to properties of the row's DataContext. The panel has no DataContext of its own, so the bindings
 * resolve against the context it inherits from its host. IsNewCategory switches between two
 * category labels and two badges. IsAiCategorized and CategorySource add an AI source badge with a
 * tooltip. Each call returns a fresh control tree, so no instance is shared between rows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class PreviewStep : UserControl
{
    // Constructor: the constructor built is the one in PreviewStep.axaml.cs

    private static Control BuildCategoryCell()
    {
        // An immutable brush, so the suggested-category label and the NEW badge text can share
        // this one instance.
        var suggestionBrush = new ImmutableSolidColorBrush(0xFF9333EA);

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0)
        };

        // Existing category
        var categoryText = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 160
        };
        categoryText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        categoryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        // The "!" prefix negates the bound value, so this label and the next one are never visible
        // together: this one shows only when IsNewCategory is false.
        categoryText.Bind(Visual.IsVisibleProperty, new Binding("!IsNewCategory"));
        panel.Children.Add(categoryText);

        // Category suggested for creation
        var newCategoryText = new TextBlock
        {
            FontSize = 12,
            Foreground = suggestionBrush,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 160
        };
        newCategoryText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        // Uses the fixed suggestion brush instead of a theme resource, so a suggested name always
        // looks different from an existing one.
        newCategoryText.Bind(Visual.IsVisibleProperty, new Binding("IsNewCategory"));
        panel.Children.Add(newCategoryText);

        // Source badge
        var sourceBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2)
        };
        sourceBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AIAccentMutedBrush"));
        // BoolConverters.And shows the badge only for an AI-categorized row whose category already
        // exists; a new category gets the NEW badge instead.
        sourceBadge.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding("IsAiCategorized"),
                new Binding("!IsNewCategory")
            }
        });

        var sourceTip = new StackPanel
        {
            Spacing = 4,
            MaxWidth = 300
        };
        var sourceTipTitle = new TextBlock { FontWeight = FontWeight.SemiBold };
        // For example, a CategorySource of "Rules" shows as "Source: Rules".
        sourceTipTitle.Bind(TextBlock.TextProperty, new Binding("CategorySource") { StringFormat = "Source: {0}" });
        sourceTip.Children.Add(sourceTipTitle);
        var sourceTipReason = new TextBlock { TextWrapping = TextWrapping.Wrap };
        sourceTipReason.Bind(TextBlock.TextProperty, new Binding("CategoryReason"));
        sourceTipReason.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        sourceTip.Children.Add(sourceTipReason);
        ToolTip.SetTip(sourceBadge, sourceTip);

        var sourceBadgeText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold
        };
        sourceBadgeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AIAccentBrush"));
        // FallbackValue shows "AI" when the CategorySource path cannot be resolved on the row.
        sourceBadgeText.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "{0}",
            Bindings =
            {
                new Binding("CategorySource") { FallbackValue = "AI" }
            }
        });
        sourceBadge.Child = sourceBadgeText;
        panel.Children.Add(sourceBadge);

        // New category badge
        var newBadge = new Border
        {
            Background = new ImmutableSolidColorBrush(0x2A9333EA),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2)
        };
        // Bound to the same flag as the suggested-name label, so the two appear and hide together.
        newBadge.Bind(Visual.IsVisibleProperty, new Binding("IsNewCategory"));
        ToolTip.SetTip(newBadge, "AI suggests creating this new category");
        newBadge.Child = new TextBlock
        {
            Text = "NEW",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = suggestionBrush
        };
        panel.Children.Add(newBadge);

        // The caller places and hosts this panel.
        return panel;
    }
}
