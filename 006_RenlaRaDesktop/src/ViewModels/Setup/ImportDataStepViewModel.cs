/*
 * Runs the data-import step of the setup wizard: the user picks a source, chooses a file and
 * starts an import whose progress and result are exposed as bindable properties. File choosing
 * goes through an event. BrowseFileCommand raises BrowseFileRequested with a title and filters,
 * and OnFileSelected is the entry point that stores the chosen path. ImportFileCommand only runs
 * its progress loop once a non-blank path is set. SaveStateAsync writes the source and path to the
 * shared WizardState, and the constructor reads them back when the step is rebuilt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Setup;

public partial class ImportDataStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;

    [ObservableProperty]
    private ImportSource? _selectedSource;

    [ObservableProperty]
    private bool _showQuickBooksSettings;

    [ObservableProperty]
    private bool _showBankFileSettings;

    [ObservableProperty]
    private string _selectedFilePath = string.Empty;

    [ObservableProperty]
    private QuickBooksFileType _selectedQuickBooksType;

    [ObservableProperty]
    private bool _isImporting;

    [ObservableProperty]
    private double _importProgress;

    [ObservableProperty]
    private string _importStatus = string.Empty;

    [ObservableProperty]
    private bool _importCompleted;

    [ObservableProperty]
    private int _importedTransactionCount;

    [ObservableProperty]
    private int _importedAccountCount;

    public ImportDataStepViewModel(WizardState state)
    {
        _state = state;
        
        // Restores only when a source was saved. Setting SelectedSource fires
        // OnSelectedSourceChanged, so the matching settings panel reappears, and a null path
        // becomes empty so the import check treats it as unchosen.
        if (state.ImportSource.HasValue)
        {
            SelectedSource = state.ImportSource;
            SelectedFilePath = state.ImportFilePath ?? string.Empty;
        }
    }

    /// <summary>
    /// A null source hides both panels.
    /// </summary>
    partial void OnSelectedSourceChanged(ImportSource? value)
    {
        ShowQuickBooksSettings = value == ImportSource.QuickBooks;
        ShowBankFileSettings = value == ImportSource.BankFiles;
    }

    [RelayCommand]
    private void BrowseForFile()
    {
        var title = SelectedSource switch
        {
            ImportSource.QuickBooks => "Select QuickBooks Export File",
            ImportSource.BankFiles => "Select Bank Transaction File",
            _ => "Select File"
        };

        // Glob patterns for the dialog. A null source, or any source other than these two, falls
        // back to all files.
        var filters = SelectedSource switch
        {
            ImportSource.QuickBooks => new[] { "*.xlsx", "*.csv" },
            ImportSource.BankFiles => new[] { "*.qif", "*.ofx", "*.csv", "*.qbo" },
            _ => new[] { "*.*" }
        };

        // With no subscriber the null-conditional call does nothing, and no path gets set.
        BrowseFileRequested?.Invoke(this, new BrowseFileEventArgs(title, filters));
    }

    public event System.EventHandler<BrowseFileEventArgs>? BrowseFileRequested;

    public void OnFileSelected(string filePath)
    {
        SelectedFilePath = filePath;
    }

    [RelayCommand]
    private async Task ImportFileAsync()
    {
        // A whitespace-only path counts as missing, and this return leaves IsImporting and the
        // progress values untouched.
        if (string.IsNullOrWhiteSpace(SelectedFilePath))
        {
            ImportStatus = "Please select a file first";
            return;
        }

        IsImporting = true;
        ImportProgress = 0;
        ImportStatus = "Analyzing file...";

        try
        {
            // Simulate import process
            for (int i = 0; i <= 100; i += 10)
            {
                // i takes 0, 10, …, 100, which is eleven passes of 200 ms each, about 2.2 s. For
                // example, i = 30 falls in the second band and shows "Importing accounts...".
                ImportProgress = i;
                if (i <= 20) ImportStatus = $"Analyzing file...";
                else if (i <= 50) ImportStatus = $"Importing accounts...";
                else if (i <= 80) ImportStatus = $"Importing transactions...";
                else ImportStatus = $"Finishing up...";
                
                await Task.Delay(200);
            }

            ImportCompleted = true;
            ImportedAccountCount = 5; // Simulated
            ImportedTransactionCount = 150; // Simulated
            ImportStatus = $"Imported {ImportedAccountCount} accounts and {ImportedTransactionCount} transactions";
        }
        catch (System.Exception ex)
        {
            ImportStatus = $"Import failed: {ex.Message}";
        }
        finally
        {
            // Runs on success and failure alike. ImportCompleted is set only on success.
            IsImporting = false;
        }
    }

    public Task SaveStateAsync()
    {
        // SelectedQuickBooksType and the import counts are not saved.
        _state.ImportSource = SelectedSource;
        _state.ImportFilePath = SelectedFilePath;
        return Task.CompletedTask;
    }
}

public class BrowseFileEventArgs : System.EventArgs
{
    public string Title { get; }
    public string[] FileFilters { get; }

    public BrowseFileEventArgs(string title, string[] fileFilters)
    {
        Title = title;
        FileFilters = fileFilters;
    }
}
