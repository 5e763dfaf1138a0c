/*
 * Builds the visual tree for a single customer card, in code rather than XAML, and hands it back
 * as a data template that the view can apply to each customer item. Every control binds to the
 * item's DataContext by property name, and every colour comes from a dynamic theme resource, so a
 * theme switch restyles cards that already exist. The grid holds four columns: an initials avatar,
 * a stretching name, badge and email block, an optional outstanding balance, and an edit button.
 * Presses on the card go to OnCustomerCardPressed, and the edit button runs the item's
 * EditCommand.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Customers;

namespace RenlaRa.Desktop.Views.Customers;

public partial class CustomersView : UserControl
{
    private IDataTemplate CreateCustomerCardTemplate()
    {
        // Both lambda arguments are ignored, so each call builds a fresh tree, and the bindings
        // resolve against whatever DataContext the host control assigns.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // The resting background is set through a style rather than as a local value, because
            // a local value would outrank the hover style below and the card would never change
            // colour on hover.
            card.Styles.Add(new Style(x => x.OfType<Border>())
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"))
                }
            });
            card[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderMutedBrush");
            card[!Border.CornerRadiusProperty] = new DynamicResourceExtension("RadiusMedium");
            // A Button marks its own pointer press as handled, so pressing the edit button does
            // not also fire this card-level handler.
            card.PointerPressed += OnCustomerCardPressed;
            // This style is added after the base style so that it wins while the pointer is over
            // the card. Both styles also match the inactive badge Border, but the badge keeps its
            // own colour because its locally bound background outranks any style setter.
            card.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush"))
                }
            });

            // Column widths: avatar (Auto), details (* taking the leftover width), balance (Auto),
            // actions (Auto).
            var layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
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

            var avatarCircle = new Ellipse
            {
                Width = 48,
                Height = 48
            };
            avatarCircle[!Shape.FillProperty] = new DynamicResourceExtension("AccentPrimaryMutedBrush");
            avatar.Children.Add(avatarCircle);

            var initials = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initials[!TextBlock.TextProperty] = new Binding("Initials");
            initials[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush");
            avatar.Children.Add(initials);

            // Name, status and contact line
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
            name[!TextBlock.TextProperty] = new Binding("DisplayName");
            name[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
            header.Children.Add(name);

            var inactiveBadge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2)
            };
            inactiveBadge[!Border.BackgroundProperty] = new DynamicResourceExtension("TextTertiaryBrush");
            // The "!" prefix negates the bound value, so the badge shows only when IsActive is
            // false.
            inactiveBadge[!Visual.IsVisibleProperty] = new Binding("!IsActive");
            header.Children.Add(inactiveBadge);

            var inactiveText = new TextBlock
            {
                Text = "Inactive",
                FontSize = 11,
                FontWeight = FontWeight.Medium
            };
            // The elevated background brush is reused as the text colour so that the label
            // contrasts with the badge fill.
            inactiveText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BackgroundElevatedBrush");
            inactiveBadge.Child = inactiveText;

            var contact = new TextBlock
            {
                FontSize = 13
            };
            contact[!TextBlock.TextProperty] = new Binding("Email");
            contact[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
            details.Children.Add(contact);

            // Outstanding balance
            var balance = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 16, 0)
            };
            // When hidden, the panel takes no layout space, so its 16px side margins also
            // disappear and the Auto column collapses to zero width.
            balance[!Visual.IsVisibleProperty] = new Binding("HasOutstandingBalance");
            Grid.SetColumn(balance, 2);
            layout.Children.Add(balance);

            var balanceLabel = new TextBlock
            {
                Text = "Outstanding",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            balanceLabel[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush");
            balance.Children.Add(balanceLabel);

            var balanceAmount = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Medium,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            // "{0:C}" formats the number as currency; for example, 42.5 shows as "$42.50" under an
            // en-US culture.
            balanceAmount[!TextBlock.TextProperty] = new Binding("OutstandingBalance") { StringFormat = "{0:C}" };
            // The font is looked up once, when the card is built, and assigned directly rather
            // than bound dynamically. If the resource is missing or is not a FontFamily, the
            // inherited font stays in place.
            if (this.TryFindResource("MonospaceFont", out var monospaceFont) && monospaceFont is FontFamily fontFamily)
            {
                balanceAmount.FontFamily = fontFamily;
            }
            balanceAmount[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SemanticWarningBrush");
            balance.Children.Add(balanceAmount);

            // Actions
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            Grid.SetColumn(actions, 3);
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
            // The command is looked up on the customer item, so each card's button acts on its own
            // customer.
            editButton[!Button.CommandProperty] = new Binding("EditCommand");
            ToolTip.SetTip(editButton, "Edit");
            actions.Children.Add(editButton);

            return card;
        });
    }

    // OnCustomerCardPressed is the one in CustomersView.axaml.cs (cards bound to CustomerItemViewModel).
}
