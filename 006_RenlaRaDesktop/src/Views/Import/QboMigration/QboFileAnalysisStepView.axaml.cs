/*
 * Loads the view's XAML markup and supplies a static builder for indented, wrapping note text
 * lines.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

/// <summary>
/// Read-only view shown during the analysis step of the import.
/// </summary>
public partial class QboFileAnalysisStepView : UserControl
{
    public QboFileAnalysisStepView() => AvaloniaXamlLoader.Load(this);

    private static TextBlock BuildNoteLine()
    {
        var textBlock = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(26, 0, 0, 4),
        };
        // A Binding with no path binds to the whole DataContext, so the line shows the bound
        // object itself as its text.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        // The brush is looked up as a dynamic resource, so the text colour follows any later
        // change to that resource.
        textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        return textBlock;
    }
}
