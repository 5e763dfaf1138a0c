using Avalonia.Controls;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// The backup step asks its view for a folder: the view shows the folder picker and hands the
/// chosen path back.
/// </summary>
public partial class BackupSetupStepView
{
    private BackupSetupStepViewModel? _pickerViewModel;

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (_pickerViewModel != null)
            _pickerViewModel.BrowseFolderRequested -= OnBrowseFolderRequested;

        _pickerViewModel = DataContext as BackupSetupStepViewModel;
        if (_pickerViewModel != null)
            _pickerViewModel.BrowseFolderRequested += OnBrowseFolderRequested;
    }

    private async void OnBrowseFolderRequested(object? sender, System.EventArgs e)
    {
        var storage = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (storage == null || _pickerViewModel == null)
            return;

        var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Choose a backup folder",
            AllowMultiple = false
        });

        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } path)
            _pickerViewModel.OnFolderSelected(path);
    }
}

/// <summary>
/// The import step asks its view for a file: the view shows the file picker with the step's
/// title and patterns and hands the chosen path back.
/// </summary>
public partial class ImportDataStepView
{
    private ImportDataStepViewModel? _pickerViewModel;

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (_pickerViewModel != null)
            _pickerViewModel.BrowseFileRequested -= OnBrowseFileRequested;

        _pickerViewModel = DataContext as ImportDataStepViewModel;
        if (_pickerViewModel != null)
            _pickerViewModel.BrowseFileRequested += OnBrowseFileRequested;
    }

    private async void OnBrowseFileRequested(object? sender, BrowseFileEventArgs e)
    {
        var storage = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (storage == null || _pickerViewModel == null)
            return;

        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = e.Title,
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(e.Title) { Patterns = e.FileFilters }]
        });

        if (files.Count > 0 && files[0].TryGetLocalPath() is { } path)
            _pickerViewModel.OnFileSelected(path);
    }
}

/// <summary>
/// The AI step reads the machine's CPU, memory and GPU when its page is shown.
/// </summary>
public partial class AICategoryStepView
{
    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);

        if (DataContext is AICategoryStepViewModel vm)
            _ = vm.DetectHardwareAsync();
    }
}
