/*
 * Builds in code the action cell for each transaction row: a centered strip holding an edit button
 * and a delete button. Both buttons take their commands from the enclosing DataGrid's DataContext
 * and pass the row's own item as the parameter, so one view-model command serves every row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Transactions;
public partial class TransactionListView : UserControl
{
    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    private static Control BuildTransactionActions()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        var editButton = CreateActionButton("EditTransactionCommand", "Edit transaction", Symbol.Edit, "TextSecondaryBrush");
        panel.Children.Add(editButton);

        var deleteButton = CreateActionButton("DeleteTransactionCommand", "Delete transaction", Symbol.Delete, "SemanticErrorBrush");
        // The "!" negates IsLocked, so locked rows show only the edit button.
        deleteButton.Bind(Visual.IsVisibleProperty, new Binding("!IsLocked"));
        panel.Children.Add(deleteButton);

        return panel;
    }

    private static Button CreateActionButton(string commandName, string tip, Symbol symbol, string foregroundKey)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4),
            Cursor = new Cursor(StandardCursorType.Hand)
        };

        // Commands live on the grid's view model rather than on the row item, so the binding
        // climbs to the DataGrid ancestor; with no match it falls back to no command.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(DataGrid) },
            FallbackValue = null
        });
        // A pathless binding passes the row's DataContext itself.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, tip);

        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 14
        };
        // Dynamic resource lookup lets the icon color follow theme changes.
        icon[!FAIconElement.ForegroundProperty] = new DynamicResourceExtension(foregroundKey);
        button.Content = icon;

        return button;
    }
}
