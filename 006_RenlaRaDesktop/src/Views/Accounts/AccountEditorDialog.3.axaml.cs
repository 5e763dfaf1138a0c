/*
 * Builds one editor row as a Grid of five labelled inputs, all bound two-way to the current
 * DataContext, plus a delete button. The button reaches past that DataContext to the enclosing
 * ItemsControl's RemovePeriodCommand and passes the row's own DataContext as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountEditorDialog : UserControl
{
    private partial class XamlClosure_26
    {
        public static object Build_5(IServiceProvider serviceProvider)
        {
            // Inputs sit in the five star columns (0, 2, 4, 6, 8) and share the free width
            // equally. Columns 1, 3, 5 and 7 are 10-pixel gaps, column 9 is an 8-pixel gap, and
            // Auto column 10 holds the remove button.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,10,*,10,*,10,*,10,*,8,Auto"),
                Margin = new Thickness(0, 4, 0, 0)
            };

            // The grid column is set on the wrapping panel rather than on the editor, so the label
            // and editor move together. The label brush comes from a dynamic resource, so it
            // follows theme changes at runtime.
            StackPanel CreateField(int column, string label, Control editor)
            {
                var panel = new StackPanel { Spacing = 2 };
                Grid.SetColumn(panel, column);
                panel.Children.Add(new TextBlock
                {
                    Text = label,
                    FontSize = 10,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush")
                });
                panel.Children.Add(editor);
                return panel;
            }

            // Paths with no explicit source resolve against the DataContext the grid inherits.
            // Edits therefore write straight back to that object's properties.
            grid.Children.Add(CreateField(0, "Effective Date", new CalendarDatePicker
            {
                [!CalendarDatePicker.SelectedDateProperty] = new Binding("EffectiveDate") { Mode = BindingMode.TwoWay },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 32,
                FontSize = 12
            }));

            grid.Children.Add(CreateField(2, "Rate %", new NumericTextBox
            {
                [!NumericTextBox.ValueProperty] = new Binding("InterestRate") { Mode = BindingMode.TwoWay },
                DecimalPlaces = 3,
                Watermark = "0.000",
                HorizontalAlignment = HorizontalAlignment.Stretch
            }));

            grid.Children.Add(CreateField(4, "Escrow/mo", new MoneyTextBox
            {
                [!MoneyTextBox.ValueProperty] = new Binding("EscrowAmount") { Mode = BindingMode.TwoWay },
                Watermark = "0.00",
                HorizontalAlignment = HorizontalAlignment.Stretch
            }));

            // With zero decimal places and no thousand separator, a term of 360 shows as "360"
            // rather than "360.000" or "0,360".
            grid.Children.Add(CreateField(6, "Term", new NumericTextBox
            {
                [!NumericTextBox.ValueProperty] = new Binding("TermMonths") { Mode = BindingMode.TwoWay },
                DecimalPlaces = 0,
                UseThousandSeparator = false,
                Watermark = "—",
                HorizontalAlignment = HorizontalAlignment.Stretch
            }));

            grid.Children.Add(CreateField(8, "Balance", new MoneyTextBox
            {
                [!MoneyTextBox.ValueProperty] = new Binding("Balance") { Mode = BindingMode.TwoWay },
                Watermark = "—",
                HorizontalAlignment = HorizontalAlignment.Stretch
            }));

            // The command lives on the ItemsControl's DataContext, not on the row's. FindAncestor
            // walks up to the nearest ItemsControl and reads DataContext.RemovePeriodCommand
            // there.
            var removeButton = new Button
            {
                [!Button.CommandProperty] = new Binding("DataContext.RemovePeriodCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
                },
                [!Button.CommandParameterProperty] = new Binding(),
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(6, 6, 6, 6),
                Margin = new Thickness(0, 0, 0, 2),
                Content = new SymbolIcon
                {
                    Symbol = Symbol.Delete,
                    FontSize = 14,
                    [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("SemanticErrorBrush")
                }
            };
            // Column 10 is the Auto column, so the grid sizes it to the button.
            Grid.SetColumn(removeButton, 10);
            ToolTip.SetTip(removeButton, "Remove period");
            grid.Children.Add(removeButton);

            return grid;
        }
    }
}
