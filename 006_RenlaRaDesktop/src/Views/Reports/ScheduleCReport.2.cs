/*
 * Builds the Avalonia controls for one category card in the Schedule C report, entirely in code.
 * BuildCategoryCard creates a bordered card whose bindings have no source of their own, so they
 * resolve against the DataContext the card inherits where it is placed. The card's header shows
 * the category's name, transaction count and total. Below the header, a ComboBox lists editable
 * tax lines, and each option's text comes from BuildLineOptionText. Colors are dynamic resources,
 * so they follow resource changes at runtime.
 */
namespace RenlaRa.Desktop.Views.Reports
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Documents;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media;
    using RenlaRa.Desktop.ViewModels.Reports;

    public partial class ScheduleCReport : UserControl
    {
        /// <summary>
        /// Returns a fresh, stateless control tree on each call, so the same builder can produce
        /// many cards, one per category view model.
        /// </summary>
        private static Control BuildCategoryCard()
        {
            // Theme keys go through DynamicResourceExtension, so a missing key leaves that brush
            // unset rather than failing at construction.
            return new Border
            {
                Padding = new Thickness(12, 12, 12, 12),
                Margin = new Thickness(0, 0, 0, 8),
                [!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush"),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto"),
                    Children =
                    {
                        new Grid
                        {
                            // The outer grid stacks the header in row 0 and the ComboBox in row 1,
                            // both sized by their content.
                            [Grid.RowProperty] = 0,
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Margin = new Thickness(0, 0, 0, 8),
                            Children =
                            {
                                new TextBlock
                                {
                                    // The name takes the star column and fills the leftover width,
                                    // while the count summary keeps its natural width in the Auto
                                    // column on the right.
                                    [!TextBlock.TextProperty] = new Binding("LineName"),
                                    FontWeight = FontWeight.SemiBold,
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
                                },
                                new TextBlock
                                {
                                    [Grid.ColumnProperty] = 1,
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
                                    FontSize = 12,
                                    Inlines =
                                    {
                                        new Run
                                        {
                                            // The count and total are separate bound runs mixed
                                            // with fixed text, and TotalAmount uses the "C"
                                            // currency format of the current culture, so 1234.5
                                            // shows as $1,234.50 under en-US.
                                            [!Run.TextProperty] = new Binding("TransactionCount"),
                                        },
                                        " ",
                                        new Run
                                        {
                                            Text = " transactions (",
                                        },
                                        " ",
                                        new Run
                                        {
                                            [!Run.TextProperty] = new Binding("TotalAmount") { StringFormat = "C" },
                                        },
                                        " ",
                                        new Run
                                        {
                                            Text = ")",
                                        },
                                    },
                                },
                            },
                        },
                        new ComboBox
                        {
                            [Grid.RowProperty] = 1,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("EditableLines"),
                            [!ComboBox.SelectedValueProperty] = new Binding("SelectedTaxLineCode"),
                            SelectedValueBinding = new Binding("Code"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            ItemTemplate = new FuncDataTemplate<ScheduleCLineOption>((option, _) => BuildLineOptionText()),
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Builds the text shown for each ScheduleCLineOption in the ComboBox; the option passed to
        /// the template is ignored because the binding reads it through DataContext.
        /// </summary>
        private static Control BuildLineOptionText()
        {
            // Display is read from the option item, while the ComboBox matches SelectedTaxLineCode
            // against each option's Code to find the selected one.
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Display"),
            };
        }
    }
}
