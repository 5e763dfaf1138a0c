using Avalonia.Controls;
using Avalonia.Data;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonSyncView
{
    // The tooltip BuildOrderRow (AmazonSyncView.OrderRow.cs) puts on the order id: the full id.
    private static Control BuildOrderIdToolTip()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("OrderId") { StringFormat = "Amazon order {0}" });
        return text;
    }
}
