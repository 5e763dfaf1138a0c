/*
 * Builds, in code rather than markup, the row control that the wizard uses as the item template
 * for budget lines. The static template calls BuildBudgetLineRow once per item to produce a
 * bordered five-column grid: an include checkbox, a colour swatch, the name with a badge and
 * details, the suggested amount, and an editable amount box. Most controls bind by path to the
 * row's inherited DataContext. The two colour brushes instead bind straight to the item through
 * CreateColorBinding. Theme brushes come from resource observables, so they follow resource
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class BudgetWizardDialog : Window
{
    // Row layout for a budget line in the wizard's category list
    internal static IDataTemplate BudgetLineTemplate { get; } =
        new FuncDataTemplate<object>((item, _) => BuildBudgetLineRow(item));

    /// <summary>
    /// Builds a new control tree on each call. Only the colour bindings use item directly; every
    /// other path binding resolves against the DataContext the row inherits from its host.
    /// </summary>
    private static Control BuildBudgetLineRow(object? item)
    {
        var row = new Border
        {
            Padding = new Thickness(12, 8),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // The resource lookup starts from the row's place in the logical tree, so the brush
        // resolves once the row is attached and updates if the resource changes.
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("BorderMutedBrush"));

        // The two Auto columns fit the checkbox and swatch, and the star column gives the text
        // whatever width remains. The two fixed 120-pixel columns keep the suggested and entered
        // amounts lined up from row to row.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,120,120") };
        row.Child = grid;

        // Include toggle
        var include = new CheckBox { Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(include, 0);
        // IsChecked binds two-way by default, so ticking the box writes back to IsSelected on the
        // item.
        include.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
        grid.Children.Add(include);

        // Category colour swatch
        var swatchBrush = new SolidColorBrush();
        // Because the binding's Source is item, the colour string is read from the item itself and
        // turned into a Color by StringToColorConverter.
        swatchBrush.Bind(SolidColorBrush.ColorProperty, CreateColorBinding(item));
        var swatch = new Border
        {
            Width = 4,
            Height = 32,
            CornerRadius = new CornerRadius(2),
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Background = swatchBrush
        };
        Grid.SetColumn(swatch, 1);
        grid.Children.Add(swatch);

        // Name, badge and details
        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(info, 2);
        grid.Children.Add(info);

        var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        info.Children.Add(titleLine);

        var name = new TextBlock { FontWeight = FontWeight.Medium };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        titleLine.Children.Add(name);

        var reducedBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2)
        };
        reducedBadge.Bind(Border.BackgroundProperty, reducedBadge.GetResourceObservable("SemanticWarningMutedBrush"));
        // The badge takes space in the title line only while IsReduced is true.
        reducedBadge.Bind(Visual.IsVisibleProperty, new Binding("IsReduced"));
        var reducedText = new TextBlock { Text = "Reduced", FontSize = 10 };
        reducedText.Bind(TextBlock.ForegroundProperty, reducedText.GetResourceObservable("SemanticWarningBrush"));
        reducedBadge.Child = reducedText;
        titleLine.Children.Add(reducedBadge);

        var detailLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        info.Children.Add(detailLine);

        var groupBrush = new SolidColorBrush();
        // Gets its own brush and binding built the same way, so the group name is tinted with the
        // same category colour as the swatch.
        groupBrush.Bind(SolidColorBrush.ColorProperty, CreateColorBinding(item));
        var group = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Medium,
            Foreground = groupBrush
        };
        group.Bind(TextBlock.TextProperty, new Binding("GroupName"));
        detailLine.Children.Add(group);

        var separator = new TextBlock { Text = "•", FontSize = 11 };
        separator.Bind(TextBlock.ForegroundProperty, separator.GetResourceObservable("TextTertiaryBrush"));
        // The separator's visibility follows whether AverageDisplay has text, not HasAverage, so
        // the two conditions are evaluated separately.
        separator.Bind(Visual.IsVisibleProperty, new Binding("AverageDisplay") { Converter = StringConverters.IsNotNullOrEmpty });
        detailLine.Children.Add(separator);

        var average = new TextBlock { FontSize = 11 };
        average.Bind(TextBlock.ForegroundProperty, average.GetResourceObservable("TextTertiaryBrush"));
        average.Bind(Visual.IsVisibleProperty, new Binding("HasAverage"));
        // The text is made of inlines, so only the value Run is bound and the "Avg:" label stays
        // fixed.
        average.Inlines!.Add(new Run("Avg: "));
        average.Inlines.Add(" ");
        var averageValue = new Run();
        averageValue.Bind(Run.TextProperty, new Binding("AverageDisplay"));
        average.Inlines.Add(averageValue);
        detailLine.Children.Add(average);

        // Suggested amount
        var suggested = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(suggested, 3);
        grid.Children.Add(suggested);

        var suggestedLabel = new TextBlock { Text = "Suggested", FontSize = 10 };
        suggestedLabel.Bind(TextBlock.ForegroundProperty, suggestedLabel.GetResourceObservable("TextTertiaryBrush"));
        suggested.Children.Add(suggestedLabel);

        var suggestedValue = new TextBlock { FontSize = 12 };
        suggestedValue.Bind(TextBlock.TextProperty, new Binding("SuggestedDisplay"));
        suggestedValue.Bind(TextBlock.ForegroundProperty, suggestedValue.GetResourceObservable("TextSecondaryBrush"));
        suggested.Children.Add(suggestedValue);

        // Budget amount entry
        var amount = new TextBox
        {
            Padding = new Thickness(8, 6),
            MinWidth = 100,
            HorizontalAlignment = HorizontalAlignment.Right,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(amount, 4);
        // Text binds two-way by default, so typed input flows back into AmountText.
        amount.Bind(TextBox.TextProperty, new Binding("AmountText"));
        // The monospace font is applied only when the application defines a MonospaceFont resource
        // that is a FontFamily. Otherwise the box keeps its default font.
        if (Avalonia.Application.Current?.TryGetResource("MonospaceFont", null, out var font) == true
            && font is FontFamily monospace)
            amount.FontFamily = monospace;
        grid.Children.Add(amount);

        return row;
    }

    /// <summary>
    /// Each call returns a new Binding whose Source is fixed to the given item, so each brush gets
    /// its own binding instance.
    /// </summary>
    private static Binding CreateColorBinding(object? item) =>
        new("Color") { Source = item, Converter = StringToColorConverter.Instance };
}
