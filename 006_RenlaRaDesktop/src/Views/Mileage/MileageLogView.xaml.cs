/*
 * Code-behind for the mileage log control, which connects the column menu and the row cards to a
 * MileageLogViewModel held as the DataContext. The constructor subscribes Loaded and
 * DataContextChanged. If no view model is set, OnLoaded resolves one from the app host, and that
 * assignment raises DataContextChanged, which loads the persisted grid state and pushes it into
 * the view model. Preset buttons, per-column toggle buttons and the save button found at template
 * apply forward to view-model commands. After preset changes, the matching preset button gets the
 * "active" style class. Entry cards are built in code and bound to each row item's properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Mileage.Commands;
using RenlaRa.Domain.Entities;
using RenlaRa.Domain.Enums;
using RenlaRa.Domain.Interfaces;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageLogView : UserControl
{
    /// <summary>
    /// Every later assignment of a MileageLogViewModel to DataContext re-reads the saved grid state
    /// through OnDataContextChanged, not just the first.
    /// </summary>
    public MileageLogView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Buttons are looked up by name in the template's name scope, and any that are absent are
    /// skipped without error.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // Hook column menu click handlers
        var allColumnsBtn = e.NameScope.Find<Button>("AllColumnsButton");
        // Each preset button passes its fixed column list to ApplyPreset, which runs the
        // view-model command and then refreshes the highlight.
        if (allColumnsBtn is not null) allColumnsBtn.Click += (_, _) => ApplyPreset(GridColumnConfig.PresetAll);

        var essentialsBtn = e.NameScope.Find<Button>("EssentialsButton");
        if (essentialsBtn is not null) essentialsBtn.Click += (_, _) => ApplyPreset(GridColumnConfig.PresetEssentials);

        var compactBtn = e.NameScope.Find<Button>("CompactButton");
        if (compactBtn is not null) compactBtn.Click += (_, _) => ApplyPreset(GridColumnConfig.PresetCompact);

        var saveBtn = e.NameScope.Find<Button>("SavePresetButton");
        if (saveBtn is not null) saveBtn.Click += (_, _) => SaveCurrentAsPreset();

        // Hydrate preset button from persisted columns on every template apply, so
        // after a view re-instantiation the right preset is highlighted.
        if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm)
        {
            // Uses the columns the view model currently shows, so a recreated view highlights the
            // preset that was active before.
            UpdateActivePresetButton(vm.VisibleColumnKeys.ToHashSet());
        }

        // Hook column visibility toggles
        foreach (Avalonia.Controls.Primitives.ToggleButton toggle in this.GetVisualDescendants().OfType<Avalonia.Controls.Primitives.ToggleButton>())
        {
            // Only toggle buttons whose Tag is a string are treated as column toggles, and that
            // string is used as the column key.
            if (toggle.Tag is string colKey)
            {
                // IsCheckedChanged fires on both check and uncheck, so one handler covers showing
                // and hiding a column.
                toggle.IsCheckedChanged += (_, _) => ToggleColumn(colKey, toggle.IsChecked == true);
            }
        }
    }

    /// <summary>
    /// Runs each time the control is attached, and it must run before the double-tap handler can be
    /// hooked.
    /// </summary>
    private void OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Ensure ViewModel is correctly injected when loaded in layout
        var vm = DataContext as RenlaRa.Desktop.ViewModels.MileageLogViewModel;
        if (vm == null)
        {
            // Assigning the resolved view model raises DataContextChanged, so the saved grid state
            // is applied on this path too.
            DataContext = App.AppHost.Services.GetRequiredService<RenlaRa.Desktop.ViewModels.MileageLogViewModel>();
        }

        // Row double-click -> populate form (must be hooked at Loaded since DataGrid is in the visual tree by then).
        var grid = this.FindControl<DataGrid>("LogsGrid");
        if (grid is not null)
        {
            // With handledEventsToo false, double taps that a child control already marked handled
            // never reach OnGridDoubleTapped.
            grid.AddHandler(DataGrid.DoubleTappedEvent, OnGridDoubleTapped, RoutingStrategies.Bubble, handledEventsToo: false);
        }
    }

    /// <summary>
    /// Acts on the view model's current SelectedEntry rather than the element tapped, and does
    /// nothing when no entry is selected.
    /// </summary>
    private void OnGridDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm
            && vm.SelectedEntry is { } entry)
        {
            vm.PopulateForm(entry);
        }
    }

    private MileageGridState LoadSavedGridState()
    {
        try
        {
            // If the settings service is not registered, json stays null and is still passed to
            // Deserialize.
            var app = App.AppHost.Services.GetService<RenlaRa.Desktop.Services.ISettingsService>();
            var json = app?.GetSetting(MileageGridState.SettingsKey);
            return MileageGridState.Deserialize(json);
        }
        catch
        {
            // Any failure while reading or parsing falls back to a freshly constructed state, so
            // the caller always receives an object.
            return new MileageGridState();
        }
    }

    /// <summary>
    /// Writes the serialized state under the same key LoadSavedGridState reads. A missing service
    /// makes this a no-op, and exceptions are swallowed.
    /// </summary>
    private void SaveGridState(MileageGridState state)
    {
        try
        {
            var svc = App.AppHost.Services.GetService<RenlaRa.Desktop.Services.ISettingsService>();
            svc?.SetSetting(MileageGridState.SettingsKey, state.Serialize());
        }
        catch { }
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // A DataContext of any other type, including null, leaves the grid and the preset
        // highlight untouched.
        if (DataContext is not RenlaRa.Desktop.ViewModels.MileageLogViewModel vm) return;

        var saved = LoadSavedGridState();
        MileageGridState state;

        // A saved state is reused only when its Version equals CurrentVersion. For example, a
        // saved version 1 against a current version 2 is discarded, and defaults are built from
        // the keys of every available column.
        if (saved.Version == MileageGridState.CurrentVersion) state = saved;
        else
        {
            var keys = vm.AvailableColumns.Select(c => c.Key);
            state = MileageGridState.CreateDefault(keys);
        }

        // The state goes to the view model first, and the highlight is then computed from the same
        // column list, so the two agree.
        vm.ApplyGridState(state);

        // Initialize the highlighted preset button based on the loaded columns
        UpdateActivePresetButton(state.Columns);
    }

    // ============================================================
    // Column visibility — delegated to VM.ApplyPresetCommand /
    // VM.ToggleColumnCommand / VM.SaveCurrentAsPresetCommand.
    // ============================================================

    private void ApplyPreset(IReadOnlyList<string> columns)
    {
        // The command runs only if CanExecute allows it, but the highlight below is updated from
        // the requested list either way.
        if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm && vm.ApplyPresetCommand.CanExecute(columns))
            vm.ApplyPresetCommand.Execute(columns);
        UpdateActivePresetButton(columns);
    }

    /// <summary>
    /// Highlight the preset button that matches the currently-visible columns.
    /// If the columns don't match any known preset, the active class is removed from all three.
    /// </summary>
    private void UpdateActivePresetButton(IReadOnlyCollection<string> currentColumns)
    {
        // Set equality ignores order and duplicates. Visible columns {Purpose, Date} match a
        // preset listed as [Date, Purpose], while one extra or missing key breaks the match.
        var colSet = currentColumns.ToHashSet();

        void SetActive(string name, IReadOnlyCollection<string> preset)
        {
            var btn = this.FindControl<Button>(name);
            if (btn is null) return;
            bool match = colSet.SetEquals(preset);
            // The Contains check keeps "active" from being added twice when a button already
            // matches.
            if (match && !btn.Classes.Contains("active")) btn.Classes.Add("active");
            else if (!match) btn.Classes.Remove("active");
        }

        // The buttons are evaluated independently, so two presets with the same column set would
        // both be highlighted.
        SetActive("AllColumnsButton", GridColumnConfig.PresetAll);
        SetActive("EssentialsButton", GridColumnConfig.PresetEssentials);
        SetActive("CompactButton",    GridColumnConfig.PresetCompact);
    }

    /// <summary>
    /// Only the column key is forwarded, and the view-model command decides the new visibility.
    /// </summary>
    private void ToggleColumn(string colKey, bool visible)
    {
        if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm && vm.ToggleColumnCommand.CanExecute(colKey))
            vm.ToggleColumnCommand.Execute(colKey);
    }

    private void SaveCurrentAsPreset()
    {
        // The save command takes no parameter and works from the view model's own current column
        // state.
        if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm && vm.SaveCurrentAsPresetCommand.CanExecute(null))
            vm.SaveCurrentAsPresetCommand.Execute(null);
    }

    /// <summary>
    /// Selects the entry behind a pressed card and marks only that card's row view model as
    /// selected. Errors go to debug output only.
    /// </summary>
    private void OnEntryCardPressed(object? sender, PointerPressedEventArgs e)
    {
        try
        {
            if (DataContext is RenlaRa.Desktop.ViewModels.MileageLogViewModel vm && sender is Border border)
            {
                // Extract the entry from the border's DataContext
                if (border.DataContext is RenlaRa.Desktop.Views.Mileage.MileageEntryRowViewModel entryRow)
                {
                    vm.SelectedEntry = entryRow.Entry;

                    // Visual highlight selection on the card container
                    foreach (var rowVm in vm.Entries)
                    {
                        // Clears IsSelected on every other row, so the pressed row is the only one
                        // marked when it belongs to Entries.
                        rowVm.IsSelected = (rowVm == entryRow);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"MileageLogView.OnEntryCardPressed error: {ex.Message}");
        }
    }

    // ============================================================
    // Entry card: date block, purpose / route / vehicle, distance,
    // deduction and the edit / delete actions.
    // ============================================================

    private Border BuildEntryCard()
    {
        // Every binding on the card resolves against the card's own DataContext, the row item, and
        // brushes come from dynamic resources so theme changes restyle existing cards.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderMutedBrush"));
        card.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("RadiusMedium"));
        // Because handled events are not included, a press that a child Button marks handled, such
        // as on edit or delete, does not select the card.
        card.AddHandler(InputElement.PointerPressedEvent, OnEntryCardPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The hover style lives in the card's own Styles, so it swaps the background only while
        // the pointer is over it.
        var hoverStyle = new Style(x => x.OfType<Border>().Class(":pointerover"));
        hoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")));
        card.Styles.Add(hoverStyle);

        // There are five columns: date, details (taking the remaining width), distance, deduction
        // and actions, in that order.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto") };
        card.Child = grid;

        // Date block
        var datePanel = new StackPanel
        {
            Width = 80,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 16, 0)
        };
        Grid.SetColumn(datePanel, 0);
        grid.Children.Add(datePanel);

        // The same Date value is bound three times with different formats: abbreviated month name,
        // two-digit day (so day 5 shows "05") and four-digit year.
        var monthText = CreateCardText("Date", "{0:MMM}", 12, FontWeight.Medium, "AccentPrimaryBrush");
        monthText.HorizontalAlignment = HorizontalAlignment.Center;
        datePanel.Children.Add(monthText);

        var dayText = CreateCardText("Date", "{0:dd}", 24, FontWeight.SemiBold, "TextPrimaryBrush");
        dayText.HorizontalAlignment = HorizontalAlignment.Center;
        datePanel.Children.Add(dayText);

        var yearText = CreateCardText("Date", "{0:yyyy}", 11, FontWeight.Normal, "TextTertiaryBrush");
        yearText.HorizontalAlignment = HorizontalAlignment.Center;
        datePanel.Children.Add(yearText);

        // Trip details
        var detailsPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(detailsPanel, 1);
        grid.Children.Add(detailsPanel);

        detailsPanel.Children.Add(CreateCardText("Purpose", null, 16, FontWeight.SemiBold, "TextPrimaryBrush"));

        var routePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        routePanel.Children.Add(CreateCardText("Route", null, 13, FontWeight.Normal, "TextSecondaryBrush"));
        detailsPanel.Children.Add(routePanel);

        var vehiclePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        detailsPanel.Children.Add(vehiclePanel);

        var vehicleIcon = new SymbolIcon { Symbol = Symbol.VehicleCar, FontSize = 12 };
        vehicleIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        vehiclePanel.Children.Add(vehicleIcon);

        vehiclePanel.Children.Add(CreateCardText("VehicleName", null, 12, FontWeight.Normal, "TextTertiaryBrush"));

        var categoryBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2)
        };
        categoryBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticInfoMutedBrush"));
        // The category badge is shown only while the row's HasCategory is true.
        categoryBadge.Bind(Visual.IsVisibleProperty, new Binding("HasCategory"));
        categoryBadge.Child = CreateCardText("Category", null, 11, FontWeight.Medium, "SemanticInfoBrush");
        vehiclePanel.Children.Add(categoryBadge);

        // Distance
        var distancePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(distancePanel, 2);
        grid.Children.Add(distancePanel);

        var distanceText = CreateCardText("DistanceDisplay", null, 14, FontWeight.Medium, "TextPrimaryBrush");
        distanceText.HorizontalAlignment = HorizontalAlignment.Right;
        distancePanel.Children.Add(distanceText);

        var roundTripBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        roundTripBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AccentMutedBrush"));
        // The round-trip badge appears only when IsRoundTrip is true on the row.
        roundTripBadge.Bind(Visual.IsVisibleProperty, new Binding("IsRoundTrip"));
        // A null binding path leaves the text unbound, so the fixed label is set directly
        // afterwards.
        var roundTripText = CreateCardText(null, null, 10, FontWeight.Normal, "AccentPrimaryBrush");
        roundTripText.Text = "round trip";
        roundTripBadge.Child = roundTripText;
        distancePanel.Children.Add(roundTripBadge);

        // Deduction
        var deductionPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(deductionPanel, 3);
        grid.Children.Add(deductionPanel);

        var deductionText = CreateCardText("DeductionDisplay", null, 18, FontWeight.SemiBold, "SemanticSuccessBrush");
        // Switches to the monospace font only when the resource exists and is a FontFamily.
        // Otherwise the default font stays.
        if (this.TryFindResource("MonospaceFont", out var monospace) && monospace is FontFamily monospaceFont)
            deductionText.FontFamily = monospaceFont;
        deductionText.HorizontalAlignment = HorizontalAlignment.Right;
        deductionPanel.Children.Add(deductionText);

        var deductionLabel = CreateCardText(null, null, 11, FontWeight.Normal, "TextTertiaryBrush");
        deductionLabel.Text = "deduction";
        deductionLabel.HorizontalAlignment = HorizontalAlignment.Right;
        deductionPanel.Children.Add(deductionLabel);

        // Row actions
        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actionsPanel, 4);
        grid.Children.Add(actionsPanel);

        var editButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = Symbol.Edit, FontSize = 16 }
        };
        ToolTip.SetTip(editButton, "Edit");
        // EditCommand and DeleteCommand are looked up on the row item, so each card acts on its
        // own entry.
        editButton.Bind(Button.CommandProperty, new Binding("EditCommand"));
        actionsPanel.Children.Add(editButton);

        var deleteIcon = new SymbolIcon { Symbol = Symbol.Delete, FontSize = 16 };
        deleteIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
        var deleteButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = deleteIcon
        };
        ToolTip.SetTip(deleteButton, "Delete");
        deleteButton.Bind(Button.CommandProperty, new Binding("DeleteCommand"));
        actionsPanel.Children.Add(deleteButton);

        return card;
    }

    /// <summary>
    /// A null bindingPath creates no text binding, and a null stringFormat shows the bound value
    /// unformatted. The foreground is always a dynamic resource looked up by key.
    /// </summary>
    private static TextBlock CreateCardText(string? bindingPath, string? stringFormat, double fontSize, FontWeight fontWeight, string foregroundKey)
    {
        var text = new TextBlock { FontSize = fontSize, FontWeight = fontWeight };
        if (bindingPath is not null)
            text.Bind(TextBlock.TextProperty, new Binding(bindingPath) { StringFormat = stringFormat });
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(foregroundKey));
        return text;
    }
}
