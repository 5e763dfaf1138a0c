/*
 * Builds one report gallery section in code: a header showing the section's Title and a wrapping
 * grid of report cards from its Reports, each card drawn by BuildReportCard.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ReportGalleryView : UserControl
{
    private static readonly ReportIconConverter IconConverter = new();

    public ReportGalleryView()
    {
        InitializeComponent();
    }

    private static Control BuildReportSection(IServiceProvider? serviceProvider)
    {
        var section = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 32)
        };

        var header = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 0, 16)
        };
        // Both bindings resolve against the inherited DataContext, so the section only works once
        // it sits under an object exposing Title and Reports.
        header.Bind(TextBlock.TextProperty, new Binding("Title"));
        // A dynamic resource lets the header colour follow theme switches at runtime.
        header.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        section.Children.Add(header);

        var reports = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel
            {
                Orientation = Orientation.Horizontal
            }),
            ItemTemplate = new FuncDataTemplate<ReportCardViewModel>((card, _) => BuildReportCard(card))
        };
        reports.Bind(ItemsControl.ItemsSourceProperty, new Binding("Reports"));
        section.Children.Add(reports);

        return section;
    }
}
