/*
 * Builds, in code, the control tree for one reconciliation suggestion card: a bordered card whose
 * five grid rows hold a header with type icon, title and confidence badge, a description, an
 * optional warning, optional ledger and statement match details, and a row of action buttons.
 * Every shown value comes from bindings against the suggestion item's DataContext. Colours, radii
 * and fonts are bound to resource keys, so they follow later resource changes. Converters are
 * looked up once, at build time, from the host passed in. The buttons take their commands from the
 * DataContext of the nearest ItemsControl ancestor and pass the suggestion itself as the
 * parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using System;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class AIAssistantPanel : UserControl
{
    private Border? _uploadArea;

    // Constructor and InitializeComponent: not built - they load markup and an upload area that are not in the source; the panel is built by the constructor in AIAssistantPanel.axaml.cs and InitializeComponent in AIAssistantPanel.Layout.cs

    private static class SuggestionItemTemplate
    {
        /// <summary>
        /// Each call returns a fresh, unshared tree, so one card can be built per item. The
        /// converter resources must already be reachable from the given host, because FindConverter
        /// resolves them now; unlike brushes, they are not rebound later.
        /// </summary>
        public static Control Build(IResourceHost resources)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };
            // These brushes are bound through resource observables rather than copied, so the card
            // repaints when the resource under the same key changes.
            BindResource(card, Border.BackgroundProperty, "BackgroundPrimaryBrush");
            BindResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
            BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

            // Each section sets its own row index, 0 to 4, with Grid.SetRow, so placement does not
            // depend on the order of the Add calls below. A section whose IsVisible is false takes
            // no height in its Auto row.
            var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto") };
            card.Child = layout;

            layout.Children.Add(BuildHeader(resources));
            layout.Children.Add(BuildDescription());
            layout.Children.Add(BuildWarning());
            layout.Children.Add(BuildMatchDetails(resources));
            layout.Children.Add(BuildActions());

            return card;
        }

        private static Control BuildHeader(IResourceHost resources)
        {
            // The star column in the middle takes the free width, pushing the badge in column 2 to
            // the right edge while the icon and title stay left.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            Grid.SetRow(header, 0);

            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetColumn(titleRow, 0);
            // All six icons sit side by side and bind IsVisible to Type. The converter, given the
            // type name as parameter, decides which ones show. The last icon uses a different
            // converter with no parameter.
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Clock, "SemanticWarningBrush", "SuggestionTypeToIconVisibleConverter", "OutstandingCheck"));
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Copy, "SemanticWarningBrush", "SuggestionTypeToIconVisibleConverter", "PossibleDuplicate"));
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Add, "AccentPrimaryBrush", "SuggestionTypeToIconVisibleConverter", "MissingTransaction"));
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Money, "SemanticWarningBrush", "SuggestionTypeToIconVisibleConverter", "BankFeeDetected"));
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Sparkle, "AIAccentBrush", "SuggestionTypeToIconVisibleConverter", "SmartMatch"));
            titleRow.Children.Add(CreateTypeIcon(resources, Symbol.Info, "SemanticInfoBrush", "SuggestionTypeToInfoVisibleConverter", null));

            var title = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Medium,
                TextWrapping = TextWrapping.Wrap
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            titleRow.Children.Add(title);
            header.Children.Add(titleRow);

            var badge = new Border { Padding = new Thickness(8, 2) };
            Grid.SetColumn(badge, 2);
            // Whether the badge shows and which background it gets both come from converters
            // applied to the item's Confidence.
            badge.Bind(Visual.IsVisibleProperty, new Binding("Confidence")
            {
                Converter = FindConverter(resources, "ConfidenceToVisibleConverter")
            });
            badge.Bind(Border.BackgroundProperty, new Binding("Confidence")
            {
                Converter = FindConverter(resources, "ConfidenceToBackgroundConverter")
            });
            BindResource(badge, Border.CornerRadiusProperty, "RadiusSmall");

            var badgeText = new TextBlock { FontSize = 10, FontWeight = FontWeight.Medium };
            BindResource(badgeText, TextBlock.ForegroundProperty, "TextInverseBrush");
            // The inlines are a bound run, a literal space and a percent sign. A Confidence of 87
            // therefore reads "87 %".
            badgeText.Inlines = new InlineCollection
            {
                CreateBoundRun("Confidence"),
                " ",
                new Run("%")
            };
            badge.Child = badgeText;
            header.Children.Add(badge);

            return header;
        }

        private static Control BuildDescription()
        {
            // The left margin of 24 matches the 16-point icon plus the 8-pixel spacing in the
            // title row, so the text lines up under the title rather than under the icon.
            var description = new TextBlock
            {
                FontSize = 12,
                Margin = new Thickness(24, 8, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetRow(description, 1);
            description.Bind(TextBlock.TextProperty, new Binding("Description"));
            BindResource(description, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            return description;
        }

        private static Control BuildWarning()
        {
            var warning = new Border
            {
                Padding = new Thickness(12, 8),
                Margin = new Thickness(24, 8, 0, 0)
            };
            Grid.SetRow(warning, 2);
            // The warning box appears only when Warning is neither null nor empty. A blank warning
            // leaves no empty tinted box.
            warning.Bind(Visual.IsVisibleProperty, new Binding("Warning")
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });
            BindResource(warning, Border.BackgroundProperty, "BackgroundTertiaryBrush");
            BindResource(warning, Border.CornerRadiusProperty, "RadiusSmall");

            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

            var icon = new SymbolIcon { Symbol = Symbol.Lightbulb, FontSize = 14 };
            BindResource(icon, FAIconElement.ForegroundProperty, "SemanticWarningBrush");
            content.Children.Add(icon);

            var text = new TextBlock
            {
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                FontStyle = FontStyle.Italic
            };
            text.Bind(TextBlock.TextProperty, new Binding("Warning"));
            BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            content.Children.Add(text);

            warning.Child = content;
            return warning;
        }

        private static Control BuildMatchDetails(IResourceHost resources)
        {
            var details = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(24, 8, 0, 0)
            };
            Grid.SetRow(details, 3);
            // The whole details block hides when SuggestedMatch is null. The dotted paths inside
            // it then have nothing to show.
            details.Bind(Visual.IsVisibleProperty, new Binding("SuggestedMatch")
            {
                Converter = ObjectConverters.IsNotNull
            });
            BindResource(details, Border.BackgroundProperty, "BackgroundTertiaryBrush");
            BindResource(details, Border.CornerRadiusProperty, "RadiusSmall");

            // Rows 1 and 3 are fixed gaps of 8 and 12 pixels. Content sits only in rows 0, 2 and
            // 4, which is why CreateEntryRow receives 0 and 2 and the confidence panel gets 4.
            var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,8,Auto,12,Auto") };
            details.Child = grid;

            grid.Children.Add(CreateEntryRow(0, "OtterLedger:", "SuggestedMatch.LedgerDate", "SuggestedMatch.LedgerDescription", "SuggestedMatch.LedgerAmount"));
            grid.Children.Add(CreateEntryRow(2, "Statement:", "SuggestedMatch.StatementDate", "SuggestedMatch.StatementDescription", "SuggestedMatch.StatementAmount"));

            var confidencePanel = new StackPanel { Spacing = 4 };
            Grid.SetRow(confidencePanel, 4);

            var confidenceRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

            var confidenceLabel = new TextBlock { Text = "Match Confidence:", FontSize = 11 };
            BindResource(confidenceLabel, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            confidenceRow.Children.Add(confidenceLabel);

            var confidenceValue = new TextBlock { FontSize = 11, FontWeight = FontWeight.Medium };
            // This colour follows SuggestedMatch.Confidence, not the card-level Confidence that
            // drives the header badge.
            confidenceValue.Bind(TextBlock.ForegroundProperty, new Binding("SuggestedMatch.Confidence")
            {
                Converter = FindConverter(resources, "ConfidenceToForegroundConverter")
            });
            confidenceValue.Inlines = new InlineCollection
            {
                CreateBoundRun("SuggestedMatch.Confidence"),
                " ",
                new Run("%")
            };
            confidenceRow.Children.Add(confidenceValue);
            confidencePanel.Children.Add(confidenceRow);

            var explanation = new TextBlock { FontSize = 11, FontStyle = FontStyle.Italic };
            // The path is resolved against the suggestion item itself, not against SuggestedMatch.
            explanation.Bind(TextBlock.TextProperty, new Binding("Explanation"));
            BindResource(explanation, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            confidencePanel.Children.Add(explanation);

            grid.Children.Add(confidencePanel);
            return details;
        }

        private static Control CreateEntryRow(int row, string label, string datePath, string descriptionPath, string amountPath)
        {
            // The fixed 80-pixel label column makes the summaries of both entry rows start at the
            // same x. The Auto column keeps each amount at the right edge.
            var entry = new Grid { ColumnDefinitions = new ColumnDefinitions("80,*,Auto") };
            Grid.SetRow(entry, row);

            var caption = new TextBlock { Text = label, FontSize = 11 };
            Grid.SetColumn(caption, 0);
            BindResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            entry.Children.Add(caption);

            var summary = new TextBlock { FontSize = 12 };
            Grid.SetColumn(summary, 1);
            BindResource(summary, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            // The date run is followed by one literal space, a two-space run and another space,
            // giving four spaces before the description.
            summary.Inlines = new InlineCollection
            {
                CreateBoundRun(datePath),
                " ",
                new Run("  "),
                " ",
                CreateBoundRun(descriptionPath)
            };
            entry.Children.Add(summary);

            var amount = new TextBlock { FontSize = 12 };
            Grid.SetColumn(amount, 2);
            amount.Bind(TextBlock.TextProperty, new Binding(amountPath));
            // A monospace font keeps the digits of the two amounts in matching columns, so they
            // can be compared by eye.
            BindResource(amount, TextBlock.FontFamilyProperty, "MonospaceFontFamily");
            BindResource(amount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            entry.Children.Add(amount);

            return entry;
        }

        private static Control BuildActions()
        {
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(24, 12, 0, 0)
            };
            Grid.SetRow(actions, 4);
            // With no primary text, the whole row, secondary and tertiary buttons included, is
            // hidden. With primary text present, each outlined button still hides on its own empty
            // text.
            actions.Bind(Visual.IsVisibleProperty, new Binding("PrimaryActionText")
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });

            var primary = CreateActionButton("PrimaryActionText", "ApplySuggestionCommand");
            BindResource(primary, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
            BindResource(primary, TemplatedControl.ForegroundProperty, "TextInverseBrush");
            BindResource(primary, TemplatedControl.CornerRadiusProperty, "RadiusSmall");
            actions.Children.Add(primary);

            // The secondary and tertiary buttons both bind to DismissSuggestionCommand, so either
            // one runs the same command with the same suggestion parameter.
            actions.Children.Add(CreateOutlinedActionButton("SecondaryActionText", "DismissSuggestionCommand"));
            actions.Children.Add(CreateOutlinedActionButton("TertiaryActionText", "DismissSuggestionCommand"));

            return actions;
        }

        private static Button CreateOutlinedActionButton(string contentPath, string commandPath)
        {
            var button = CreateActionButton(contentPath, commandPath);
            // The transparent background is a plain local value, while the border brush and radius
            // stay bound to resources.
            button.Background = Brushes.Transparent;
            BindResource(button, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
            button.BorderThickness = new Thickness(1);
            BindResource(button, TemplatedControl.CornerRadiusProperty, "RadiusSmall");
            // This visibility binding is on the button itself, so an empty caption hides just that
            // button and not the row.
            button.Bind(Visual.IsVisibleProperty, new Binding(contentPath)
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });
            return button;
        }

        private static Button CreateActionButton(string contentPath, string commandPath)
        {
            var button = new Button
            {
                Padding = new Thickness(12, 6),
                FontSize = 12
            };
            button.Bind(ContentControl.ContentProperty, new Binding(contentPath));
            // For "ApplySuggestionCommand", the path becomes "DataContext.ApplySuggestionCommand",
            // read from the nearest ItemsControl ancestor. If there is no such ancestor or no such
            // property, FallbackValue null leaves the button with no command.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                },
                FallbackValue = null
            });
            // A binding with no path yields the button's own DataContext, so the command receives
            // the suggestion item this card shows.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        private static SymbolIcon CreateTypeIcon(IResourceHost resources, Symbol symbol, string brushKey, string converterKey, string? parameter)
        {
            var icon = new SymbolIcon { Symbol = symbol, FontSize = 16 };
            BindResource(icon, FAIconElement.ForegroundProperty, brushKey);
            // The type icons bind their visibility to the item's Type, and their colour to a
            // resource brush.
            var visibility = new Binding("Type") { Converter = FindConverter(resources, converterKey) };
            // The parameter is set only when one is given. The info icon therefore gets no
            // parameter, and its converter has to decide from Type alone.
            if (parameter != null)
            {
                visibility.ConverterParameter = parameter;
            }
            icon.Bind(Visual.IsVisibleProperty, visibility);
            return icon;
        }

        private static Run CreateBoundRun(string path)
        {
            var run = new Run();
            // A Run is used here so bound values can be mixed with literal text inside one
            // TextBlock.
            run.Bind(Run.TextProperty, new Binding(path));
            return run;
        }

        private static IValueConverter? FindConverter(IResourceHost resources, string key)
        {
            // The as cast gives null when the key is absent or holds something other than an
            // IValueConverter. The binding then runs without a converter.
            return resources.FindResource(key) as IValueConverter;
        }

        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            // GetResourceObservable emits the current value for the key and emits again whenever
            // it changes, so a resource swap restyles built cards without rebuilding them.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
