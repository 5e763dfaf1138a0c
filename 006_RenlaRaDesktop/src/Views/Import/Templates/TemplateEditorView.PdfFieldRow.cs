/*
 * Builds, in code, the Avalonia control tree for one clickable row that picks a field value from a
 * PDF. The root is a transparent button wrapping a rounded border, which holds a four-column grid:
 * an accent bar, a text stack, a checkmark and a chevron. Clicks go to a command on the list's
 * view model, and the row's own item is passed along. The item's IsSelecting and HasSelection
 * values switch the selecting cues and the chosen-name-or-hint text on and off.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Import.Templates;

public partial class TemplateEditorView : Window
{
    private partial class FieldRowTemplates
    {
        public static object BuildPdfFieldRow(IServiceProvider serviceProvider)
        {
            var button = new Button();
            // The row's DataContext is the item, so the binding climbs to the nearest ItemsControl
            // and reads AddFromPdfCommand from that control's DataContext instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.AddFromPdfCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            // An empty Binding passes the row's own DataContext, so the shared command can tell
            // which item was clicked.
            button.Bind(Button.CommandParameterProperty, new Binding());
            // In this ARGB value the alpha byte is zero, so the button paints nothing and only the
            // inner border's look shows.
            button.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            button.Padding = new Thickness(0, 0, 0, 0);
            button.Margin = new Thickness(0, 3, 0, 3);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Stretching both the button and its content lets the border fill the whole row width,
            // not just its text.
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            var border = new Border();
            button.Content = border;
            border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
            border.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusSmall"));
            border.Padding = new Thickness(10, 8, 10, 8);
            border.BorderThickness = new Thickness(2, 2, 2, 2);
            // A style in the border's own Styles also applies to the border itself, so this sets
            // the default border colour and keeps it theme-aware.
            border.Styles.Add(new Style(x => x.OfType<Border>())
            {
                Setters = { new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")) }
            });
            // This selector matches Border elements under a Button in the pointer-over state, for
            // a hover background.
            border.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Descendant().OfType<Border>())
            {
                Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush")) }
            });

            // Column 0 (Auto) holds the accent bar, column 1 (*) the text and takes all leftover
            // width, and columns 2 and 3 (Auto) hold the check and chevron icons.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };
            border.Child = grid;

            var accentBar = new Border();
            grid.Children.Add(accentBar);
            accentBar.Width = 3;
            accentBar.CornerRadius = new CornerRadius(2, 2, 2, 2);
            accentBar.Margin = new Thickness(0, 0, 8, 0);
            accentBar.Bind(Visual.IsVisibleProperty, new Binding("IsSelecting"));
            var accentBrush = new SolidColorBrush();
            // The brush's Color follows the AccentPrimary resource as looked up from the accent
            // bar, so the bar recolours when that resource changes.
            accentBrush.Bind(SolidColorBrush.ColorProperty, accentBar.GetResourceObservable("AccentPrimary"));
            accentBar.Background = accentBrush;

            var textPanel = new StackPanel();
            grid.Children.Add(textPanel);
            Grid.SetColumn(textPanel, 1);
            textPanel.Spacing = 2;

            var headerPanel = new StackPanel();
            textPanel.Children.Add(headerPanel);
            headerPanel.Orientation = Orientation.Horizontal;
            headerPanel.Spacing = 6;

            var idText = new TextBlock();
            headerPanel.Children.Add(idText);
            idText.Bind(TextBlock.TextProperty, new Binding("SelectedTemplateIdDisplay"));
            idText.FontSize = 12;
            idText.FontWeight = FontWeight.Medium;
            idText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

            var badge = new Border();
            headerPanel.Children.Add(badge);
            badge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
            badge.CornerRadius = new CornerRadius(3, 3, 3, 3);
            badge.Padding = new Thickness(4, 1, 4, 1);
            // The badge and the accent bar share the IsSelecting binding, so both appear and
            // disappear together.
            badge.Bind(Visual.IsVisibleProperty, new Binding("IsSelecting"));

            var badgeText = new TextBlock();
            badge.Child = badgeText;
            badgeText.Text = "SELECTING...";
            badgeText.FontSize = 8;
            badgeText.FontWeight = FontWeight.SemiBold;
            badgeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextInverseBrush"));

            var nameText = new TextBlock();
            textPanel.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new Binding("SelectedTemplateNameDisplay"));
            nameText.FontSize = 11;
            nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            nameText.FontWeight = FontWeight.Medium;
            // The name line and the hint below bind to HasSelection and its "!" negation, so
            // exactly one of the two is visible at any time.
            nameText.Bind(Visual.IsVisibleProperty, new Binding("HasSelection"));

            var hintText = new TextBlock();
            textPanel.Children.Add(hintText);
            hintText.Text = "Click to select from PDF";
            hintText.FontSize = 10;
            hintText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            hintText.FontStyle = FontStyle.Italic;
            hintText.Bind(Visual.IsVisibleProperty, new Binding("!HasSelection"));

            var checkIcon = new SymbolIcon();
            grid.Children.Add(checkIcon);
            Grid.SetColumn(checkIcon, 2);
            checkIcon.Symbol = Symbol.Checkmark;
            checkIcon.FontSize = 16;
            checkIcon.Bind(global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            // The checkmark appears alongside the selected name, both on HasSelection.
            checkIcon.Bind(Visual.IsVisibleProperty, new Binding("HasSelection"));
            checkIcon.Margin = new Thickness(6, 0, 6, 0);

            var chevronIcon = new SymbolIcon();
            grid.Children.Add(chevronIcon);
            Grid.SetColumn(chevronIcon, 3);
            chevronIcon.Symbol = Symbol.ChevronRight;
            chevronIcon.FontSize = 12;
            chevronIcon.Bind(global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
            // The chevron hides while selecting, when the badge and accent bar appear in its
            // place.
            chevronIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsSelecting"));

            // The button is returned as the root, so the whole row is one click target.
            return button;
        }
    }
}
