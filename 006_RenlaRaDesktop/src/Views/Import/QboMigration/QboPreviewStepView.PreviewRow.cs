/*
 * Builds in code the row template for the migration preview list, where each item becomes a
 * padded, rounded border holding a six-column grid of bound text. The columns show the source
 * account name, the target account name with a "NEW" badge, the transaction count, deposits,
 * withdrawals and balance. PreviewRowTemplate wraps BuildPreviewRow, and BuildPreviewRow uses
 * CreateBoundText for each text cell. Colours and fonts come from dynamic resources, so a row
 * picks up resource changes after it is built.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView : UserControl
{
    /// <summary>
    /// The lambda ignores both the item and the name scope, so a row gets its data only through
    /// bindings resolved against its DataContext.
    /// </summary>
    private static readonly FuncDataTemplate<object> PreviewRowTemplate = new((_, _) => BuildPreviewRow());

    private static Control BuildPreviewRow()
    {
        var border = new Border
        {
            Padding = new Thickness(12, 12, 12, 12),
            Margin = new Thickness(0, 4, 0, 4)
        };
        // A dynamic resource reference rather than a fixed brush lets the background follow
        // changes to the "BackgroundPrimaryBrush" resource.
        border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundPrimaryBrush"));
        border.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusMedium"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,80,130,130,130")
        };
        border.Child = grid;

        var sourceName = CreateBoundText("QboAccountName", null, "TextPrimaryBrush", false);
        sourceName.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(sourceName, 0);
        grid.Children.Add(sourceName);

        var targetPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(targetPanel, 1);
        grid.Children.Add(targetPanel);

        var targetName = CreateBoundText("RenlaRaAccountName", null, "TextPrimaryBrush", false);
        targetPanel.Children.Add(targetName);

        var newBadge = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(6, 2, 6, 2)
        };
        newBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticSuccessMutedBrush"));
        // The badge shows only while the bound item's IsNewAccount is true; the target name stays visible
        // either way.
        newBadge.Bind(Visual.IsVisibleProperty, new Binding("IsNewAccount"));
        targetPanel.Children.Add(newBadge);

        var newText = new TextBlock
        {
            Text = "NEW",
            FontSize = 10,
            FontWeight = FontWeight.Bold
        };
        newText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        newBadge.Child = newText;

        // Right-aligned and monospaced so counts of different lengths line up at their last digit.
        var code = CreateBoundText("TransactionCount", null, "TextSecondaryBrush", true);
        code.HorizontalAlignment = HorizontalAlignment.Right;
        code.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(code, 2);
        grid.Children.Add(code);

        // "{0:C2}" formats the value as currency with two decimals in the current culture, so
        // 1234.5 shows as "$1,234.50" under en-US.
        var debits = CreateBoundText("TotalDeposits", "{0:C2}", "SemanticSuccessBrush", true);
        debits.HorizontalAlignment = HorizontalAlignment.Right;
        debits.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(debits, 3);
        grid.Children.Add(debits);

        var credits = CreateBoundText("TotalWithdrawals", "{0:C2}", "SemanticErrorBrush", true);
        credits.HorizontalAlignment = HorizontalAlignment.Right;
        credits.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(credits, 4);
        grid.Children.Add(credits);

        var balance = CreateBoundText("Balance", "{0:C2}", "TextPrimaryBrush", true);
        balance.FontWeight = FontWeight.SemiBold;
        balance.HorizontalAlignment = HorizontalAlignment.Right;
        balance.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(balance, 5);
        grid.Children.Add(balance);

        // The border is the template root, and the grid holding every cell is its only child.
        return border;
    }

    private static TextBlock CreateBoundText(string path, string? format, string foregroundKey, bool monospaced)
    {
        var text = new TextBlock { FontSize = 13 };
        var binding = new Binding(path);
        // With a null format, StringFormat stays unset and the value shows through default
        // conversion, as the transaction count does.
        if (format != null)
        {
            binding.StringFormat = format;
        }
        text.Bind(TextBlock.TextProperty, binding);
        // Only the number columns ask for the monospaced font; the name columns keep the inherited
        // font family.
        if (monospaced)
        {
            text.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("JetBrainsMonoFont"));
        }
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(foregroundKey));
        return text;
    }
}
