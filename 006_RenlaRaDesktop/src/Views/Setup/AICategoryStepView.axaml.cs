/*
 * Code-behind for a setup-step user control whose layout lives in its paired .axaml markup; the
 * constructor's only job is to load that markup.
 */
using System.CodeDom.Compiler;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Setup;
using Avalonia.Controls.Documents;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
namespace RenlaRa.Desktop.Views.Setup;

public partial class AICategoryStepView : UserControl
{
    public AICategoryStepView()
    {
         // Loads the markup's control tree, so it must run before any code in this class touches
         // child controls.
         InitializeComponent();
    }
}
