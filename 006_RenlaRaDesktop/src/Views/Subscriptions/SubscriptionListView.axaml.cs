/*
 * Supplies a data template that renders each SubscriptionRowViewModel item as a row control built
 * by BuildSubscriptionRow.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using RenlaRa.Desktop.ViewModels.Subscriptions;

namespace RenlaRa.Desktop.Views.Subscriptions
{
    public partial class SubscriptionListView : UserControl
    {
        private static IDataTemplate CreateSubscriptionRowTemplate()
        {
            // The name scope argument goes unused.
            return new FuncDataTemplate<SubscriptionRowViewModel>((row, scope) => BuildSubscriptionRow(row));
        }
    }
}
