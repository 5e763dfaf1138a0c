/*
 * Adds four template columns to the invoice grid in code once the markup is loaded, and runs the
 * invoice load command when Return is pressed.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicesView : UserControl {
  public InvoicesView() {
    // This must run first, or FindControl returns no grid and the non-null assertion fails.
    InitializeComponent();
    // The amount and due columns come from the cell builders of InvoicesView.CellTemplates.cs.
    var grid = this.FindControl<DataGrid>("InvoicesGrid")!;
    AddColumn(grid, "Total", () => CellTemplates.BuildAmountCell("FormattedTotal"));
    AddColumn(grid, "Paid", () => CellTemplates.BuildPaidAmountCell("FormattedAmountPaid"));
    AddColumn(grid, "Due", () => CellTemplates.BuildOverdueAmountCell("FormattedAmountDue", "IsOverdue"));
    // The status column gets an empty header.
    AddColumn(grid, "", () => CellTemplates.BuildOverdueTextCell("DueStatusText", "IsOverdue"));
  }

  private static void AddColumn(DataGrid grid, string header, Func<TextBlock> buildCell) =>
    grid.Columns.Add(new DataGridTemplateColumn {
      Header = header,
      CellTemplate = new FuncDataTemplate<InvoiceItemViewModel>((_, _) => buildCell())
    });

  private void OnSearchKeyDown(object? sender, KeyEventArgs e) {
    if (e.Key == Key.Return) {
      // Any other DataContext makes Return do nothing.
      if (DataContext is InvoicesViewModel vm) {
        vm.LoadInvoicesCommand.Execute(null);
      }
    }
  }
}
