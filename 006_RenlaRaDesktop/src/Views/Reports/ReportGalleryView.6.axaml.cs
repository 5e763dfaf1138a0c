/*
 * Builds, in code, the item template for a report gallery: each card is a button holding a
 * four-column grid with an icon, a title and description, a category label and a separate run
 * button. Every control binds by property name to the item it is templated for. The bound object
 * therefore needs RunCommand, CanRun, IconKey, Title, Description, Category and six group flags.
 * The card and its inner button invoke the same command with the item itself as the parameter.
 * Brushes come from resource observables, so they follow resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.ViewModels.Pages.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ReportGalleryView : UserControl
{
    public ReportGalleryView()
    {
        InitializeComponent();
    }

    private IDataTemplate CreateReportCardTemplate()
    {
        // FuncDataTemplate<object> accepts any item type and ignores both lambda arguments, so
        // each item gets a freshly built card whose bindings resolve against that card's
        // DataContext.
        return new FuncDataTemplate<object>((_, _) => BuildReportCard());
    }

    private Button BuildReportCard()
    {
        var card = new Button
        {
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 8, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        card.Bind(Button.CommandProperty, new Binding("RunCommand"));
        // An empty Binding yields the DataContext itself, so the command receives the report item
        // rather than one of its properties.
        card.Bind(Button.CommandParameterProperty, new Binding());
        card.Bind(InputElement.IsEnabledProperty, new Binding("CanRun"));
        card.Classes.Add("report-card-button");

        // Column widths are a fixed 32 pixels for the icon, a star column that takes the remaining
        // width for the text, and two auto-sized columns for the category and the run button. The
        // icon sets no column, so it stays in column 0.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(32, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            }
        };
        card.Content = grid;

        var icon = new SymbolIcon
        {
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The converter is looked up once, when the card is built. If the resource is missing or
        // is not an IValueConverter, the `as` cast gives null and IconKey is bound without
        // conversion.
        icon.Bind(SymbolIcon.SymbolProperty, new Binding("IconKey")
        {
            Converter = this.FindResource("ReportIconConverter") as IValueConverter
        });
        // GetResourceObservable re-resolves the brush whenever the resource changes, unlike a
        // single lookup.
        icon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, icon.GetResourceObservable("TextSecondaryBrush"));
        icon.Classes.Add("report-icon");
        BindGroupClasses(icon);
        grid.Children.Add(icon);

        var textPanel = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(textPanel, 1);
        grid.Children.Add(textPanel);

        var title = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));
        title.Classes.Add("report-title");
        BindGroupClasses(title);
        textPanel.Children.Add(title);

        // Only the description trims with an ellipsis, so it shortens when the star column
        // narrows. The title has no trimming.
        var description = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextSecondaryBrush"));
        textPanel.Children.Add(description);

        var detail = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(detail, 2);
        detail.Bind(TextBlock.TextProperty, new Binding("Category"));
        detail.Bind(TextBlock.ForegroundProperty, detail.GetResourceObservable("TextTertiaryBrush"));
        grid.Children.Add(detail);

        var runButton = new Button
        {
            Content = "Run Report",
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(16, 6, 16, 6),
            FontSize = 12
        };
        Grid.SetColumn(runButton, 3);
        runButton.Bind(Button.CommandProperty, new Binding("RunCommand"));
        runButton.Bind(Button.CommandParameterProperty, new Binding());
        runButton.Bind(InputElement.IsEnabledProperty, new Binding("CanRun"));
        grid.Children.Add(runButton);

        return card;
    }

    private static void BindGroupClasses(StyledElement element)
    {
        // Each flag adds or removes one group class, letting styles target the icon and the title
        // per group. If several flags are true, several classes apply at once.
        element.BindClass("group-spending", new Binding("IsSpending"), null!);
        element.BindClass("group-income", new Binding("IsIncome"), null!);
        element.BindClass("group-tax", new Binding("IsTax"), null!);
        element.BindClass("group-debt", new Binding("IsDebt"), null!);
        element.BindClass("group-investments", new Binding("IsInvestments"), null!);
        element.BindClass("group-marketplace", new Binding("IsMarketplace"), null!);
    }
}
