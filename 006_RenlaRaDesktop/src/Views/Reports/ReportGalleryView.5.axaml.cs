/*
 * Builds in code a report card button: a horizontal icon-and-title button bound to a report item's
 * command and availability, plus a two-column grid to hold the cards. The icon and title share one
 * helper that toggles group classes from the item's flags, so styles can color each card by its
 * group.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ReportGalleryView : Avalonia.Controls.UserControl
{
    private Control BuildReportCardButton()
    {
        var button = new Button();
        button.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        // An empty Binding targets the DataContext itself, so the command receives the whole
        // report item.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(InputElement.IsEnabledProperty, new Binding("IsAvailable"));
        button.Classes.Add("report-card-button");
        button.Padding = new Thickness(10.0, 8.0, 10.0, 8.0);
        button.Margin = new Thickness(0.0, 0.0, 8.0, 8.0);

        // The fixed 160 width keeps the cards the same size, and the ellipsis trimming below
        // shortens titles that would overflow it.
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8.0,
            Width = 160.0
        };
        button.Content = panel;

        var icon = new SymbolIcon();
        panel.Children.Add(icon);
        icon.Bind(SymbolIcon.SymbolProperty, new Binding("Icon")
        {
            Converter = this.FindResource("ReportIconConverter") as IValueConverter
        });
        icon.FontSize = 16.0;
        // A dynamic resource lets the brush follow theme changes at runtime.
        icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        icon.Classes.Add("report-icon");
        BindGroupClasses(icon);

        var title = new TextBlock();
        panel.Children.Add(title);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.FontSize = 13.0;
        title.FontWeight = FontWeight.Medium;
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        title.Classes.Add("report-title");
        BindGroupClasses(title);
        title.VerticalAlignment = VerticalAlignment.Center;
        title.TextTrimming = TextTrimming.CharacterEllipsis;

        return button;
    }

    /// <summary>
    /// Each class is present only while its flag is true, so several can apply at once if several
    /// flags are true.
    /// </summary>
    private static void BindGroupClasses(StyledElement element)
    {
        element.BindClass("group-spending", new Binding("IsSpending"), null);
        element.BindClass("group-income", new Binding("IsIncome"), null);
        element.BindClass("group-tax", new Binding("IsTax"), null);
        element.BindClass("group-debt", new Binding("IsDebt"), null);
        element.BindClass("group-investments", new Binding("IsInvestments"), null);
        element.BindClass("group-marketplace", new Binding("IsMarketplace"), null);
    }

    private static Panel BuildReportGridPanel()
    {
        var grid = new UniformGrid();
        // Template priority ranks below a local value, so a later local setting of Columns
        // replaces the two.
        grid.SetValue(UniformGrid.ColumnsProperty, 2, BindingPriority.Template);
        return grid;
    }
}
