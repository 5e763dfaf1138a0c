/*
 * Builds, in code instead of markup, the control for one group of reports in the gallery. A
 * StackPanel holds a header and an ItemsControl. Both bind by path against whatever DataContext
 * the group inherits, so that object must expose Title and Reports. Reports are laid out left to
 * right in a WrapPanel, and BuildReportCard creates each card.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports
{
    public partial class ReportGalleryView : UserControl
    {
        private Control BuildReportGroup()
        {
            var group = new StackPanel
            {
                Margin = new Thickness(0, 0, 0, 20)
            };

            var header = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0, 0, 0, 8)
            };
            header.Bind(TextBlock.TextProperty, new Binding("Title"));
            // A dynamic resource lookup lets the header colour follow changes to the
            // TextSecondaryBrush resource without rebuilding the group.
            header.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            group.Children.Add(header);

            var reports = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel
                {
                    Orientation = Orientation.Horizontal
                }),
                ItemTemplate = new FuncDataTemplate<ReportCardViewModel>((card, _) => BuildReportCard())
            };
            reports.Bind(ItemsControl.ItemsSourceProperty, new Binding("Reports"));
            group.Children.Add(reports);

            return group;
        }
    }
}
