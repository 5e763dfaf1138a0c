/*
 * Avalonia user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class FeedbackStepView : UserControl
{
    public FeedbackStepView()
    {
        InitializeComponent();
    }
}
