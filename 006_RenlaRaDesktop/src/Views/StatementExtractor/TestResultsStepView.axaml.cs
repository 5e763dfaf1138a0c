/*
 * Avalonia user control whose constructor only loads the layout defined in its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class TestResultsStepView : UserControl
{
    public TestResultsStepView()
    {
        InitializeComponent();
    }
}
