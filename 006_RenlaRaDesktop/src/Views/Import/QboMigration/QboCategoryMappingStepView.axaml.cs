using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboCategoryMappingStepView : UserControl
{
    public QboCategoryMappingStepView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null until a QboCategoryMappingStepViewModel is the DataContext, so each IsCheckedChanged
    /// handler checks it; a change raised during InitializeComponent, while UseExistingRadio starts
    /// checked, changes nothing.
    /// </summary>
    private QboCategoryMappingStepViewModel? ViewModel => DataContext as QboCategoryMappingStepViewModel;

    /// <summary>
    /// The whole card takes the click, not just its radio button; checking the radio raises its
    /// IsCheckedChanged handler, which sets the mode.
    /// </summary>
    private void UseExisting_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        UseExistingRadio.IsChecked = true;
    }

    private void UseAI_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        UseAIRadio.IsChecked = true;
    }

    private void Custom_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        CustomRadio.IsChecked = true;
    }

    private void UseExisting_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The mode is pushed to the view model only here, never read back into the radios.
        if (ViewModel != null && UseExistingRadio.IsChecked == true) ViewModel.SelectedMode = CategoryImportMode.UseExisting;
    }

    private void UseAI_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (ViewModel != null && UseAIRadio.IsChecked == true) ViewModel.SelectedMode = CategoryImportMode.UseAI;
    }

    private void Custom_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (ViewModel != null && CustomRadio.IsChecked == true) ViewModel.SelectedMode = CategoryImportMode.Custom;
    }
}
