using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Banking;

/// <summary>
/// Category rules manager dialog for managing auto-categorization rules.
/// </summary>
public partial class RulesManagerDialog : UserControl
{
    public RulesManagerDialog()
    {
        // Loads the markup, whose compiled bindings expect a RulesManagerViewModel data context.
        InitializeComponent();
    }
}
