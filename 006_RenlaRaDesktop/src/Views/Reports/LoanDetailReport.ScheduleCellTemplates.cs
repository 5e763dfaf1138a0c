/*
 * Builds reusable cell templates for a loan schedule grid. Each template calls CreateCell to make
 * a fresh TextBlock bound to one named property of the row's data context and formatted as
 * currency or a date. The shared styling lives in CreateCell, so every column gets the same font,
 * alignment and spacing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class LoanDetailReport : UserControl
{
    private static partial class ScheduleCellTemplates
    {
        /// <summary>
        /// The lambda ignores its arguments. "Interest" is resolved against whatever data context
        /// the cell gets, so row objects must expose that property.
        /// </summary>
        public static readonly IDataTemplate InterestCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("Interest", "{0:C2}", "SemanticWarningBrush"));

        public static readonly IDataTemplate PrincipalCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("Principal", "{0:C2}", "SemanticSuccessBrush"));

        public static readonly IDataTemplate EscrowCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("Escrow", "{0:C2}", "TextSecondaryBrush"));

        public static readonly IDataTemplate TotalPaymentCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("TotalPayment", "{0:C2}", null, alignRight: true, semiBold: true));

        public static readonly IDataTemplate RemainingBalanceCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("RemainingBalance", "{0:C2}", null));

        public static readonly IDataTemplate PaymentDateCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("PaymentDate", "{0:MM/dd/yyyy}", "TextSecondaryBrush", alignRight: false));

        public static readonly IDataTemplate AmountCell =
            new FuncDataTemplate<object>((_, _) => CreateCell("Amount", "{0:C2}", null));

        /// <summary>
        /// alignRight defaults to true, so amounts line up right; only the date column passes
        /// false.
        /// </summary>
        private static TextBlock CreateCell(string path, string stringFormat, string? foregroundKey, bool alignRight = true, bool semiBold = false)
        {
            var textBlock = new TextBlock();
            // "{0:C2}" uses the current culture, so 1234.5 shows as currency with two decimals.
            textBlock.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = stringFormat });
            if (alignRight)
            {
                textBlock.TextAlignment = TextAlignment.Right;
            }
            if (semiBold)
            {
                textBlock.FontWeight = FontWeight.SemiBold;
            }
            // The ! indexer sets up a dynamic resource lookup, so the font and brushes follow
            // theme changes while the app runs.
            textBlock[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont");
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            // With a null key, Foreground is left unset and keeps its default.
            if (foregroundKey != null)
            {
                textBlock[!TextBlock.ForegroundProperty] = new DynamicResourceExtension(foregroundKey);
            }
            textBlock.Margin = new Thickness(12, 0, 12, 0);
            return textBlock;
        }
    }
}
