/*
 * Builds, in code, the content of one status row: a description on the left and a strip of badges
 * in a column sized to its content. Each binding is resolved against the row's data context, so
 * the same tree can show any item. The row builder calls CreateBadge for the three read-only
 * badges. Both those badges and the clickable status button get their label from CreateBadgeText.
 * Colours come from theme resources through resource observables, so they follow resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Domain.Entities;
using QRCoder;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    private static Grid BuildStatusRow()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        // The star column takes the remaining width and the auto column sizes to the badges, so a
        // long description is trimmed with an ellipsis rather than pushing the badges out of view.
        grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Auto));

        var description = new TextBlock
        {
            FontSize = 13,
            Margin = new Thickness(4, 0, 4, 0),
            Padding = new Thickness(0, 6, 0, 6),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(description, 0);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("AccentSecondaryBrush"));
        description.Bind(ToolTip.TipProperty, new Binding("DescriptionTooltip"));
        grid.Children.Add(description);

        var badges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(badges, 1);
        grid.Children.Add(badges);

        badges.Children.Add(CreateBadge("HasTypeBadge", "TypeBadgeBrush", "TypeBadgeTooltip", "TypeBadgeText"));
        // This badge and the next share brush, tooltip and text bindings and differ only in which
        // flag controls their visibility.
        badges.Children.Add(CreateBadge("IsStatusPlain", "StatusBadgeBrush", "StatusBadgeTooltip", "StatusBadgeText"));
        badges.Children.Add(CreateBadge("IsStatusPending", "StatusBadgeBrush", "StatusBadgeTooltip", "StatusBadgeText"));

        var statusButton = new Button
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(4, 1, 4, 1),
            BorderThickness = new Thickness(0),
            MinHeight = 0,
            MinWidth = 0,
            Cursor = new Cursor(StandardCursorType.Hand),
            Content = CreateBadgeText("StatusBadgeText")
        };
        statusButton.Bind(Visual.IsVisibleProperty, new Binding("IsStatusActionable"));
        // The command lives on the enclosing UserControl's data context, not on the row item, so
        // the binding climbs to the nearest UserControl ancestor. FallbackValue null leaves the
        // button without a command when that path cannot be resolved.
        statusButton.Bind(Button.CommandProperty, new Binding("DataContext.ResolveStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = null
        });
        // An empty path binds the row item itself, so the command receives the item whose status
        // is being resolved.
        statusButton.Bind(Button.CommandParameterProperty, new Binding());
        statusButton.Bind(Button.BackgroundProperty, new Binding("StatusBadgeBrush"));
        statusButton.Bind(ToolTip.TipProperty, new Binding("StatusBadgeTooltip"));
        badges.Children.Add(statusButton);

        return grid;
    }

    private static Border CreateBadge(string visibleProperty, string brushProperty, string tooltipProperty, string textProperty)
    {
        var badge = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(4, 1, 4, 1),
            Child = CreateBadgeText(textProperty)
        };
        badge.Bind(Visual.IsVisibleProperty, new Binding(visibleProperty));
        badge.Bind(Border.BackgroundProperty, new Binding(brushProperty));
        badge.Bind(ToolTip.TipProperty, new Binding(tooltipProperty));
        return badge;
    }

    private static TextBlock CreateBadgeText(string textProperty)
    {
        var text = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.SemiBold
        };
        text.Bind(TextBlock.TextProperty, new Binding(textProperty));
        // The text colour comes from a theme resource, not from the item's bindings, so it follows
        // resource changes independently of the bound background brush.
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextInverseBrush"));
        return text;
    }
}
