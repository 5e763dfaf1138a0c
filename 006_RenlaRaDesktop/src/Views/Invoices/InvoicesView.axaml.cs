using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicesView : UserControl {
  public InvoicesView() => InitializeComponent();

  private void OnSearchKeyDown(object? sender, KeyEventArgs e) {
    // Only Return triggers a reload, so typing characters never starts a load on its own.
    if (e.Key == Key.Return) {
      // Does nothing when DataContext is unset or another type.
      if (DataContext is InvoicesViewModel vm) {
        vm.LoadInvoicesCommand.Execute(null);
      }
    }
  }
}
