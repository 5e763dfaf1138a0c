/*
 * Builds the cell templates for a spending-by-payee report control, each producing one small
 * control per item that reads Name, Label, Color, Amount, Percentage or TransactionCount from its
 * data context by name. The constructor only loads the markup, and the static factories are
 * independent of one another and of instance state. The two Avalonia warning codes stay disabled
 * for the whole class and are restored after it.
 */
#pragma warning disable AVLN3001, AVLN9100
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Features.Reports.Queries;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.Serialization;
using Avalonia.Media;
using SkiaSharp;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
    public SpendingByPayeeReport()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each call returns a new template, and the lambda runs again for every item it renders, so no
    /// TextBlock is ever shared between rows.
    /// </summary>
    private static IDataTemplate CreateNameTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
            return textBlock;
        });

    private static IDataTemplate CreateLabelTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            return textBlock;
        });

    private static IDataTemplate CreateColorMarkerTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var border = new Border
            {
                Width = 4,
                Height = 16,
                CornerRadius = new CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Center
            };
            // A SolidColorBrush has no DataContext of its own, so the binding uses the border as
            // its Source and reads Color through the border's DataContext; the converter turns the
            // stored string into a Color.
            var brush = new SolidColorBrush();
            brush.Bind(SolidColorBrush.ColorProperty, new Binding("DataContext.Color")
            {
                Source = border,
                Converter = StringToColorConverter.Instance
            });
            border.Background = brush;
            return border;
        });

    private static IDataTemplate CreateAmountTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            };
            // "C" formats with the current culture's currency, so 1234.5 would show as $1,234.50
            // under en-US.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
            // Dynamic resources are looked up in the element's resource scope and follow later
            // changes, such as a theme switch, without rebuilding the cell.
            textBlock.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            return textBlock;
        });

    private static IDataTemplate CreatePercentageTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            };
            // The format only appends a sign and does not scale, so Percentage must already be in
            // percent: 12.34 shows as 12.3%, while 0.1234 would show as 0.1%.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            return textBlock;
        });

    private static IDataTemplate CreateTransactionCountTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            };
            // With no StringFormat, the count shows as its plain ToString text, so 42 appears as
            // 42.
            textBlock.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            return textBlock;
        });
}
#pragma warning restore AVLN3001, AVLN9100
