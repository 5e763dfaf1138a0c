/*
 * Code-behind for the Profit and Loss report view. Two static factories build cell templates that
 * right-align text in the "MonospaceFont" resource: one shows an amount as currency, the other
 * shows a variance text only when a variance exists. The print-preview handler takes the report
 * items from the view model in DataContext and the period from the two date pickers. It builds
 * printable content and parameters from them and opens a preview dialog. Any failure is reported
 * in an error dialog.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Application.Features.Reports;
using RenlaRa.Domain.Common;

#pragma warning disable CS4014

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossReport : UserControl
{
    public ProfitLossReport()
    {
        InitializeComponent();
    }

    // =================================================================
    // CELL TEMPLATES
    // =================================================================

    private static IDataTemplate CreateAmountCellTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var text = new TextBlock();
            // Format "C" renders Amount as currency in the current culture; the template is typed
            // to object, so any row with an Amount property binds.
            text.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
            text.TextAlignment = TextAlignment.Right;
            // A dynamic resource reference makes the font follow the "MonospaceFont" resource,
            // including later changes to it.
            text.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Margin = new Thickness(12, 0, 12, 0);
            return text;
        });
    }

    private static IDataTemplate CreateVarianceCellTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("VarianceText"));
            text.TextAlignment = TextAlignment.Right;
            text.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Margin = new Thickness(12, 0, 12, 0);
            // ObjectConverters.IsNotNull hides the cell when Variance is null, so rows without a
            // variance show nothing.
            text.Bind(Visual.IsVisibleProperty, new Binding("Variance") { Converter = ObjectConverters.IsNotNull });
            return text;
        });
    }

    // =================================================================
    // PRINT PREVIEW
    // =================================================================

    private async void PrintPreview_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The handler is async void, so catching here keeps exceptions from escaping unhandled and
        // shows them in a dialog instead.
        try
        {
            var refViewModel = this.DataContext as RenlaRa.Desktop.ViewModels.Reports.ProfitLossReportViewModel;
            // A DataContext of another type, null Items, or an empty list all lead to the same
            // info message and stop before any printing work.
            if (refViewModel == null || refViewModel.Items == null || refViewModel.Items.Count == 0)
            {
                await Shared.AppMessageDialog.ShowInfoAsync("No Data", "No Profit and Loss data to preview. Run the report first.", this);
                return;
            }

            // An unset date picker falls back to today; the same fallback is used for the content
            // and the parameters, so both describe the same period.
            var content = RenlaRa.Desktop.Helpers.ReportPrintHelper.BuildProfitLossContent(
                this.FromDatePicker.Date?.DateTime ?? System.DateTime.Today,
                this.ToDatePicker.Date?.DateTime ?? System.DateTime.Today,
                refViewModel.Items,
                "Revenue and expenses for the selected period.");
            var parameters = RenlaRa.Desktop.Helpers.ReportPrintHelper.BuildProfitLossParameters(
                this.FromDatePicker.Date?.DateTime ?? System.DateTime.Today,
                this.ToDatePicker.Date?.DateTime ?? System.DateTime.Today);

            // The receipt row list is empty because the report lines travel in the content built
            // above.
            var vm = new RenlaRa.Desktop.ViewModels.Reports.ReportPreviewViewModel(
                content,
                "renlara_profit_loss.pdf",
                "renlara_profit_loss.html",
                RenlaRa.Desktop.Helpers.ReportPrintHelper.ResolveRendererPath(),
                new RenlaRa.Desktop.ReceiptPrintInstructions(
                    "Profit and Loss",
                    RenlaRa.Desktop.Helpers.ReportPrintHelper.CompanyName,
                    RenlaRa.Desktop.Helpers.ReportPrintHelper.CompanyAddress,
                    RenlaRa.Desktop.Helpers.ReportPrintHelper.CompanyEmailTelephone,
                    RenlaRa.Desktop.Helpers.ReportPrintHelper.CompanyLogoPath,
                    parameters,
                    new List<ReceiptRow>()),
                new RenlaRa.Desktop.Helpers.ProfitLossReportTemplate());

            var previewDialog = new RenlaRa.Desktop.Views.Shared.ReportPreviewDialog(vm);
            var topLevel = Avalonia.Controls.TopLevel.GetTopLevel(this);
            // With a Window as top level, the preview is modal and awaited; otherwise it opens
            // non-modally and the handler returns at once.
            if (topLevel is Avalonia.Controls.Window parentWindow)
                await previewDialog.ShowDialog(parentWindow);
            else
                previewDialog.Show();
        }
        catch (System.Exception ex)
        {
            // The exception message goes on its own line after the fixed prefix.
            await Shared.AppMessageDialog.ShowErrorAsync("Error", $"Failed to open print preview:\n{ex.Message}", this);
        }
    }
}
