/*
 * Avalonia user control whose content is loaded from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.BankSync.Components;

public partial class ConnectionCard : UserControl
{
    public ConnectionCard()
    {
        InitializeComponent();
    }
}
