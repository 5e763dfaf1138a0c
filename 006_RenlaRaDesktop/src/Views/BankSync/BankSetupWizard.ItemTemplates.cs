/*
 * Builds, in code, the item templates the setup wizard uses to show a bank's name, per-account
 * sync progress and per-account import results. Each factory returns a FuncDataTemplate whose
 * lambda ignores its arguments and creates fresh controls for every item, binding them by property
 * name to whatever object becomes their DataContext. The two row templates share one three-column
 * layout: an icon, the account name filling the middle, and a count on the right in the secondary
 * text brush. The progress row looks up its icon and colour converters from this control's
 * resources each time a row is built, so those resource keys must be reachable from this control.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class BankSetupWizard : UserControl
{
    /// <summary>
    /// Fixed icon for every import-result row, whatever the item's data; only the import template
    /// reads it.
    /// </summary>
    private const Symbol ImportedSymbol = (Symbol)81;

    // Constructor: the constructor built is the one in BankSetupWizard.axaml.cs

    private IDataTemplate CreateBankNameTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // Shows only the item's Name property; nothing else on the item is read.
            var nameText = new TextBlock();
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            return nameText;
        });

    private IDataTemplate CreateSyncProgressTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // Auto columns size to the icon and the count, and the star column gives the account
            // name whatever width remains.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = new Thickness(0, 8, 0, 8)
            };

            var statusIcon = new SymbolIcon();
            grid.Children.Add(statusIcon);
            Grid.SetColumn(statusIcon, 0);
            // Status drives both the symbol and the foreground through two separate converters, so
            // the icon and its colour change together whenever Status changes.
            statusIcon.Bind(SymbolIcon.SymbolProperty, new Binding("Status")
            {
                Converter = (IValueConverter?)this.FindResource("SyncProgressToIconConverter")
            });
            statusIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new Binding("Status")
            {
                Converter = (IValueConverter?)this.FindResource("SyncProgressToColorConverter")
            });
            statusIcon.FontSize = 16;
            statusIcon.Margin = new Thickness(0, 0, 12, 0);

            var accountText = new TextBlock();
            grid.Children.Add(accountText);
            Grid.SetColumn(accountText, 1);
            accountText.Bind(TextBlock.TextProperty, new Binding("AccountName"));
            accountText.VerticalAlignment = VerticalAlignment.Center;

            var countText = new TextBlock();
            grid.Children.Add(countText);
            Grid.SetColumn(countText, 2);
            countText.VerticalAlignment = VerticalAlignment.Center;
            // A dynamic resource keeps the brush in step with theme changes instead of fixing it
            // when the row is built.
            countText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            // The format string fills {0} with TransactionCount, so a count of 12 reads "12
            // transactions".
            countText.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0} transactions",
                Bindings = { new Binding("TransactionCount") }
            });

            return grid;
        });

    private IDataTemplate CreateImportResultTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = new Thickness(0, 8, 0, 8)
            };

            var doneIcon = new SymbolIcon();
            grid.Children.Add(doneIcon);
            Grid.SetColumn(doneIcon, 0);
            // Unlike the progress row, the symbol and brush here are fixed: every row gets the
            // same icon and success colour, and only the name and count vary per item.
            doneIcon.Symbol = ImportedSymbol;
            doneIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            doneIcon.FontSize = 16;
            doneIcon.Margin = new Thickness(0, 0, 12, 0);

            var accountText = new TextBlock();
            grid.Children.Add(accountText);
            Grid.SetColumn(accountText, 1);
            accountText.Bind(TextBlock.TextProperty, new Binding("AccountName"));
            accountText.VerticalAlignment = VerticalAlignment.Center;

            var importedText = new TextBlock();
            grid.Children.Add(importedText);
            Grid.SetColumn(importedText, 2);
            // An ImportedCount of 5 renders as "5 transactions imported".
            importedText.Bind(TextBlock.TextProperty, new Binding("ImportedCount")
            {
                StringFormat = "{0} transactions imported"
            });
            importedText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
            importedText.VerticalAlignment = VerticalAlignment.Center;

            return grid;
        });
}
