/*
 * Fills the PDF scope dropdown from the report view model once the view has loaded, and on Ctrl+C
 * copies the report to the clipboard as tab-separated text. In Summary mode each month becomes one
 * row; in any other mode each transaction becomes one row, found by walking month groups, then
 * sections, then categories.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.ViewModels.Reports;
using System.Text;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReportView : UserControl
{
    public IncomeVsExpenseReportView()
    {
        InitializeComponent();

        // The dropdown is filled on Loaded, using the DataContext present then; if that is not the
        // report view model, or the control is not found, nothing is set.
        Loaded += (sender, e) =>
        {
            if (DataContext is IncomeVsExpenseReportViewModel vm)
            {
                var pdfDropdown = this.FindControl<ComboBox>("PdfScopeDropdown");
                if (pdfDropdown is not null)
                {
                    pdfDropdown.ItemsSource = vm.PdfTransactionScopeOptions;
                    pdfDropdown.SelectedItem = vm.SelectedPdfScopeOption;
                }
            }
        };
    }

    protected override async void OnKeyDown(KeyEventArgs e)
    {
        // Only Control on its own matches, so Ctrl+Shift+C does not.
        if (e.KeyModifiers == KeyModifiers.Control && e.Key == Key.C)
        {
            if (DataContext is IncomeVsExpenseReportViewModel vm)
            {
                var sb = new StringBuilder();
                if (vm.ViewMode == IncomeExpenseViewMode.Summary)
                {
                    foreach (var row in vm.MonthlyData)
                    {
                        sb.AppendLine($"{row.MonthLabel}\t{row.Income}\t{row.Expenses}\t{row.Net}");
                    }
                }
                else
                {
                    foreach (var group in vm.MonthDetailGroups)
                    {
                        foreach (var section in group.Sections)
                        {
                            foreach (var cat in section.Categories)
                            {
                                foreach (var tx in cat.Transactions)
                                {
                                    // The memo column, with its leading tab, is kept empty when the
                                    // memo is blank, so every row has the same number of fields.
                                    string? memoPart = string.IsNullOrWhiteSpace(tx.Memo) ? "\t" : $"\t{tx.Memo}";
                                    // A blank last-four value becomes "N/A" behind the mask, so
                                    // the account column is never empty.
                                    string? acct4 = string.IsNullOrWhiteSpace(tx.AccountLast4) ? "**** **** **** N/A" : $"**** **** **** {tx.AccountLast4}";
                                    sb.AppendLine($"{tx.Date}\t{tx.Payee}\t{acct4}{memoPart}\t{tx.Amount}");
                                }
                            }
                        }
                    }
                }

                // If there is no top level or clipboard, the built text is silently dropped.
                if (TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard)
                {
                    await clipboard.SetTextAsync(sb.ToString());
                }
            }
            // The key is marked handled even when the DataContext is not the view model and
            // nothing was copied.
            e.Handled = true;
        }

        base.OnKeyDown(e);
    }
}
