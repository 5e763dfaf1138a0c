/*
 * Builds one horizontal row of three text blocks whose text binds to the Title, Description and
 * Status properties of the data context the row inherits, so one builder can serve every item.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Loans;

public partial class LoanCenterView : UserControl
{
    // The constructor is in LoanCenterView.axaml.cs.

    internal static Control BuildSetupItem()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13
        };
        // The path resolves against the inherited DataContext when the row is in use, not when it
        // is built here.
        title[!TextBlock.TextProperty] = new Binding("Title");
        panel.Children.Add(title);

        var description = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        description[!TextBlock.TextProperty] = new Binding("Description");
        // The brush comes from a resource lookup through the control tree, so it follows theme
        // resource changes once attached.
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextSecondaryBrush"));
        panel.Children.Add(description);

        var status = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        status[!TextBlock.TextProperty] = new Binding("Status");
        status.Bind(TextBlock.ForegroundProperty, status.GetResourceObservable("TextSecondaryBrush"));
        panel.Children.Add(status);

        return panel;
    }
}
