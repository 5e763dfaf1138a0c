/*
 * Hosts the custom export dialog and forwards each button click to a command on the
 * CustomExportDialogViewModel held in DataContext. ShowAsync builds the dialog, waits for the
 * modal window to close, then returns the view model's Result as the chosen configuration.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Application.Export.Interfaces;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.ViewModels.Export;

namespace RenlaRa.Desktop.Views.Export;

public partial class CustomExportDialog : Window
{
    /// <summary>
    /// Leaves DataContext unset, so the Next and Previous buttons do nothing, and Export and Cancel
    /// only close the window.
    /// </summary>
    public CustomExportDialog()
    {
        InitializeComponent();
    }

    public CustomExportDialog(IExportDataSource dataSource, int transactionCount)
    {
        InitializeComponent();
        DataContext = new CustomExportDialogViewModel(dataSource, transactionCount);
    }

    private void OnExportClick(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as CustomExportDialogViewModel;
        vm?.ExportCommand.Execute(null);
        // Keeps the window open when the export command leaves Result null, so the user can change
        // settings; closes straight away when no view model is present.
        if (vm == null || vm.Result != null)
            Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as CustomExportDialogViewModel;
        vm?.CancelCommand.Execute(null);
        Close();
    }

    private void OnNextClick(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as CustomExportDialogViewModel;
        vm?.NextCommand.Execute(null);
    }

    private void OnPreviousClick(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as CustomExportDialogViewModel;
        vm?.PreviousCommand.Execute(null);
    }

    /// <summary>
    /// Shows dialog and returns null if cancelled, or ExportConfiguration if user clicked Export.
    /// </summary>
    public static async Task<ExportConfiguration?> ShowAsync(Window owner, IExportDataSource dataSource, int transactionCount)
    {
        var dialog = new CustomExportDialog(dataSource, transactionCount);
        await dialog.ShowDialog(owner);
        // Yields null when DataContext is not this view model type or no Result was set.
        return (dialog.DataContext as CustomExportDialogViewModel)?.Result;
    }
}
