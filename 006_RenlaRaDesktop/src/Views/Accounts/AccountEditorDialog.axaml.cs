/*
 * Avalonia user control whose code-behind only loads its XAML-defined layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountEditorDialog : UserControl
{
    public AccountEditorDialog()
    {
        // Loads the markup layout, so named child controls exist only after this call.
        InitializeComponent();
    }
}
