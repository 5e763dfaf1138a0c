/*
 * Avalonia control code-behind whose constructor does nothing beyond loading its XAML layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.BankSync;

namespace RenlaRa.Desktop.Views.BankSync.Components;

public partial class SyncProgressPanel : UserControl
{
    public SyncProgressPanel()
    {
        // Named controls declared in the paired XAML exist only after this call.
        InitializeComponent();
    }
}
