/*
 * Window that, once opened, gives its migration view model this window as top level and a callback
 * that closes it.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Migration;

namespace RenlaRa.Desktop.Views.Migration;

public partial class MigrateDatabaseDialog : Window
{
    public MigrateDatabaseDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // A null or different DataContext leaves both hooks unset.
        if (DataContext is MigrateDatabaseViewModel vm)
        {
            vm.TopLevel = this;
            vm.OnClose = () => Close();
        }
    }
}
