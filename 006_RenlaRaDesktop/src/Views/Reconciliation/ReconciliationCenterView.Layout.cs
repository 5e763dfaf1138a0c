using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView
{
    // The view has no markup file: its content is the tree BuildContent makes, with account cards
    // from the compiled card template.
    private void InitializeComponent() => BuildContent();

    private static IDataTemplate CreateAccountCardTemplate() =>
        new FuncDataTemplate<ReconciliationAccountViewModel>((_, _) => (Control)AccountCardBuilder.Build(null!));

    private static Panel CreateAccountsPanel() => new WrapPanel { Orientation = Orientation.Horizontal };

    /// <summary>
    /// One account group: its name over its account cards, laid out like the flat list.
    /// </summary>
    private Control CreateAccountGroupView()
    {
        var panel = new StackPanel { Spacing = 8, Margin = new Thickness(0, 0, 0, 16) };

        var title = new TextBlock { FontSize = 16, FontWeight = Avalonia.Media.FontWeight.SemiBold };
        title.Bind(TextBlock.TextProperty, new Binding(nameof(ReconciliationAccountGroupViewModel.DisplayName)));
        panel.Children.Add(title);

        var accounts = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateAccountsPanel),
            ItemTemplate = CreateAccountCardTemplate()
        };
        accounts.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(ReconciliationAccountGroupViewModel.Accounts)));
        panel.Children.Add(accounts);

        return panel;
    }
}
