using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Banking;

/// <summary>
/// Create/edit form for one category rule, shown over the rules manager; it binds a RuleEditorViewModel.
/// </summary>
public partial class RuleEditorDialog : UserControl
{
    public RuleEditorDialog()
    {
        InitializeComponent();
    }
}
