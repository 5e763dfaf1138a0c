/*
 * Code-behind that turns presses on vendor cards and Enter in the search box into commands on the
 * bound view models.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Vendors;

namespace RenlaRa.Desktop.Views.Vendors
{
    public partial class VendorsView : UserControl
    {
        public VendorsView()
        {
            InitializeComponent();
        }

        private void OnVendorCardPressed(object? sender, PointerPressedEventArgs e)
        {
            // The card's own DataContext supplies the vendor; other senders or contexts do
            // nothing.
            if (sender is Border border && border.DataContext is VendorItemViewModel vendor)
                vendor.SelectCommand.Execute(null);
        }

        private void OnSearchKeyDown(object? sender, KeyEventArgs e)
        {
            // Only Enter searches, using the view's DataContext rather than the sender's.
            if (e.Key == Key.Enter && DataContext is VendorsViewModel vm)
                vm.SearchCommand.Execute(null);
        }

    }
}
