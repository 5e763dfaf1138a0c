/*
 * Builds the controls that item templates for the recurring invoice editor use in code: text
 * blocks bound to the current data item or one of its properties, and a horizontal panel with
 * 16-pixel spacing.
 */
namespace RenlaRa.Desktop.Views.Invoices
{
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;

    public partial class RecurringInvoiceEditorView : global::Avalonia.Controls.UserControl
    {
        private static class TemplateContent
        {
            public static Control BuildValueText()
            {
                var textBlock = new TextBlock();
                // A binding with no path binds to the DataContext itself, so the text shows
                // whatever item the template is applied to.
                textBlock.Bind(TextBlock.TextProperty, new Binding());
                return textBlock;
            }

            public static Control BuildFrequencyLabelText()
            {
                var textBlock = new TextBlock();
                // Reads FrequencyLabel from the item, so the item must expose that property.
                textBlock.Bind(TextBlock.TextProperty, new Binding("FrequencyLabel"));
                return textBlock;
            }

            public static Control BuildHorizontalPanel()
            {
                var panel = new StackPanel();
                // Template priority lets a value set directly on the panel override these
                // defaults.
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                panel.SetValue(StackPanel.SpacingProperty, 16d, BindingPriority.Template);
                return panel;
            }

            public static Control BuildPrimaryText()
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new Binding());
                textBlock.FontSize = 13;
                // The brush is looked up by key when the control is in the tree, and it updates if
                // the resource changes.
                textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                return textBlock;
            }
        }
    }
}
