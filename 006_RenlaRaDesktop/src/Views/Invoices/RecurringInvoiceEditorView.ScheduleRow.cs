/*
 * Builds one row of a recurring-invoice schedule list: a checkbox, a name, a description and an
 * amount laid out across a four-column grid. Each control reads its value through a binding on a
 * property path, so the row shows whatever item becomes its data context. Brushes come from theme
 * resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecurringInvoiceEditorView : UserControl
{
    /// <summary>
    /// The template is created once and shared, but each use runs the lambda and builds a new grid;
    /// both lambda arguments are ignored, so the item reaches the row only through bindings.
    /// </summary>
    public static FuncDataTemplate<object> ScheduleRowTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => BuildScheduleRow());

    // The constructor is the one in RecurringInvoiceEditorView.axaml.cs.

    private static Control BuildScheduleRow()
    {
        // The checkbox, description and amount columns size to their content, and the name column
        // takes whatever width remains.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            Margin = new Thickness(12, 8, 12, 8)
        };

        var selectedBox = new CheckBox
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(selectedBox, 0);
        selectedBox[!CheckBox.IsCheckedProperty] = new Binding("IsSelected");
        grid.Children.Add(selectedBox);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(nameText, 1);
        nameText[!TextBlock.TextProperty] = new Binding("Name");
        // A dynamic resource keeps the brush in step with theme changes after the row is built.
        nameText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        grid.Children.Add(nameText);

        var descriptionText = new TextBlock
        {
            Margin = new Thickness(16, 0, 16, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(descriptionText, 2);
        descriptionText[!TextBlock.TextProperty] = new Binding("Description");
        descriptionText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        grid.Children.Add(descriptionText);

        var amountText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(amountText, 3);
        amountText[!TextBlock.TextProperty] = new Binding("Amount");
        // The font is looked up once, when the row is built. If there is no current application,
        // no resource is found, or the resource is not a FontFamily, the default font stays.
        if (Avalonia.Application.Current?.TryFindResource("MonospaceFont", out var font) == true && font is FontFamily family)
        {
            amountText.FontFamily = family;
        }
        amountText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        grid.Children.Add(amountText);

        return grid;
    }
}
