/*
 * Builds the income-versus-expense report view, whose constructor loads its markup layout through
 * InitializeComponent. BuildDetailRow creates one detail line entirely in code: a bordered grid
 * whose label, amount and share cells bind by property name to whatever DataContext the returned
 * control receives. Brushes and the font come from dynamic resources, so they follow resource
 * changes at runtime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Features.Reports.Queries;
using RenlaRa.Application.Services;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using SkiaSharp;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    public IncomeVsExpenseReport()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The row item must expose Label, Amount, IsPositive and PercentageText. Static and stateless,
    /// so each call yields an independent control.
    /// </summary>
    private static Control BuildDetailRow()
    {
        // The 56-pixel left margin indents the row, and the bottom-only border thickness draws a
        // single separator line under it.
        var border = new Border
        {
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(56, 0, 0, 0),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // A dynamic resource rather than a fixed brush lets the separator colour update when the
        // resource changes.
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));

        // The star column takes the leftover width, while the fixed 110 and 70 pixel columns keep
        // amounts and percentages aligned across stacked rows.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(110, GridUnitType.Pixel),
                new ColumnDefinition(70, GridUnitType.Pixel)
            }
        };
        border.Child = grid;

        var label = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(label);

        var amount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(amount, 1);
        // The "C" format renders Amount as currency using the current culture.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        // The converter maps the IsPositive flag to a foreground brush.
        amount.Bind(TextBlock.ForegroundProperty, new Binding("IsPositive")
        {
            Converter = BoolToColorConverter.PositiveNegative
        });
        grid.Children.Add(amount);

        var share = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(share, 2);
        share.Bind(TextBlock.TextProperty, new Binding("PercentageText"));
        share.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(share);

        return border;
    }
}
