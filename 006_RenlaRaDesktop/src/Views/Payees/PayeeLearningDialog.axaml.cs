/*
 * Avalonia user control whose constructor loads its paired XAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Payees;

public partial class PayeeLearningDialog : UserControl
{
    public PayeeLearningDialog()
    {
        InitializeComponent();
    }
}
