/*
 * Setup step control whose only behavior is loading its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Setup;

public partial class BusinessTypeStepView : UserControl
{
    public BusinessTypeStepView()
    {
        InitializeComponent();
    }
}
