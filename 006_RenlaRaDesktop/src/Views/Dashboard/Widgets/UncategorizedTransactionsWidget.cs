namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public class UncategorizedTransactionsWidget : Avalonia.Controls.UserControl
{
    public UncategorizedTransactionsWidget()
    {
        this.InitializeComponent(true);
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.14.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
