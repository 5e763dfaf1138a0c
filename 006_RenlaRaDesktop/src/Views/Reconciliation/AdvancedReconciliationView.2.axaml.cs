/*
 * Builds, in code, the visual tree for one reconciliation row: a bordered two-column grid with the
 * bank statement line on the left and the matching register transaction on the right. Build is the
 * entry point, and the helpers below it each return one finished piece. Every plain binding
 * resolves against the row's own DataContext. Command bindings instead climb to the nearest
 * ItemsControl and read commands from its DataContext. Theme brushes and fonts are attached
 * through Dynamic so they follow resource changes, while converters are looked up once, at build
 * time, through Converter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class AdvancedReconciliationView : UserControl
{
    private partial class MatchRowTemplate
    {
        /// <summary>
        /// Returns a new control tree on each call, so every row gets its own controls and
        /// bindings.
        /// </summary>
        public static Control Build(AdvancedReconciliationView view)
        {
            // Only a bottom border is drawn, so stacked rows are separated by a single line.
            var row = new Border { BorderThickness = new Thickness(0, 0, 0, 1) };
            Dynamic(row, Border.BorderBrushProperty, "BorderSubtleBrush");

            // Two star columns split the row width evenly between statement and register, whatever
            // each side contains.
            var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            row.Child = columns;

            // Each side sets its own Grid column, so the order in which the two sides are added
            // does not affect where they appear.
            columns.Children.Add(BuildStatementSide(view));
            columns.Children.Add(BuildRegisterSide(view));

            return row;
        }

        /// <summary>
        /// Uses a Panel so the details grid and the Missing placeholder share the same cell, and
        /// their visibility bindings decide which one shows.
        /// </summary>
        private static Control BuildStatementSide(AdvancedReconciliationView view)
        {
            // The right-hand border on this side is the vertical divider between the two halves of
            // the row.
            var side = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                ClipToBounds = true,
                BorderThickness = new Thickness(0, 0, 1, 0)
            };
            Grid.SetColumn(side, 0);
            Dynamic(side, Border.BorderBrushProperty, "BorderDefaultBrush");
            // The same IsMatched-to-background conversion is applied to both sides so a matched
            // row is tinted across its full width.
            side.Bind(Border.BackgroundProperty, new Binding("IsMatched")
            {
                Converter = Converter(view, "BoolToReconciliationRowBackgroundConverter")
            });

            var content = new Panel();
            side.Child = content;

            // Fixed 70 and 80 pixel date and amount columns keep those values lined up from row to
            // row. The star column takes the remaining space for the description.
            var details = new Grid { ColumnDefinitions = new ColumnDefinitions("70,*,80,Auto") };
            // Hidden whenever StatementLine is null, so no empty date or amount cells appear on a
            // row with no statement line.
            details.Bind(Visual.IsVisibleProperty, new Binding("StatementLine") { Converter = ObjectConverters.IsNotNull });
            content.Children.Add(details);

            var date = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(date, 0);
            date.Bind(TextBlock.TextProperty, new Binding("StatementLine.DateDisplay"));
            Dynamic(date, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            Dynamic(date, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            details.Children.Add(date);

            var description = new TextBlock
            {
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(description, 1);
            description.Bind(TextBlock.TextProperty, new Binding("StatementLine.Description"));
            Dynamic(description, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            details.Children.Add(description);

            var amount = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Medium,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(amount, 2);
            amount.Bind(TextBlock.TextProperty, new Binding("StatementLine.AmountDisplay"));
            Dynamic(amount, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            // The brush comes from the numeric Amount rather than from the formatted
            // AmountDisplay, so the converter works on the decimal itself.
            amount.Bind(TextBlock.ForegroundProperty, new Binding("StatementLine.Amount")
            {
                Converter = Converter(view, "DecimalToAmountBrushConverter")
            });
            details.Children.Add(amount);

            var invertButton = new Button
            {
                FontSize = 9,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(4, 0, 0, 0),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(invertButton, 3);
            // The command comes from the list's view model, and the statement line is passed as
            // the parameter so the command knows which line to flip.
            invertButton.Bind(Button.CommandProperty, ViewModelCommand("InvertSignCommand"));
            invertButton.Bind(Button.CommandParameterProperty, new Binding("StatementLine"));
            ToolTip.SetTip(invertButton, "Invert sign (flip positive/negative)");
            // The inverted class is present only while IsSignInverted is true. Passing null as the
            // anchor lets the class follow the binding without a separate source object.
            invertButton.BindClass("inverted", new Binding("StatementLine.IsSignInverted"), null);

            // Local styles on the button: the first matches every Button and sets a background
            // whose alpha byte is zero, so the button is fully transparent. The second adds the
            // inverted class and is added later, so its setters win whenever that class is
            // present.
            var normalStyle = new Style(x => x.OfType<Button>());
            normalStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)));
            normalStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush")));
            invertButton.Styles.Add(normalStyle);

            var invertedStyle = new Style(x => x.OfType<Button>().Class("inverted"));
            invertedStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SemanticWarningMutedBrush")));
            invertedStyle.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("SemanticWarningBrush")));
            invertButton.Styles.Add(invertedStyle);

            var invertContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
            invertContent.Children.Add(new SymbolIcon { Symbol = (Symbol)446, FontSize = 10 });
            invertContent.Children.Add(new TextBlock
            {
                Text = "+/-",
                FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center
            });
            invertButton.Content = invertContent;
            details.Children.Add(invertButton);

            var missing = new TextBlock
            {
                Text = "Missing",
                FontSize = 12,
                FontStyle = FontStyle.Italic,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Unlike the details grid, this placeholder is driven by its own flag rather than by
            // StatementLine being null.
            missing.Bind(Visual.IsVisibleProperty, new Binding("IsStatementMissing"));
            Dynamic(missing, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            content.Children.Add(missing);

            return side;
        }

        /// <summary>
        /// The register side accepts drops and carries a dropHover class. Its content is two
        /// overlaid alternatives: the transaction card and the missing-transaction controls.
        /// </summary>
        private static Control BuildRegisterSide(AdvancedReconciliationView view)
        {
            var side = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                ClipToBounds = true
            };
            Grid.SetColumn(side, 1);
            // Only allows drops on this border. Handling of drag-over and drop events is not set
            // up in this builder.
            DragDrop.SetAllowDrop(side, true);
            side.BindClass("dropHover", new Binding("IsDropHover"), null);
            side.Bind(Border.BackgroundProperty, new Binding("IsMatched")
            {
                Converter = Converter(view, "BoolToReconciliationRowBackgroundConverter")
            });

            // A fixed ARGB brush instead of a theme resource, so this colour does not change with
            // the theme.
            var dropHoverStyle = new Style(x => x.OfType<Border>().Class("dropHover"));
            dropHoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x40404040)));
            side.Styles.Add(dropHoverStyle);

            var content = new Panel();
            side.Child = content;

            content.Children.Add(BuildRegisterTransaction(view));
            content.Children.Add(BuildRegisterMissing());

            return side;
        }

        /// <summary>
        /// Builds the card for an existing register transaction. It is visible only when
        /// RegisterTransaction is not null, and it is also where drags of that transaction begin.
        /// </summary>
        private static Control BuildRegisterTransaction(AdvancedReconciliationView view)
        {
            // The negative margin exactly cancels the padding. For example, 4 pixels left and
            // right and 2 top and bottom are removed again, so the text lines up with the
            // statement side while a pending highlight extends into the side's padding.
            var card = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(-4, -2, -4, -2)
            };
            card.Bind(Visual.IsVisibleProperty, new Binding("RegisterTransaction") { Converter = ObjectConverters.IsNotNull });
            // Bubble routing lets presses on the card's child text reach this handler. Because the
            // handler is added without handledEventsToo, presses that a child such as the checkbox
            // or Clear button marks handled do not start a drag.
            card.AddHandler(InputElement.PointerPressedEvent, view.OnRegisterDragStarted,
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // A pending transaction gets the warning background and a 1 pixel warning border
            // through the local style below.
            card.BindClass("pendingTx", new Binding("IsPendingTransaction"), null);

            var pendingStyle = new Style(x => x.OfType<Border>().Class("pendingTx"));
            pendingStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SemanticWarningMutedBrush")));
            pendingStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SemanticWarningBrush")));
            pendingStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
            card.Styles.Add(pendingStyle);

            // Columns from left to right: cleared checkbox, fixed date, star description, fixed
            // amount, and action buttons.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,70,*,80,Auto") };
            card.Child = grid;

            var cleared = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(cleared, 0);
            // IsChecked binds two-way by default, so ticking the box writes IsCleared back to the
            // row item.
            cleared.Bind(ToggleButton.IsCheckedProperty, new Binding("IsCleared"));
            ToolTip.SetTip(cleared, "Include in cleared balance");
            grid.Children.Add(cleared);

            var date = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(date, 1);
            date.Bind(TextBlock.TextProperty, new Binding("RegisterTransaction.DateDisplay"));
            Dynamic(date, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            Dynamic(date, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            grid.Children.Add(date);

            var descriptionPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(descriptionPanel, 2);
            grid.Children.Add(descriptionPanel);

            // The description takes the star column and trims with an ellipsis, while the Auto
            // column keeps the transfer badge at its natural width instead of letting it be
            // squeezed.
            var descriptionLine = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            descriptionPanel.Children.Add(descriptionLine);

            var description = new TextBlock { FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(description, 0);
            description.Bind(TextBlock.TextProperty, new Binding("RegisterTransaction.Description"));
            Dynamic(description, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            descriptionLine.Children.Add(description);

            var transferBadge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(transferBadge, 1);
            transferBadge.Bind(Visual.IsVisibleProperty, new Binding("RegisterTransaction.IsTransfer"));
            Dynamic(transferBadge, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
            descriptionLine.Children.Add(transferBadge);

            var transferContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
            transferBadge.Child = transferContent;

            var transferIcon = new SymbolIcon { Symbol = (Symbol)446, FontSize = 10 };
            Dynamic(transferIcon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "AccentPrimaryBrush");
            transferContent.Children.Add(transferIcon);

            var transferText = new TextBlock { Text = "Transfer", FontSize = 10 };
            Dynamic(transferText, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
            transferContent.Children.Add(transferText);

            // Stacked under the description line inside the same panel. It shows only for pending
            // transactions, together with the Clear button.
            var pendingNote = new TextBlock
            {
                Text = "Transaction is waiting to be cleared",
                FontSize = 10,
                FontStyle = FontStyle.Italic
            };
            Dynamic(pendingNote, TextBlock.ForegroundProperty, "SemanticErrorBrush");
            pendingNote.Bind(Visual.IsVisibleProperty, new Binding("IsPendingTransaction"));
            descriptionPanel.Children.Add(pendingNote);

            var amount = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Medium,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(amount, 3);
            amount.Bind(TextBlock.TextProperty, new Binding("RegisterTransaction.AmountDisplay"));
            Dynamic(amount, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
            // Same sign-based brush as the statement amount, so amounts on both sides use matching
            // colours.
            amount.Bind(TextBlock.ForegroundProperty, new Binding("RegisterTransaction.Amount")
            {
                Converter = Converter(view, "DecimalToAmountBrushConverter")
            });
            grid.Children.Add(amount);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Margin = new Thickness(8, 0, 0, 0)
            };
            Grid.SetColumn(actions, 4);
            grid.Children.Add(actions);

            var clearButton = new Button
            {
                Content = "Clear",
                FontSize = 10,
                Padding = new Thickness(8, 4, 8, 4),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(4)
            };
            Dynamic(clearButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
            Dynamic(clearButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
            clearButton.Bind(Visual.IsVisibleProperty, new Binding("IsPendingTransaction"));
            // The register transaction, not the statement line, is the parameter here, because
            // clearing acts on the pending register entry.
            clearButton.Bind(Button.CommandProperty, ViewModelCommand("ClearPendingTransactionCommand"));
            clearButton.Bind(Button.CommandParameterProperty, new Binding("RegisterTransaction"));
            ToolTip.SetTip(clearButton, "Clear this pending transaction for reconciliation");
            actions.Children.Add(clearButton);

            return card;
        }

        /// <summary>
        /// Builds what shows when there is no register entry: a batch-selection checkbox, a Missing
        /// label and a Review action. The whole grid is driven by IsRegisterMissing.
        /// </summary>
        private static Control BuildRegisterMissing()
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            grid.Bind(Visual.IsVisibleProperty, new Binding("IsRegisterMissing"));

            var batchSelect = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(batchSelect, 0);
            // Two-way by default, so the row item's IsSelectedForBatch tracks this checkbox.
            batchSelect.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelectedForBatch"));
            ToolTip.SetTip(batchSelect, "Select for batch add");
            grid.Children.Add(batchSelect);

            var missing = new TextBlock
            {
                Text = "Missing",
                FontSize = 12,
                FontStyle = FontStyle.Italic,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(missing, 1);
            Dynamic(missing, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            grid.Children.Add(missing);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            Grid.SetColumn(actions, 2);
            grid.Children.Add(actions);

            var reviewButton = new Button
            {
                FontSize = 10,
                Padding = new Thickness(8, 4, 8, 4),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4)
            };
            Dynamic(reviewButton, TemplatedControl.BackgroundProperty, "BackgroundTertiaryBrush");
            Dynamic(reviewButton, TemplatedControl.ForegroundProperty, "TextSecondaryBrush");
            Dynamic(reviewButton, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
            reviewButton.Bind(Button.CommandProperty, ViewModelCommand("AddAsPendingCommand"));
            // With no register transaction on the row, the statement line is the only data the add
            // command can receive.
            reviewButton.Bind(Button.CommandParameterProperty, new Binding("StatementLine"));
            ToolTip.SetTip(reviewButton, "Add as pending — review in Banking view");

            var reviewContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            reviewContent.Children.Add(new SymbolIcon { Symbol = (Symbol)1824, FontSize = 10 });
            reviewContent.Children.Add(new TextBlock { Text = "Review", FontSize = 10 });
            reviewButton.Content = reviewContent;
            actions.Children.Add(reviewButton);

            return grid;
        }

        /// <summary>
        /// The row's DataContext is the item, so commands are read from DataContext of the nearest
        /// ancestor ItemsControl. When that ancestor or property cannot be resolved, FallbackValue
        /// leaves Command null.
        /// </summary>
        private static Binding ViewModelCommand(string commandName) => new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
            FallbackValue = null
        };

        /// <summary>
        /// Looked up once, when the row is built. It returns null if the key is not found or the
        /// resource is not an IValueConverter, and the binding then has no converter.
        /// </summary>
        private static IValueConverter? Converter(AdvancedReconciliationView view, string resourceKey)
            => view.FindResource(resourceKey) as IValueConverter;

        /// <summary>
        /// Binds to the resource's observable, so the property updates whenever the resource behind
        /// the key changes, for example on a theme switch.
        /// </summary>
        private static void Dynamic(StyledElement target, AvaloniaProperty property, string resourceKey)
            => target.Bind(property, target.GetResourceObservable(resourceKey));
    }
}
