/*
 * Avalonia user control whose constructor only builds the interface declared in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingSplitEditorDialog : UserControl
{
    public BankingSplitEditorDialog()
    {
        InitializeComponent();
    }
}
