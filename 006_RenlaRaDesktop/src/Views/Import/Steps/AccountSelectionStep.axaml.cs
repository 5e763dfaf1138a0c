/*
 * Avalonia code-behind whose only job is loading the control's markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class AccountSelectionStep : UserControl
{
    public AccountSelectionStep()
    {
        // Without this call, the markup's content is never built.
        InitializeComponent();
    }
}
