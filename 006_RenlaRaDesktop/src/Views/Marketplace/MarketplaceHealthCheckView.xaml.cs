/*
 * Builds a user control whose layout comes from its XAML file, plus factories for read-only cell
 * templates. Each template creates a right-aligned, vertically centred TextBlock bound to one
 * property path with an optional format string. The currency and warning variants also bind the
 * text colour, either through a converter found in this control's resources or from a named brush
 * resource.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceHealthCheckView : UserControl
{
    public MarketplaceHealthCheckView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static TextBlock CreateCell(string path, string? stringFormat)
    {
        var textBlock = new TextBlock();
        // A Binding without an explicit source resolves the path against the cell's DataContext.
        var textBinding = new Binding(path);
        if (stringFormat != null)
        {
            textBinding.StringFormat = stringFormat;
        }
        textBlock.Bind(TextBlock.TextProperty, textBinding);
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Margin = new Avalonia.Thickness(0, 0, 8, 0);
        return textBlock;
    }

    /// <summary>
    /// The factory is an instance method because FindResource searches resources starting from this
    /// control; if the key is missing, the cast yields null and the colour binding runs without a
    /// converter.
    /// </summary>
    private FuncDataTemplate<object> CreateSignedCurrencyCellTemplate(string path) =>
        new((_, _) =>
        {
            var textBlock = CreateCell(path, "{0:C}");
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(path)
            {
                Converter = this.FindResource("AmountToBrushConverter") as IValueConverter
            });
            return textBlock;
        });

    /// <summary>
    /// "{0:F1}" rounds to one decimal place, so 3.14159 shows as 3.1.
    /// </summary>
    private static FuncDataTemplate<object> CreateNumberCellTemplate(string path) =>
        new((_, _) => CreateCell(path, "{0:F1}"));

    private static FuncDataTemplate<object> CreateTextCellTemplate(string path) =>
        new((_, _) => CreateCell(path, null));

    /// <summary>
    /// The value is shown as stored, not multiplied by 100, so 12.34 becomes "12.3%".
    /// </summary>
    private static FuncDataTemplate<object> CreatePercentCellTemplate(string path) =>
        new((_, _) => CreateCell(path, "{0:F1}%"));

    private static FuncDataTemplate<object> CreateWarningPercentCellTemplate(string path) =>
        new((_, _) =>
        {
            var textBlock = CreateCell(path, "{0:F1}%");
            // The resource observable pushes a new brush whenever the resource changes, such as on
            // a theme switch.
            textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticWarningBrush"));
            return textBlock;
        });
}
