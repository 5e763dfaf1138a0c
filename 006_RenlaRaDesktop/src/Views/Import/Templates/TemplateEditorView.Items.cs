/*
 * Builds the clickable rows for the two side-panel mapping lists. Field and column rows share one
 * builder that differs only in the command name and the value path. Each row binds a label, a
 * trimmed value and a check icon shown once the item is configured, all read from the row item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Import.Templates;

public partial class TemplateEditorView
{
    // One row per mapped field or table column: clicking it selects the item in the view model so
    // the next PDF selection is captured for it.
    private static Control BuildFieldMappingItem() => BuildMappingRow("SelectFieldCommand", "Value");

    /// <summary>
    /// Same row, but clicking runs SelectTableColumnCommand and the middle column shows SampleValue
    /// instead of Value.
    /// </summary>
    private static Control BuildColumnMappingItem() => BuildMappingRow("SelectTableColumnCommand", "SampleValue");

    private static Control BuildMappingRow(string selectCommand, string valuePath)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };

        var label = CreateText(string.Empty, 12, "TextPrimaryBrush");
        SetBinding(label, TextBlock.TextProperty, "DisplayLabel");
        grid.Children.Add(label);

        var value = CreateText(string.Empty, 11, "TextSecondaryBrush");
        value.Margin = new Thickness(8, 0, 8, 0);
        // The value is capped at 140 wide and cut with an ellipsis, so a long sample cannot push
        // the check icon out of the row.
        value.TextTrimming = TextTrimming.CharacterEllipsis;
        value.MaxWidth = 140;
        SetBinding(value, TextBlock.TextProperty, valuePath);
        Grid.SetColumn(value, 1);
        grid.Children.Add(value);

        var check = CreateIcon(Symbol.CheckmarkCircle, 14);
        SetBinding(check, Visual.IsVisibleProperty, "IsConfigured");
        Grid.SetColumn(check, 2);
        grid.Children.Add(check);

        var button = new Button
        {
            Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 6),
            Content = grid
        };
        // The command is read from the nearest ItemsControl's data context, since the row's own
        // data context is the mapping item.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + selectCommand)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        });
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }
}
