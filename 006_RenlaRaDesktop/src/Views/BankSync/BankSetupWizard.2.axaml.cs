/*
 * Builds, in code, the card shown for one bank account in the setup wizard. A header holds a link
 * icon, an editable account name with institution and masked number beneath it, and a
 * currency-formatted balance. Below it sit a picker for linking the account to an existing one and
 * an automatic-sync checkbox. Bindings without an explicit source resolve against the card's data
 * context, while the picker's list is read from the enclosing UserControl's data context, so every
 * card draws on one shared list but keeps its own selection.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.ViewModels.BankSync;

namespace RenlaRa.Desktop.Views.BankSync
{
    public partial class BankSetupWizard : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_44
        {
            /// <summary>
            /// Returns the root Border typed as object, and passes serviceProvider on to the
            /// picker's item template.
            /// </summary>
            public static object Build_6(IServiceProvider serviceProvider)
            {
                var card = new Border
                {
                    Width = 440d,
                    Margin = new Thickness(0d, 0d, 12d, 12d),
                    CornerRadius = new CornerRadius(8d),
                    Padding = new Thickness(16d),
                    BorderThickness = new Thickness(1d)
                };
                // GetResourceObservable pushes the brush again whenever the resource changes, so
                // the colours follow theme switches instead of being fixed at build time.
                card.Bind(Border.BackgroundProperty, card.GetResourceObservable("BackgroundSecondaryBrush"));
                card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("BorderDefaultBrush"));

                var content = new StackPanel { Spacing = 12d };
                card.Child = content;

                // The icon and balance columns size to their content, and the star column gives
                // the rest to the details. The inner width is 440 minus 2×16 padding minus 2×1
                // border, so 406. That figure also loses the icon, its 12 right margin and the
                // balance width.
                var header = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(1d, GridUnitType.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };
                content.Children.Add(header);

                var icon = new SymbolIcon
                {
                    Symbol = FluentIcons.Common.Symbol.Link,
                    FontSize = 20d,
                    Margin = new Thickness(0d, 0d, 12d, 0d)
                };
                Grid.SetColumn(icon, 0);
                // The foreground is set through FluentAvalonia's icon element property, so the
                // accent brush applies to the glyph.
                icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("AccentPrimaryBrush"));
                header.Children.Add(icon);

                var details = new StackPanel();
                Grid.SetColumn(details, 1);
                header.Children.Add(details);

                // With no border, no padding and a fixed background brush, the box reads like a
                // title while staying editable. The watermark appears only while the text is
                // empty.
                var nameBox = new TextBox
                {
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 14d,
                    BorderThickness = new Thickness(0d),
                    Background = new ImmutableSolidColorBrush(16777215u),
                    Padding = new Thickness(0d),
                    Watermark = "Enter account name"
                };
                // TwoWay so edits to the name are written back to AccountName on the card's data
                // context.
                nameBox.Bind(TextBox.TextProperty, new Binding("AccountName") { Mode = BindingMode.TwoWay });
                details.Children.Add(nameBox);

                var infoRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8d
                };
                details.Children.Add(infoRow);

                var institutionText = new TextBlock { FontSize = 12d };
                // Institution and masked number share size and brush and sit side by side, 8
                // apart.
                institutionText.Bind(TextBlock.TextProperty, new Binding("InstitutionName"));
                institutionText.Bind(TextBlock.ForegroundProperty, institutionText.GetResourceObservable("TextSecondaryBrush"));
                infoRow.Children.Add(institutionText);

                var numberText = new TextBlock { FontSize = 12d };
                numberText.Bind(TextBlock.TextProperty, new Binding("MaskedAccountNumber"));
                numberText.Bind(TextBlock.ForegroundProperty, numberText.GetResourceObservable("TextSecondaryBrush"));
                infoRow.Children.Add(numberText);

                var balanceText = new TextBlock
                {
                    FontFamily = new FontFamily("JetBrains Mono"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(balanceText, 2);
                // {0:C} uses the current culture's currency format, e.g. 1234.5 becomes
                // "$1,234.50" under en-US.
                balanceText.Bind(TextBlock.TextProperty, new Binding("Balance") { StringFormat = "{0:C}" });
                header.Children.Add(balanceText);

                var linkPanel = new StackPanel { Spacing = 4d };
                content.Children.Add(linkPanel);

                linkPanel.Children.Add(new TextBlock
                {
                    Text = "Link to:",
                    FontWeight = FontWeight.Medium,
                    FontSize = 12d
                });

                var accountPicker = new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                // The card's own data context is the account item, so the list is found by walking
                // up to the nearest UserControl ancestor and reading DataContext.ExistingAccounts.
                // Using nameof keeps the path in step with the property name.
                accountPicker.Bind(ItemsControl.ItemsSourceProperty, new Binding("DataContext." + nameof(BankSetupWizardViewModel.ExistingAccounts))
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                // Unlike the list, the selection resolves against the card's data context, so each
                // account stores its own link choice.
                accountPicker.Bind(Avalonia.Controls.Primitives.SelectingItemsControl.SelectedItemProperty, new Binding("SelectedExistingAccount"));
                // Each option's visual comes from Build_7 with the same service provider; the
                // option and scope arguments are not used here.
                accountPicker.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<ExistingAccountOption>(
                    (option, scope) => (Control)Build_7(serviceProvider));
                linkPanel.Children.Add(accountPicker);

                var autoSyncBox = new CheckBox
                {
                    Content = "Enable automatic sync"
                };
                // In Avalonia, IsChecked binds two-way by default, so toggling updates
                // AutoSyncEnabled.
                autoSyncBox.Bind(Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("AutoSyncEnabled"));
                content.Children.Add(autoSyncBox);

                return card;
            }
        }
    }
}
