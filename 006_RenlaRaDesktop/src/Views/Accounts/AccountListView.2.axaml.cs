/*
 * Builds in code the visual tree for one account entry of the account list, with no XAML. Every
 * binding resolves against the row's data context, which the binding paths treat as an
 * AccountRowViewModel. A toggle header shows a chevron, the display name and the balance. Its
 * checked state and the details panel both hang on IsExpanded, so expanding a row reveals its
 * transaction list. Brushes come from resource observables, so they follow theme or resource
 * changes without rebuilding the row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts
{
    public partial class AccountListView : UserControl
    {
        private static partial class AccountRowTemplate
        {
            /// <summary>
            /// Returns a new control tree on every call, so each item that uses this template gets
            /// its own unshared instance.
            /// </summary>
            public static Control Build()
            {
                var row = new Border
                {
                    Margin = new Thickness(0d, 0d, 0d, 8d)
                };
                // Filtered-out accounts stay in the list but collapse to nothing, and their bottom
                // margin takes no space.
                row.Bind(Visual.IsVisibleProperty, new Binding(nameof(AccountRowViewModel.IsVisible)));

                var stack = new StackPanel();
                row.Child = stack;

                var header = new ToggleButton();
                stack.Children.Add(header);
                // ToggleButton.IsChecked binds two-way by default in Avalonia, so clicking the
                // header writes IsExpanded back to the view model.
                header.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(AccountRowViewModel.IsExpanded)));
                header.Bind(TemplatedControl.BackgroundProperty, header.GetResourceObservable("BackgroundTertiaryBrush"));
                header.Padding = new Thickness(16d, 10d, 16d, 10d);
                header.HorizontalAlignment = HorizontalAlignment.Stretch;
                header.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                header.CornerRadius = new CornerRadius(8d);

                // Chevron and balance take their natural width, and the name fills whatever space
                // remains between them.
                var headerGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
                };
                header.Content = headerGrid;

                // Both chevrons sit in the same fixed 16-pixel cell, so the name does not shift
                // when the icon swaps.
                var chevrons = new Panel();
                headerGrid.Children.Add(chevrons);
                Grid.SetColumn(chevrons, 0);
                chevrons.Width = 16d;
                chevrons.Margin = new Thickness(0d, 0d, 8d, 0d);

                var expandedIcon = new SymbolIcon();
                chevrons.Children.Add(expandedIcon);
                expandedIcon.Symbol = Symbol.ChevronDown;
                expandedIcon.FontSize = 12d;
                expandedIcon.Bind(FAIconElement.ForegroundProperty, expandedIcon.GetResourceObservable("TextSecondaryBrush"));
                expandedIcon.Bind(Visual.IsVisibleProperty, new Binding(nameof(AccountRowViewModel.IsExpanded)));

                var collapsedIcon = new SymbolIcon();
                chevrons.Children.Add(collapsedIcon);
                collapsedIcon.Symbol = Symbol.ChevronRight;
                collapsedIcon.FontSize = 12d;
                collapsedIcon.Bind(FAIconElement.ForegroundProperty, collapsedIcon.GetResourceObservable("TextSecondaryBrush"));
                // The "!" prefix negates the bound boolean, so exactly one chevron shows: down
                // when expanded, right when collapsed.
                collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("!" + nameof(AccountRowViewModel.IsExpanded)));

                var name = new TextBlock();
                headerGrid.Children.Add(name);
                Grid.SetColumn(name, 1);
                name.Bind(TextBlock.TextProperty, new Binding(nameof(AccountRowViewModel.DisplayName)));
                name.FontSize = 13d;
                name.FontWeight = FontWeight.SemiBold;
                name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("TextSecondaryBrush"));

                var balance = new MoneyDisplay();
                headerGrid.Children.Add(balance);
                Grid.SetColumn(balance, 2);
                balance.Bind(MoneyDisplay.AmountProperty, new Binding(nameof(AccountRowViewModel.Balance)));
                balance.Size = MoneySize.Small;
                // ColorCode is switched on for the balance display here.
                balance.ColorCode = true;

                var details = new Border();
                stack.Children.Add(details);
                details.Bind(Border.BackgroundProperty, details.GetResourceObservable("BackgroundPrimaryBrush"));
                details.Bind(Border.BorderBrushProperty, details.GetResourceObservable("BorderDefaultBrush"));
                // No top border, and only the bottom corners are rounded, so the panel reads as a
                // continuation of the header above it.
                details.BorderThickness = new Thickness(1d, 0d, 1d, 1d);
                details.CornerRadius = new CornerRadius(0d, 0d, 8d, 8d);
                // The details panel uses the same flag as the header's checked state and the down
                // chevron, so all three stay in step.
                details.Bind(Visual.IsVisibleProperty, new Binding(nameof(AccountRowViewModel.IsExpanded)));

                var transactions = new ItemsControl();
                details.Child = transactions;
                transactions.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(AccountRowViewModel.Transactions)));
                // The template's declared type is object so it matches the transaction items it
                // renders; both lambda arguments are ignored.
                transactions.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTransactionRow());

                return row;
            }
        }
    }
}
