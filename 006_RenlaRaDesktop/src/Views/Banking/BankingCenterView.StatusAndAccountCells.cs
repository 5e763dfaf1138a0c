/*
 * Builds the code-created cell content for the banking view: a stack of coloured status badges and
 * two plain text cells. Every binding here is path-only, so each control reads its values from
 * whatever DataContext it inherits. All badges share the same text and tooltip bindings and differ
 * only in fill colour and in the boolean property that controls their visibility.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Banking;

/// <summary>Avalonia UserControl wrapper for the banking center view.</summary>
public partial class BankingCenterView : UserControl
{
    // Constructor: the constructor built is the one in BankingCenterView.axaml.cs

    /// <summary>Builds the overlaid status badges; only the badge for the current state is visible.</summary>
    internal static Control BuildStatusBadges()
    {
        // Panel places its children on top of one another, so the badges overlap. Which one shows
        // depends only on the three bound flags; if several are true, the one added last draws on
        // top.
        var panel = new Panel();
        panel.Children.Add(CreateStatusBadge("IsStatusOk", 0xFF10B981u));
        panel.Children.Add(CreateStatusBadge("IsStatusWarning", 0xFFF59E0Bu));
        panel.Children.Add(CreateStatusBadge("IsStatusAttention", 0xFFF97316u));
        return panel;
    }

    /// <summary>
    /// backgroundColor is a packed ARGB value handed straight to the brush.
    /// </summary>
    private static Border CreateStatusBadge(string visibilityPath, uint backgroundColor)
    {
        var border = new Border
        {
            Background = new ImmutableSolidColorBrush(backgroundColor),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A badge is visible only while its named property is true.
        border.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        border.Bind(ToolTip.TipProperty, new Binding("StatusTooltip"));

        var label = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold,
        };
        label.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        // A dynamic resource keeps the label colour in step with theme resource changes made at
        // runtime.
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush"));

        border.Child = label;
        return border;
    }

    /// <summary>Builds a centered text cell with a small horizontal margin.</summary>
    internal static Control BuildAccountNameCell()
    {
        // Margin adds space outside the text, whereas the detail cell below uses Padding inside
        // it.
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 4, 0),
        };
        text.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        return text;
    }

    /// <summary>Builds a centered, padded text cell.</summary>
    internal static Control BuildAccountDetailCell()
    {
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 0, 8, 0),
            FontSize = 13,
        };
        text.Bind(TextBlock.TextProperty, new Binding("AccountDetail"));
        return text;
    }
}
