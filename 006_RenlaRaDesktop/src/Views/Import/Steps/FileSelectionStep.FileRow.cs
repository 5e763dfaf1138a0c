/*
 * Builds, in code, the visual for one row of a file list: a rounded, padded border holding a
 * four-column grid with an icon, the file name, its size and its last-modified text. The shared
 * template calls the builder each time a row is needed, so every row gets its own controls. The
 * three text blocks bind to FileName, FileSize and LastModified on whatever item becomes the row's
 * data context. Colours and the corner radius come from dynamic resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class FileSelectionStep : UserControl
{
    /// <summary>
    /// The cast picks the icon by its underlying enum value, and every row shows this same icon.
    /// </summary>
    private const FluentIcons.Common.Symbol FileRowSymbol = (FluentIcons.Common.Symbol)118;

    /// <summary>
    /// The builder ignores both the item and the name scope, so the bindings resolve against the
    /// data context the hosting items control gives each row.
    /// </summary>
    internal static readonly IDataTemplate FileRowTemplate =
        new FuncDataTemplate<object>((_, _) => BuildFileRow());

    // Constructor: the constructor built is the one in FileSelectionStep.axaml.cs

    private static Control BuildFileRow()
    {
        var row = new Border
        {
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 4, 0, 4),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // The ! indexer binds the property to the resource instead of reading it once, so the
        // brush follows later resource changes such as a theme switch.
        row[!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush");
        row[!Border.CornerRadiusProperty] = new DynamicResourceExtension("RadiusMedium");

        // The star column takes whatever width is left for the name, while the icon, size and date
        // columns size to their content.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
        };
        row.Child = grid;

        var icon = new FluentIcons.Avalonia.Fluent.SymbolIcon
        {
            Symbol = FileRowSymbol,
            FontSize = 20,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(icon, 0);
        icon[!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("AccentPrimaryBrush");
        grid.Children.Add(icon);

        var name = new TextBlock
        {
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(name, 1);
        name[!TextBlock.TextProperty] = new Binding("FileName");
        name[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        grid.Children.Add(name);

        var size = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 24, 0)
        };
        Grid.SetColumn(size, 2);
        size[!TextBlock.TextProperty] = new Binding("FileSize");
        size[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush");
        grid.Children.Add(size);

        var modified = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(modified, 3);
        modified[!TextBlock.TextProperty] = new Binding("LastModified");
        modified[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        grid.Children.Add(modified);

        return row;
    }
}
