/*
 * Registers this view's converters and templates in its own resource dictionary after
 * initialization, so its bindings and item templates can resolve them by key.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Bills;

public partial class BillRemindersView : UserControl
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Indexer assignments below overwrite any entries already stored under the same keys.
        AddLayoutResources();
    }

    private void AddLayoutResources()
    {
        // The template ignores its data item and builds a fresh BillReminderDialog each time it is
        // applied.
        Resources["BillReminderDialogTemplate"] = new FuncDataTemplate<object>((_, _) => new BillReminderDialog());

        Resources["BoolToVisibilityConverter"] = new BoolToVisibilityConverter();

        Resources["SelectedBorderBrushConverter"] = new BoolToColorConverter
        {
            TrueColorKey = "AccentPrimaryBrush",
            FalseColorKey = "BorderMutedBrush"
        };

        Resources["SelectedBackgroundConverter"] = new BoolToColorConverter
        {
            TrueColorKey = "AccentPrimaryMutedBrush",
            FalseColorKey = "SurfaceBrush"
        };

        Resources["SelectedThicknessConverter"] = new BoolToThicknessConverter
        {
            SelectedThickness = 2.0,
            DefaultThickness = 1.0
        };

        // StackPanel defaults to vertical orientation, so reminders stack top to bottom with 8
        // units between them.
        Resources["RemindersItemsPanel"] = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8.0 });
    }
}
