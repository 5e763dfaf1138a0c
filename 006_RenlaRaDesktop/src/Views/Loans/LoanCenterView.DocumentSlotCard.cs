/*
 * Builds, in code, the visual tree for a single document slot card. The card shows the slot's
 * label, then either the attached file's name, size and attach time or a "No document attached"
 * notice, plus Attach/Replace, Open and Remove buttons. Text and visibility bind to the card's own
 * DataContext, which is expected to be one slot item. The buttons' commands are looked up on the
 * DataContext of the nearest ItemsControl ancestor, and the slot item itself is passed as the
 * command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Loans;

public partial class LoanCenterView : UserControl
{
    private partial class DocumentSlotCardTemplate
    {
        public static object BuildDocumentSlotCard(IServiceProvider serviceProvider)
        {
            // Binds to the resource observable rather than reading the resource once, so the brush
            // is filled in when the control joins a tree that defines the key and follows later
            // changes to that resource.
            void BindResource(Control control, AvaloniaProperty property, string key) =>
                control.Bind(property, control.GetResourceObservable(key));

            // The card's DataContext is the slot, not the owner of the commands, so the path
            // "DataContext.<name>" is resolved on the closest ItemsControl ancestor. Without such
            // an ancestor the binding yields no command and the button has nothing to run.
            Binding HostCommand(string commandName) =>
                new Binding("DataContext." + commandName)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl)
                    }
                };

            // Width is fixed at 420, and the margin leaves 12 units of space only to the right of
            // and below each card.
            var border = new Border
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8),
                Padding = new Thickness(16, 16, 16, 16),
                Margin = new Thickness(0, 0, 12, 12),
                Width = 420,
                MinHeight = 80
            };
            BindResource(border, Border.BackgroundProperty, "BackgroundSecondaryBrush");

            // Row 0 holds the title across both columns. Row 1, column 0 holds either the document
            // details or the empty notice. Column 1 holds the action buttons across rows 1 and 2.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            border.Child = grid;

            var titleText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetRow(titleText, 0);
            Grid.SetColumnSpan(titleText, 2);
            titleText.Bind(TextBlock.TextProperty, new Binding("Label"));
            BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            grid.Children.Add(titleText);

            var documentPanel = new StackPanel
            {
                Margin = new Thickness(0, 6, 0, 0)
            };
            Grid.SetRow(documentPanel, 1);
            Grid.SetColumn(documentPanel, 0);
            // This panel shares its cell with emptyText, which binds to "!HasDocument", so only
            // one of the two is visible at a time.
            documentPanel.Bind(Visual.IsVisibleProperty, new Binding("HasDocument"));
            grid.Children.Add(documentPanel);

            var fileNameText = new TextBlock
            {
                FontSize = 12
            };
            fileNameText.Bind(TextBlock.TextProperty, new Binding("FileName"));
            BindResource(fileNameText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            documentPanel.Children.Add(fileNameText);

            var detailsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            documentPanel.Children.Add(detailsPanel);

            var fileSizeText = new TextBlock
            {
                FontSize = 11
            };
            fileSizeText.Bind(TextBlock.TextProperty, new Binding("FileSizeDisplay"));
            BindResource(fileSizeText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            detailsPanel.Children.Add(fileSizeText);

            var attachedAtText = new TextBlock
            {
                FontSize = 11
            };
            attachedAtText.Bind(TextBlock.TextProperty, new Binding("AttachedAtDisplay"));
            BindResource(attachedAtText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            detailsPanel.Children.Add(attachedAtText);

            var emptyText = new TextBlock
            {
                Text = "No document attached",
                FontSize = 12,
                Margin = new Thickness(0, 6, 0, 0)
            };
            Grid.SetRow(emptyText, 1);
            Grid.SetColumn(emptyText, 0);
            BindResource(emptyText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
            emptyText.Bind(Visual.IsVisibleProperty, new Binding("!HasDocument"));
            grid.Children.Add(emptyText);

            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(actionsPanel, 1);
            // Spanning rows 1 and 2 with centred alignment keeps the buttons vertically centred
            // beside the document details.
            Grid.SetRowSpan(actionsPanel, 2);
            Grid.SetColumn(actionsPanel, 1);
            grid.Children.Add(actionsPanel);

            var attachButton = new Button
            {
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };
            attachButton.Bind(Button.CommandProperty, HostCommand("AttachDocumentCommand"));
            // A Binding with no path resolves to the DataContext itself, so the command receives
            // the slot item the card represents. The same pattern is used for the Open and Remove
            // buttons.
            attachButton.Bind(Button.CommandParameterProperty, new Binding());
            BindResource(attachButton, Button.BackgroundProperty, "AccentPrimaryBrush");
            BindResource(attachButton, Button.ForegroundProperty, "TextOnAccentBrush");

            // Both labels sit in one Panel and opposite HasDocument bindings show only one, so the
            // same Attach command reads "Replace" once a document exists.
            var attachContent = new Panel();
            var replaceText = new TextBlock { Text = "Replace" };
            replaceText.Bind(Visual.IsVisibleProperty, new Binding("HasDocument"));
            attachContent.Children.Add(replaceText);
            var attachText = new TextBlock { Text = "Attach" };
            attachText.Bind(Visual.IsVisibleProperty, new Binding("!HasDocument"));
            attachContent.Children.Add(attachText);
            attachButton.Content = attachContent;
            actionsPanel.Children.Add(attachButton);

            // Open and Remove are shown only when HasDocument is true, while the attach button is
            // always visible.
            var openButton = new Button
            {
                Content = "Open",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            openButton.Bind(Visual.IsVisibleProperty, new Binding("HasDocument"));
            openButton.Bind(Button.CommandProperty, HostCommand("OpenDocumentCommand"));
            openButton.Bind(Button.CommandParameterProperty, new Binding());
            BindResource(openButton, Button.BorderBrushProperty, "BorderDefaultBrush");
            actionsPanel.Children.Add(openButton);

            var removeButton = new Button
            {
                Content = "Remove",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            removeButton.Bind(Visual.IsVisibleProperty, new Binding("HasDocument"));
            removeButton.Bind(Button.CommandProperty, HostCommand("RemoveDocumentCommand"));
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            // Only the foreground is themed here; with the transparent background and no border
            // thickness set, the button appears as error-coloured text.
            BindResource(removeButton, Button.ForegroundProperty, "SemanticErrorBrush");
            actionsPanel.Children.Add(removeButton);

            // The Border is the root of the card, so every relative binding above resolves against
            // whatever DataContext the caller gives it.
            return border;
        }
    }
}
