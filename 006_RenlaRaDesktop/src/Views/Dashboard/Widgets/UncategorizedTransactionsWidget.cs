namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class UncategorizedTransactionsWidget : Avalonia.Controls.UserControl
{
    public UncategorizedTransactionsWidget()
    {
        this.InitializeComponent(true);
    }
    // InitializeComponent is the one Avalonia's name generator writes from the .axaml.
}
