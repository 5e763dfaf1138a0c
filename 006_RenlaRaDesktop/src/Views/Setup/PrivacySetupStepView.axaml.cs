using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Setup;

public partial class PrivacySetupStepView : UserControl
{
    public PrivacySetupStepView()
    {
        InitializeComponent();
    }

    // InitializeComponent is the one Avalonia's name generator writes from the .axaml.
}
