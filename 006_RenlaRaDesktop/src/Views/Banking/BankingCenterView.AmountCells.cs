/*
 * Builds the text cells that display money amounts. Each builder passes a bound property, a format
 * string, a colour resource key and a visibility binding to one shared factory, which returns a
 * right-aligned monospace TextBlock. The signed cell puts two such texts in one Panel.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    // ─── Amount cell templates ───────────────────────────────────────────
    private static partial class AmountCellTemplates
    {
        // One amount, green when it is a credit and red when it is a debit.
        public static object BuildSignedAmountCell(IServiceProvider services)
        {
            // A Panel lays its children over each other, so the IsCredit and IsDebit bindings
            // decide which coloured text is visible.
            var panel = new Panel();
            panel.Children.Add(CreateAmountText("Amount", "{0:C2}", "SemanticSuccessBrush", new Binding("IsCredit")));
            panel.Children.Add(CreateAmountText("Amount", "{0:C2}", "SemanticErrorBrush", new Binding("IsDebit")));
            return panel;
        }

        // Debit column: only shown when a debit value is present.
        public static object BuildDebitCell(IServiceProvider services) =>
            CreateAmountText("Debit", "${0:N2}", "SemanticErrorBrush",
                new Binding("Debit") { Converter = ObjectConverters.IsNotNull });

        // Credit column: only shown when a credit value is present.
        public static object BuildCreditCell(IServiceProvider services) =>
            CreateAmountText("Credit", "${0:N2}", "SemanticSuccessBrush",
                new Binding("Credit") { Converter = ObjectConverters.IsNotNull });

        private static TextBlock CreateAmountText(string path, string format, string brushKey, BindingBase visibility)
        {
            var text = new TextBlock
            {
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
            };

            // C2 takes its currency symbol from the current culture, while "${0:N2}" always prints
            // a dollar sign: 1234.5 renders as "$1,234.50".
            text.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
            // Resource observables re-resolve from this TextBlock's place in the tree, so a theme
            // change updates the colour and font.
            text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable(brushKey));
            text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("MonospaceFont"));
            // Debit and Credit cells pass the IsNotNull converter here, so a null value hides the
            // text.
            text.Bind(Visual.IsVisibleProperty, visibility);
            return text;
        }
    }
}
