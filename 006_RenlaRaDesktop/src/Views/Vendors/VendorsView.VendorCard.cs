/*
 * Builds, entirely in code, the visual tree for one vendor row: a bordered card whose five-column
 * grid holds an initials avatar, the name and subtitle with an inactive badge, an optional status
 * tag, optional year-to-date payments and an edit button. Text and visibility come from bindings
 * to the item's data, and colors come from dynamic theme resources, so one construction method
 * serves every vendor item and follows theme changes. Pressing the card routes to
 * OnVendorCardPressed, while the edit button runs the bound EditCommand.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Vendors;

namespace RenlaRa.Desktop.Views.Vendors;

public partial class VendorsView : UserControl
{
    // OnVendorCardPressed is the one in VendorsView.axaml.cs (cards bound to VendorItemViewModel).

    /// <summary>
    /// Builds one vendor card. Every Binding below resolves against the card's inherited
    /// DataContext, which OnVendorCardPressed expects to be a VendorItemViewModel.
    /// </summary>
    private Border BuildVendorCard()
    {
        // The card holds no data itself; it frames the grid and shows a hand cursor to mark the
        // whole row as clickable.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // Brushes and the corner radius are bound as dynamic resources rather than looked up once,
        // so they re-resolve when the resource dictionaries change, such as on a theme switch.
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderMutedBrush"));
        card.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusMedium"));
        // Bubble routing lets a press on the avatar, the text or a badge reach the card handler;
        // because handled events are not requested, a press that a child marks as handled does not
        // reach it.
        card.AddHandler(PointerPressedEvent, OnVendorCardPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // While the pointer is over the card, this style swaps the background to the hover brush;
        // it is added to the card's own Styles, so its selector is evaluated for Border elements
        // in the card.
        card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
            }
        });

        // Only column 1 is star-sized, so the name and subtitle take whatever width is left after
        // the avatar, status, payments and actions columns size to their content.
        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto")
        };
        card.Child = layout;

        // Avatar with initials
        var avatar = new Panel
        {
            Width = 48,
            Height = 48,
            Margin = new Thickness(0, 0, 16, 0)
        };
        Grid.SetColumn(avatar, 0);
        layout.Children.Add(avatar);

        // The ellipse and the text share one Panel, so the initials are centered on top of the
        // circle, which is added first and drawn underneath.
        var circle = new Ellipse { Width = 48, Height = 48 };
        circle.Bind(Shape.FillProperty, new DynamicResourceExtension("AccentPrimaryMutedBrush"));
        avatar.Children.Add(circle);

        var initials = new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
        initials.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
        avatar.Children.Add(initials);

        // Name, inactive badge and subtitle
        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 4
        };
        Grid.SetColumn(details, 1);
        layout.Children.Add(details);

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        details.Children.Add(header);

        var name = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        header.Children.Add(name);

        var inactiveBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2)
        };
        inactiveBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        // The leading "!" negates IsActive, so the badge shows only for vendors whose IsActive is
        // false.
        inactiveBadge.Bind(Visual.IsVisibleProperty, new Binding("!IsActive"));
        header.Children.Add(inactiveBadge);

        var inactiveText = new TextBlock
        {
            Text = "Inactive",
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        // The badge text uses the card's background brush so it contrasts with the tertiary fill
        // of the badge.
        inactiveText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));
        inactiveBadge.Child = inactiveText;

        var subtitle = new TextBlock { FontSize = 13 };
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        details.Children.Add(subtitle);

        // Status tag
        var status = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(status, 2);
        // When HasStatus is false the panel is hidden, and a hidden child takes no layout space,
        // so this Auto column and its 16-pixel margins collapse to zero width.
        status.Bind(Visual.IsVisibleProperty, new Binding("HasStatus"));
        layout.Children.Add(status);

        var statusBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 4, 8, 4),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // The background and foreground converters both receive IsOverdue and HasOpenBalance in
        // the same order, so the badge color and the text color are driven by the same pair of
        // flags.
        statusBadge.Bind(Border.BackgroundProperty, new MultiBinding
        {
            Converter = BoolToBackgroundConverter.Instance,
            Bindings =
            {
                new Binding("IsOverdue"),
                new Binding("HasOpenBalance")
            }
        });
        status.Children.Add(statusBadge);

        var statusText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        statusText.Bind(TextBlock.ForegroundProperty, new MultiBinding
        {
            Converter = BoolToForegroundConverter.Instance,
            Bindings =
            {
                new Binding("IsOverdue"),
                new Binding("HasOpenBalance")
            }
        });
        statusBadge.Child = statusText;

        // Year-to-date payments
        var payments = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(payments, 3);
        payments.Bind(Visual.IsVisibleProperty, new Binding("HasYtdPayments"));
        layout.Children.Add(payments);

        var paymentsLabel = new TextBlock
        {
            Text = "YTD Payments",
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        paymentsLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        payments.Children.Add(paymentsLabel);

        var paymentsAmount = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Medium,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // The C format uses the current culture, so under en-US a YtdPayments value of 1234.5
        // shows as $1,234.50.
        paymentsAmount.Bind(TextBlock.TextProperty, new Binding("YtdPayments") { StringFormat = "{0:C}" });
        // The font is read once at build time, not as a dynamic resource; if the key is absent or
        // is not a FontFamily, the amount keeps its inherited font.
        if (this.TryFindResource("MonospaceFont", out var font) && font is FontFamily monospace)
        {
            paymentsAmount.FontFamily = monospace;
        }
        paymentsAmount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        payments.Children.Add(paymentsAmount);

        // Actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(actions, 4);
        layout.Children.Add(actions);

        var editButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon
            {
                Symbol = Symbol.Edit,
                FontSize = 16
            }
        };
        // The command is resolved from each card's item, so every button acts on its own vendor; a
        // command whose CanExecute returns false disables the button.
        editButton.Bind(Button.CommandProperty, new Binding("EditCommand"));
        ToolTip.SetTip(editButton, "Edit");
        actions.Children.Add(editButton);

        // The card sets no DataContext of its own and takes it from wherever the caller places it.
        return card;
    }
}
