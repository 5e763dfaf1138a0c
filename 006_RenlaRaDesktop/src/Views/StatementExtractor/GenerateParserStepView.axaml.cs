/*
 * Code-behind for an Avalonia view whose layout comes entirely from its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class GenerateParserStepView : UserControl
{
    public GenerateParserStepView()
    {
        // Loads the paired AXAML markup; named controls stay unset until this runs.
        InitializeComponent();
    }
}
