/*
 * Gives the Amazon connector view model its folder and CSV file pickers each time the window's
 * DataContext becomes an AmazonConnectorViewModel. Each picker allows one choice and returns the
 * chosen item's local path, or null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.ViewModels.Amazon;

namespace RenlaRa.Desktop.Views.Amazon;

/// <summary>
/// Window of the Amazon connector (AmazonSyncViewModel opens it); it gives the view model its
/// folder and file pickers.
/// </summary>
public partial class AmazonConnectorWindow : Window
{
    public AmazonConnectorWindow()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Any other DataContext type gets no delegates, and nothing here clears the delegates a
        // previous view model was given.
        if (DataContext is AmazonConnectorViewModel vm)
        {
            vm.BrowseForFolder = BrowseForFolderAsync;
            vm.BrowseForCsvFile = BrowseForCsvFileAsync;
        }
    }

    private async Task<string?> BrowseForFolderAsync()
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Choose the downloads folder",
            AllowMultiple = false
        });
        // Null when the picker is cancelled and returns an empty list, or when the chosen item has
        // no local file-system path.
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }

    private async Task<string?> BrowseForCsvFileAsync()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Choose an Amazon report",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("CSV files") { Patterns = ["*.csv"] }]
        });
        return files.FirstOrDefault()?.TryGetLocalPath();
    }
}
