/*
 * Builds the TextBlock cells that InvoicesView uses to show invoice values, each with its text
 * bound to a property path on the cell's data context. CreateCell supplies the shared part: the
 * text binding, vertical centring and horizontal padding. Each public builder then adds font size,
 * alignment, weight, an optional monospace font and a foreground. The foreground comes either from
 * a theme brush or from a binding to an overdue path through OverdueForegroundConverter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicesView : UserControl
{
    // The constructor is the one in InvoicesView.axaml.cs; the shell supplies the DataContext.

    private static class CellTemplates
    {
        /// <summary>
        /// The colour follows the row's overdue value through the converter, not a fixed theme
        /// brush.
        /// </summary>
        public static TextBlock BuildOverdueTextCell(string textPath, string overduePath)
        {
            var textBlock = CreateCell(textPath);
            textBlock.FontSize = 13d;
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(overduePath)
            {
                Converter = InvoiceConverters.OverdueForegroundConverter
            });
            return textBlock;
        }

        /// <summary>
        /// Right alignment together with the monospace family, when that resource exists, keeps
        /// digits lined up down the column.
        /// </summary>
        public static TextBlock BuildAmountCell(string textPath)
        {
            var textBlock = CreateCell(textPath);
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.FontWeight = FontWeight.Medium;
            textBlock.FontSize = 13d;
            ApplyMonospaceFont(textBlock);
            // A dynamic resource is looked up again when the resource changes, so the brush
            // follows theme switches.
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            return textBlock;
        }

        /// <summary>
        /// Same layout as BuildAmountCell, but with normal weight and the success brush.
        /// </summary>
        public static TextBlock BuildPaidAmountCell(string textPath)
        {
            var textBlock = CreateCell(textPath);
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.FontSize = 13d;
            ApplyMonospaceFont(textBlock);
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
            return textBlock;
        }

        public static TextBlock BuildTextCell(string textPath)
        {
            var textBlock = CreateCell(textPath);
            textBlock.FontSize = 13d;
            textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            return textBlock;
        }

        /// <summary>
        /// Uses the amount cell's layout with the overdue-driven foreground.
        /// </summary>
        public static TextBlock BuildOverdueAmountCell(string textPath, string overduePath)
        {
            var textBlock = CreateCell(textPath);
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.FontWeight = FontWeight.Medium;
            textBlock.FontSize = 13d;
            ApplyMonospaceFont(textBlock);
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(overduePath)
            {
                Converter = InvoiceConverters.OverdueForegroundConverter
            });
            return textBlock;
        }

        /// <summary>
        /// The binding path is relative to the cell's DataContext, and the padding is 8 left and
        /// right with none above or below.
        /// </summary>
        private static TextBlock CreateCell(string textPath)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding(textPath));
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Padding = new Thickness(8d, 0d, 8d, 0d);
            return textBlock;
        }

        /// <summary>
        /// The font is resolved once, when the cell is built. If there is no application, no
        /// resource, or the resource isn't a FontFamily, the default font stays.
        /// </summary>
        private static void ApplyMonospaceFont(TextBlock textBlock)
        {
            var application = Avalonia.Application.Current;
            if (application != null
                && application.TryFindResource("MonospaceFont", out var resource)
                && resource is FontFamily fontFamily)
            {
                textBlock.FontFamily = fontFamily;
            }
        }
    }
}
