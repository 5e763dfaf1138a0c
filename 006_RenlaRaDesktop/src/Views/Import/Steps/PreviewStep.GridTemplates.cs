/*
 * Builds, in code, the templates for the import preview grid and its validation message list. A
 * message row stacks one icon per validation severity before the wrapped message text, and only
 * the icon whose severity equals the item's Severity is visible. The select-all header checkbox
 * binds through the enclosing DataGrid's DataContext, while the row checkbox and the description
 * cell bind to the row item itself. The template fields are static and shared, but each use of a
 * template builds new controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Import;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class PreviewStep : UserControl
{
    private static readonly FuncDataTemplate<object?> ValidationMessageTemplate = new((_, _) =>
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 2, 0, 2)
        };

        // All four icons are always added, and the Equal converter hides each one that does not
        // match, so a Severity outside these four values shows no icon.
        panel.Children.Add(CreateSeverityIcon((Symbol)82, "SemanticSuccessBrush", ImportValidationSeverity.Success));
        panel.Children.Add(CreateSeverityIcon((Symbol)162, "TextSecondaryBrush", ImportValidationSeverity.Info));
        panel.Children.Add(CreateSeverityIcon((Symbol)314, "SemanticWarningBrush", ImportValidationSeverity.Warning));
        panel.Children.Add(CreateSeverityIcon((Symbol)425, "SemanticErrorBrush", ImportValidationSeverity.Error));

        var message = new TextBlock
        {
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 700
        };
        message.Bind(TextBlock.TextProperty, new Binding("Message"));
        // Reading the brush as a resource observable lets the text colour follow theme or resource
        // changes instead of being fixed when the template is built.
        message.Bind(TextBlock.ForegroundProperty, message.GetResourceObservable("TextSecondaryBrush"));
        panel.Children.Add(message);

        return panel;
    });

    private static readonly FuncDataTemplate<object?> SelectAllHeaderTemplate = new((_, _) =>
    {
        var checkBox = new CheckBox
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // A header cell has no row item as its context, so the binding climbs to the DataGrid, and
        // TwoWay writes a click back to IsAllSelected.
        var isCheckedBinding = CreateDataGridContextBinding("IsAllSelected");
        isCheckedBinding.Mode = BindingMode.TwoWay;
        checkBox.Bind(ToggleButton.IsCheckedProperty, isCheckedBinding);
        checkBox.Bind(Button.CommandProperty, CreateDataGridContextBinding("ToggleSelectAllCommand"));
        ToolTip.SetTip(checkBox, "Select/Deselect All");
        return checkBox;
    });

    private static readonly FuncDataTemplate<object?> RowSelectionTemplate = new((_, _) =>
    {
        var checkBox = new CheckBox
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // TwoWay mode writes each click back to the row item's IsSelected.
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        return checkBox;
    });

    private static readonly FuncDataTemplate<object?> EditableCellTemplate = new((_, _) =>
    {
        var text = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // The cell only shows the row's Description, and the hand cursor and tooltip just point
        // the user to double-clicking.
        text.Bind(TextBlock.TextProperty, new Binding("Description"));
        ToolTip.SetTip(text, "Double-click to edit");
        return text;
    });

    // Constructor: the constructor built is the one in PreviewStep.axaml.cs

    private static SymbolIcon CreateSeverityIcon(Symbol symbol, string brushKey, ImportValidationSeverity severity)
    {
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = 12
        };
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable(brushKey));
        // For example, the Warning icon compares the item's Severity with Warning, so it shows for
        // Warning and stays hidden for Error.
        icon.Bind(Visual.IsVisibleProperty, new Binding("Severity")
        {
            Converter = ObjectConverters.Equal,
            ConverterParameter = severity
        });
        return icon;
    }

    private static Binding CreateDataGridContextBinding(string propertyName)
    {
        // For "IsAllSelected" the path becomes "DataContext.IsAllSelected" on the nearest DataGrid
        // ancestor, and with no such ancestor the binding finds no source.
        return new Binding("DataContext." + propertyName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(DataGrid)
            }
        };
    }
}
