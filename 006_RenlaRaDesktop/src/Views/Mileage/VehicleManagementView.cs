/*
 * Defines, as part of the partial VehicleManagementView control, a card built in code to show one
 * vehicle. The card has a round car icon on the left, the name with Default and Inactive badges
 * plus registration and description text in the middle, and a row of icon buttons on the right.
 * Brushes and the outer corner radius come from DynamicResourceExtension lookups, so the card
 * follows theme resource changes at runtime instead of capturing values once. Text, badge
 * visibility, the toggle button's tooltip and icon, and all four commands are bindings, so the
 * card holds no state of its own. Each call returns a new control tree, so no two cards share
 * controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class VehicleManagementView : UserControl
{
    /// <summary>
    /// Builds one vehicle card with no data context of its own; every Binding here resolves against
    /// whatever item the card is templated for, so that item must expose Name, IsDefault,
    /// IsActive, DisplayRegistrationNumber, ShortDescription, ToggleActiveTooltip,
    /// ToggleActiveIcon and the four commands. A missing member fails the binding silently rather
    /// than throwing.
    /// </summary>
    private static Control BuildVehicleCard()
    {
        // The outer Border draws the card frame. Its bottom-only margin of 8 spaces the cards
        // apart when they are stacked vertically. The ! indexer form turns each
        // DynamicResourceExtension into a resource binding rather than a value read once at
        // construction.
        return new Border
        {
            [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush"),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderMutedBrush"),
            BorderThickness = new Thickness(1),
            [!Border.CornerRadiusProperty] = new DynamicResourceExtension("RadiusMedium"),
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 8),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto, *, Auto"),
                Children =
                {
                    new Border
                    {
                        // Column 0 is Auto, so it is as wide as this circle: 48 plus the 16 right
                        // margin, 64 in all. A CornerRadius of 24, half of the 48 size, rounds the
                        // square into a full circle. Column 1 is * and takes whatever width is
                        // left, while column 2 is Auto and sizes to its buttons.
                        [Grid.ColumnProperty] = 0,
                        Width = 48,
                        Height = 48,
                        [!Border.BackgroundProperty] = new DynamicResourceExtension("AccentMutedBrush"),
                        CornerRadius = new CornerRadius(24),
                        Margin = new Thickness(0, 0, 16, 0),
                        Child = new SymbolIcon
                        {
                            Symbol = Symbol.VehicleCar,
                            FontSize = 24,
                            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush"),
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                        }
                    },

                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Children =
                        {
                            new StackPanel
                            {
                                // The header row places the name and the badges side by side, 8
                                // apart. Each badge's visibility is bound on its own, so an item
                                // that is both default and inactive shows both badges. The badge
                                // text uses a fixed immutable brush rather than a resource, so it
                                // does not change with the theme, while the badge backgrounds do.
                                Orientation = Avalonia.Layout.Orientation.Horizontal,
                                Spacing = 8,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // Name is the only bound text in this row; the badge
                                        // labels are fixed strings. Further down, the registration
                                        // line binds DisplayRegistrationNumber twice, once for its
                                        // text and once through StringConverters.IsNotNullOrEmpty
                                        // for visibility, so a null or empty value hides the line
                                        // instead of leaving a blank one. ShortDescription has no
                                        // such check.
                                        [!TextBlock.TextProperty] = new Binding("Name"),
                                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush")
                                    },

                                    new Border
                                    {
                                        [!Visual.IsVisibleProperty] = new Binding("IsDefault"),
                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush"),
                                        CornerRadius = new CornerRadius(4),
                                        Padding = new Thickness(6, 2, 6, 2),
                                        Child = new TextBlock { Text = "Default", FontSize = 10, Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFFFFFFF) }
                                    },
                                    new Border
                                    {
                                        [!Visual.IsVisibleProperty] = new Binding("!IsActive"),
                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("TextTertiaryBrush"),
                                        CornerRadius = new CornerRadius(4),
                                        Padding = new Thickness(6, 2, 6, 2),
                                        Child = new TextBlock { Text = "Inactive", FontSize = 10, Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFFFFFFF) }
                                    }
                                }
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("DisplayRegistrationNumber"),
                                FontSize = 14,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
                                [!Visual.IsVisibleProperty] = new Binding("DisplayRegistrationNumber") { Converter = StringConverters.IsNotNullOrEmpty }
                            },

                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("ShortDescription"),
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush")
                            }
                        }
                    },

                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 2,
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 4,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Children =
                        {
                            new Button
                            {
                                // The ! at the start of a binding path negates the bound boolean.
                                // For an item with IsDefault true, this star button is hidden and
                                // the Default badge is shown, and the reverse when it is false.
                                // Fixed tooltips use the plain indexer, while the toggle button
                                // binds both its tooltip and its icon with the ! indexer, so they
                                // change with the item's state. The Delete icon takes
                                // SemanticErrorBrush to set it apart from the other actions.
                                [ToolTip.TipProperty] = "Set as Default",
                                [!Button.CommandProperty] = new Binding("SetAsDefaultCommand"),
                                [!Visual.IsVisibleProperty] = new Binding("!IsDefault"),
                                Background = Brushes.Transparent,
                                Padding = new Thickness(8),
                                Content = new SymbolIcon { Symbol = Symbol.Star, FontSize = 16 }
                            },

                            new Button
                            {
                                [ToolTip.TipProperty] = "Edit",
                                [!Button.CommandProperty] = new Binding("EditCommand"),
                                Background = Brushes.Transparent,
                                Padding = new Thickness(8),
                                Content = new SymbolIcon { Symbol = Symbol.Edit, FontSize = 16 }
                            },

                            new Button
                            {
                                [!ToolTip.TipProperty] = new Binding("ToggleActiveTooltip"),
                                [!Button.CommandProperty] = new Binding("ToggleActiveCommand"),
                                Background = Brushes.Transparent,
                                Padding = new Thickness(8),
                                Content = new SymbolIcon { [!SymbolIcon.SymbolProperty] = new Binding("ToggleActiveIcon"), FontSize = 16 }
                            },

                            new Button
                            {
                                [ToolTip.TipProperty] = "Delete",
                                [!Button.CommandProperty] = new Binding("DeleteCommand"),
                                Background = Brushes.Transparent,
                                Padding = new Thickness(8),
                                Content = new SymbolIcon
                                {
                                    Symbol = Symbol.Delete,
                                    FontSize = 16,
                                    [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("SemanticErrorBrush")
                                }
                            }
                        }
                    }
                }
            }
        };
    }
}
