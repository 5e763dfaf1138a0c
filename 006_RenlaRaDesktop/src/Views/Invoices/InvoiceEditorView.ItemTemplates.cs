/*
 * Supplies two shared Avalonia data templates for the invoice editor, each rendering any item as a
 * TextBlock: one shows the item itself, the other its Name property.
 */
#pragma warning disable 1591

namespace RenlaRa.Desktop.Views.Invoices
{
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;

    public partial class InvoiceEditorView : UserControl
    {
        /// <summary>
        /// A Binding with no path binds to the item itself, so the text shows the item converted to
        /// a string.
        /// </summary>
        private static readonly FuncDataTemplate<object> ItemTextTemplate =
            new FuncDataTemplate<object>((item, scope) => new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding()
            });

        /// <summary>
        /// "Name" is looked up on each item at runtime, because the template accepts any object
        /// type.
        /// </summary>
        private static readonly FuncDataTemplate<object> ItemNameTemplate =
            new FuncDataTemplate<object>((item, scope) => new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Name")
            });
    }
}
#pragma warning restore 1591
