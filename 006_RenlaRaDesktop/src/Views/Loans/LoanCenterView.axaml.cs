/*
 * Code-behind for a loans view that calls OnNavigatedTo with null on its view model each time the
 * data context becomes a LoanCenterViewModel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Loans;

namespace RenlaRa.Desktop.Views.Loans;

public partial class LoanCenterView : UserControl
{
    public LoanCenterView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A null or other-typed data context skips the call.
        if (DataContext is LoanCenterViewModel vm)
        {
            vm.OnNavigatedTo(null);
        }
    }

}
