/*
 * Builds a data template in code that shows each import progress item as one horizontal row: a
 * small timestamp followed by a wrapping message. The texts are bound by name to the item's
 * Timestamp and Message properties. The font and brushes come from named application resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Import.QboMigration
{
    /// <summary>
    /// A progress step line of the QBO import.
    /// </summary>
    public partial class QboImportProgressStepView : UserControl
    {
        // InitializeComponent: not built - there is no markup to load; the layout is built in code by InitializeComponent in QboImportProgressStepView.Layout.cs

        private static FuncDataTemplate<object> CreateStepTemplate()
        {
            // The template is typed to object and ignores both factory arguments, so it applies to
            // any item; the bindings look up Timestamp and Message by name on the row's
            // DataContext when the template is used.
            return new FuncDataTemplate<object>((_, _) =>
            {
                var panel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                var marker = new TextBlock
                {
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center
                };
                panel.Children.Add(marker);
                marker.Bind(TextBlock.TextProperty, new Binding("Timestamp"));
                // GetResourceObservable follows the resource key rather than copying one value, so
                // the font and brush change when the resource resolves or changes after the row
                // enters the visual tree.
                marker.Bind(TextBlock.FontFamilyProperty, marker.GetResourceObservable("JetBrainsMonoFont"));
                marker.Bind(TextBlock.ForegroundProperty, marker.GetResourceObservable("TextTertiaryBrush"));

                var message = new TextBlock
                {
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                };
                panel.Children.Add(message);
                message.Bind(TextBlock.TextProperty, new Binding("Message"));
                message.Bind(TextBlock.ForegroundProperty, message.GetResourceObservable("TextSecondaryBrush"));

                return panel;
            });
        }
    }
}
