/*
 * Builds in code the visual tree for one selectable field row: a stretched button wraps a bordered
 * card whose four-column grid holds a pulsing accent bar, a text column, a success icon and a
 * chevron. Every part reads its state from the row's data item through bindings to Selected,
 * IsRequired, DetectSucceeded, Name and TargetField, so the row redraws when those properties
 * change. Clicking runs SelectFieldCommand from the enclosing ItemsControl's DataContext and
 * passes the row's own item. Colors and corner radii come from dynamic resources, so a theme
 * switch restyles the row without rebuilding it.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Import.Templates
{
    public partial class TemplateEditorView : Window
    {
        private partial class FieldRowTemplates
        {
            public static object BuildFieldRow(IServiceProvider serviceProvider)
            {
                // The background's alpha byte is zero, so the button is fully transparent and the
                // card supplies the visible surface; zero padding lets the card fill the whole
                // button.
                var button = new Button
                {
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFU),
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 4, 0, 4),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                };
                // The row's own DataContext is the field item, so the command is looked up on the
                // DataContext of the nearest ItemsControl ancestor instead.
                button.Bind(Button.CommandProperty, new Binding("DataContext.SelectFieldCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                });
                // A Binding with no path binds to the DataContext itself, so the command receives
                // the clicked field item as its parameter.
                button.Bind(Button.CommandParameterProperty, new Binding());

                var card = new Border
                {
                    Padding = new Thickness(12, 10, 12, 10),
                    BorderThickness = new Thickness(2, 2, 2, 2),
                };
                button.Content = card;
                card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
                card.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusSmall"));
                var borderBrushBinding = new MultiBinding { Converter = BoolConverters.Or };
                borderBrushBinding.Bindings.Add(new Binding("Selected"));
                card.Bind(Border.BorderBrushProperty, borderBrushBinding);

                // Styles placed in card.Styles apply to the card and to Border elements inside it,
                // such as the accent bar and the badge.
                var defaultBorderStyle = new Style(x => x.OfType<Border>());
                defaultBorderStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")));
                card.Styles.Add(defaultBorderStyle);

                // The selector matches Border descendants of a button in the pointer-over state,
                // so hovering anywhere on the row switches the card background to the secondary
                // brush.
                var hoverStyle = new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>());
                hoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush")));
                card.Styles.Add(hoverStyle);

                // Column 0 holds the accent bar, which gets no column setting and so uses the
                // default; column 1 stretches for the text, and columns 2 and 3 hold the two
                // icons.
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
                card.Child = grid;

                var accentBar = new Border
                {
                    Width = 4,
                    CornerRadius = new CornerRadius(2, 2, 2, 2),
                    Margin = new Thickness(0, 0, 10, 0),
                };
                grid.Children.Add(accentBar);
                // The accent bar, the selecting badge and the hidden chevron all follow Selected,
                // so a selected row swaps its chevron for the bar and the badge.
                accentBar.Bind(Visual.IsVisibleProperty, new Binding("Selected"));
                var accentBrush = new SolidColorBrush();
                // "AccentPrimary" is looked up as a color, unlike the brush keys used elsewhere,
                // and the observable keeps the brush's color in step with later resource changes.
                accentBrush.Bind(SolidColorBrush.ColorProperty, accentBar.GetResourceObservable("AccentPrimary"));
                accentBar.Background = accentBrush;
                var pulseStyle = new Style(x => x.OfType<Border>());
                // With Alternate playback and an infinite count, the opacity fades from 1.0 to 0.4
                // over 500 ms and then back again, which makes a full pulse last one second.
                pulseStyle.Animations.Add(new Animation
                {
                    Duration = TimeSpan.FromMilliseconds(500),
                    IterationCount = IterationCount.Infinite,
                    PlaybackDirection = PlaybackDirection.Alternate,
                    Children =
                    {
                        new KeyFrame { Cue = new Cue(0.0), Setters = { new Setter(Visual.OpacityProperty, 1.0) } },
                        new KeyFrame { Cue = new Cue(1.0), Setters = { new Setter(Visual.OpacityProperty, 0.4) } },
                    },
                });
                accentBar.Styles.Add(pulseStyle);

                var textColumn = new StackPanel { Spacing = 2 };
                Grid.SetColumn(textColumn, 1);
                grid.Children.Add(textColumn);

                var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                textColumn.Children.Add(header);

                var nameText = new TextBlock { FontSize = 13, FontWeight = FontWeight.Medium };
                header.Children.Add(nameText);
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
                nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

                var requiredMark = new TextBlock { Text = "*", FontSize = 13 };
                header.Children.Add(requiredMark);
                requiredMark.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
                // The red asterisk appears only when the item's IsRequired is true.
                requiredMark.Bind(Visual.IsVisibleProperty, new Binding("IsRequired"));

                var selectingBadge = new Border
                {
                    CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0),
                    Padding = new Thickness(6, 2, 6, 2),
                };
                header.Children.Add(selectingBadge);
                selectingBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
                selectingBadge.Bind(Visual.IsVisibleProperty, new Binding("Selected"));
                var selectingText = new TextBlock { Text = "SELECTING...", FontSize = 9, FontWeight = FontWeight.SemiBold };
                selectingBadge.Child = selectingText;
                selectingText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush"));

                var targetText = new TextBlock { FontSize = 12, FontWeight = FontWeight.Medium };
                textColumn.Children.Add(targetText);
                // The target text and the hint below it are mutually exclusive: the "!" in
                // "!DetectSucceeded" negates the bound value, so exactly one of the two shows.
                targetText.Bind(TextBlock.TextProperty, new Binding("TargetField"));
                targetText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
                targetText.Bind(Visual.IsVisibleProperty, new Binding("DetectSucceeded"));

                var hintText = new TextBlock { Text = "Click to select from PDF", FontSize = 11, FontStyle = FontStyle.Italic };
                textColumn.Children.Add(hintText);
                hintText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                hintText.Bind(Visual.IsVisibleProperty, new Binding("!DetectSucceeded"));

                var successIcon = new SymbolIcon
                {
                    Symbol = Symbol.CheckmarkCircle,
                    FontSize = 18,
                    Margin = new Thickness(8, 0, 8, 0),
                };
                // The checkmark sits in column 2 and shows only once detection has succeeded;
                // while it is hidden it takes no space in that Auto column.
                Grid.SetColumn(successIcon, 2);
                grid.Children.Add(successIcon);
                successIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
                successIcon.Bind(Visual.IsVisibleProperty, new Binding("DetectSucceeded"));

                var chevronIcon = new SymbolIcon
                {
                    Symbol = Symbol.ChevronRight,
                    FontSize = 14,
                    Margin = new Thickness(4, 0, 0, 0),
                };
                // The chevron sits in the last column and hides while the row is selected.
                Grid.SetColumn(chevronIcon, 3);
                grid.Children.Add(chevronIcon);
                chevronIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                chevronIcon.Bind(Visual.IsVisibleProperty, new Binding("!Selected"));

                // Only the outer button is returned, and the caller receives it as object.
                return button;
            }
        }
    }
}
