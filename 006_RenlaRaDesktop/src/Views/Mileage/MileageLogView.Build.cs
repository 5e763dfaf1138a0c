/*
 * Builds the parts of MileageLogView that the layout file hands to its templates, along with the
 * card shown for each trip in the entries list. The three one-line builders pass
 * TripDialogTemplate, VehicleManagementTemplate and SpacedItemsPanelTemplate through unchanged.
 * BuildEntryItem assembles one card from the EntryText and EntryButton helpers. Every binding on
 * the card resolves against the MileageEntryItemViewModel the list assigns to it, and the brushes
 * go through BindResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Common;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Mileage;

/// <summary>
/// The pieces InitializeComponent (MileageLogView.Layout.cs) takes from the templates in
/// MileageLogView.Templates.cs, and the entry card it shows for each MileageEntryItemViewModel.
/// </summary>
public partial class MileageLogView
{
    /// <summary>
    /// The ! only silences the nullable warning and adds no runtime check, so a null from Build
    /// would reach the data template as is.
    /// </summary>
    private static Control BuildTripDialogContent() => TripDialogTemplate.Build()!;

    private static Control BuildVehicleManagementContent() => VehicleManagementTemplate.Build()!;

    /// <summary>
    /// The nullable return matches the FuncTemplate&lt;Panel?&gt; that CreateEntriesList wraps this
    /// method in.
    /// </summary>
    private static Panel? BuildEntriesPanel() => SpacedItemsPanelTemplate.Build();

    /// <summary>
    /// One trip: date, purpose and route description, vehicle, miles and deduction, with edit and
    /// delete buttons bound to the entry's own commands. Pressing the card selects the entry.
    /// </summary>
    private Control BuildEntryItem()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        BindResource(card, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(card, Border.BorderBrushProperty, "BorderMutedBrush");
        // The handler is added for bubbling without handledEventsToo, so a press that a child has
        // already marked handled never reaches OnEntryCardPressed.
        card.AddHandler(PointerPressedEvent, OnEntryCardPressed, RoutingStrategies.Bubble);

        // The date has no Grid.SetColumn call, so it sits in column 0, the fixed 120 width. The
        // details take the star column, and the amounts and action buttons size to their content
        // on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("120,*,Auto,Auto") };
        card.Child = grid;

        var date = EntryText("DateString", 13, FontWeight.Medium, "TextSecondaryBrush");
        date.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(date);

        var details = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(details, 1);
        details.Children.Add(EntryText("Purpose", 15, FontWeight.SemiBold, "TextPrimaryBrush"));
        var description = EntryText("Description", 13, FontWeight.Normal, "TextSecondaryBrush");
        // The description is hidden when it is null or empty, so a trip without one leaves no
        // blank line under the purpose.
        description.Bind(IsVisibleProperty, new Binding("Description") { Converter = Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty });
        details.Children.Add(description);
        var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        meta.Children.Add(EntryText("VehicleName", 12, FontWeight.Normal, "TextTertiaryBrush"));
        var project = EntryText("ProjectName", 12, FontWeight.Normal, "TextTertiaryBrush");
        project.Bind(IsVisibleProperty, new Binding("HasProject"));
        meta.Children.Add(project);
        var roundTrip = new TextBlock { Text = "Round trip", FontSize = 12 };
        BindResource(roundTrip, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        roundTrip.Bind(IsVisibleProperty, new Binding("IsRoundTrip"));
        meta.Children.Add(roundTrip);
        details.Children.Add(meta);
        grid.Children.Add(details);

        var amounts = new StackPanel { Spacing = 2, Margin = new Thickness(16, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(amounts, 2);
        var miles = EntryText("MileageString", 14, FontWeight.Medium, "TextPrimaryBrush");
        // Right alignment lines the miles and the deduction up on the edge next to the action
        // buttons, whatever their widths.
        miles.HorizontalAlignment = HorizontalAlignment.Right;
        amounts.Children.Add(miles);
        var deduction = EntryText("DeductionString", 16, FontWeight.SemiBold, "SemanticSuccessBrush");
        deduction.HorizontalAlignment = HorizontalAlignment.Right;
        amounts.Children.Add(deduction);
        grid.Children.Add(amounts);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(actions, 3);
        // These command paths resolve on the entry item, not the page, so each card runs its own
        // entry's edit and delete commands.
        actions.Children.Add(EntryButton(Symbol.Edit, "Edit", "RequestEditCommand"));
        actions.Children.Add(EntryButton(Symbol.Delete, "Delete", "RequestDeleteCommand"));
        grid.Children.Add(actions);

        return card;
    }

    private static TextBlock EntryText(string path, double fontSize, FontWeight weight, string foregroundKey)
    {
        // Trimming cuts overflowing text with an ellipsis, so a long purpose shortens inside the
        // star column instead of pushing the amounts aside.
        var text = new TextBlock { FontSize = fontSize, FontWeight = weight, TextTrimming = TextTrimming.CharacterEllipsis };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        BindResource(text, TextBlock.ForegroundProperty, foregroundKey);
        return text;
    }

    private static Button EntryButton(Symbol symbol, string tip, string commandPath)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = symbol, FontSize = 16 }
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        // The icon has no visible label, so the tooltip is the only text the button shows.
        ToolTip.SetTip(button, tip);
        return button;
    }
}
