/*
 * A marketplace wizard step that lets the user pick a settlement file, checks and parses it with
 * the parser for the platform held in the shared wizard state, and shows counts and totals. The
 * constructor restores an earlier preview from that state. BrowseFileAsync picks the file and runs
 * ParsePreviewAsync. SaveStateAsync copies the results back into the state.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Marketplace.WizardSteps;

public partial class TestDriveStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MarketplaceWizardState _state;
    private readonly IEnumerable<IMarketplaceSettlementParser> _parsers;

    [ObservableProperty]
    private string? _selectedFilePath;

    [ObservableProperty]
    private bool _hasPreview;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private decimal _grossSales;

    [ObservableProperty]
    private decimal _totalFees;

    [ObservableProperty]
    private decimal _netPayout;

    [ObservableProperty]
    private string? _parseError;

    [ObservableProperty]
    private bool _allFeeTypesRecognized;

    public TestDriveStepViewModel(
        MarketplaceWizardState state,
        IEnumerable<IMarketplaceSettlementParser> parsers)
    {
        _state = state;
        _parsers = parsers;
        SelectedFilePath = state.TestFilePath;

        // Only a completed test drive restores totals, and missing stored values become 0.
        if (state.TestDriveCompleted)
        {
            HasPreview = true;
            TransactionCount = state.TestTransactionCount ?? 0;
            GrossSales = state.TestGrossSales ?? 0;
            TotalFees = state.TestTotalFees ?? 0;
            NetPayout = state.TestNetPayout ?? 0;
        }
    }

    [RelayCommand]
    private async Task BrowseFileAsync()
    {
        try
        {
            var topLevel = GetTopLevel();
            // Without a desktop main window the command returns and leaves ParseError unchanged.
            if (topLevel is null) return;

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select Settlement File",
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType("Settlement Files")
                    {
                        Patterns = ["*.tsv", "*.csv", "*.txt"]
                    },
                    FilePickerFileTypes.All
                ]
            });

            // A cancelled picker returns no files, so the earlier selection and preview stay.
            if (files.Count > 0)
            {
                SelectedFilePath = files[0].Path.LocalPath;
                await ParsePreviewAsync();
            }
        }
        catch (Exception ex)
        {
            ParseError = $"Failed to browse: {ex.Message}";
        }
    }

    private async Task ParsePreviewAsync()
    {
        if (string.IsNullOrEmpty(SelectedFilePath)) return;

        // Clearing the preview first means a failed parse leaves no stale totals, and
        // SaveStateAsync then records the test drive as not completed.
        HasPreview = false;
        ParseError = null;

        try
        {
            // Picks the first parser whose Platform matches, so later matches are ignored.
            var parser = _parsers.FirstOrDefault(p => p.Platform == _state.Platform);
            if (parser is null)
            {
                ParseError = $"No parser available for {_state.Platform}";
                return;
            }

            await using var stream = File.OpenRead(SelectedFilePath);

            var canParse = await parser.CanParseAsync(stream);
            if (!canParse)
            {
                ParseError = "This file doesn't appear to be a valid settlement file for the selected platform.";
                return;
            }

            // CanParseAsync may have read from the stream, so it is rewound before ParseAsync
            // starts.
            stream.Position = 0;
            var result = await parser.ParseAsync(stream);

            TransactionCount = result.Lines.Count;
            // Amounts 100, 50 and -15 give gross 150, fees -15 (kept negative) and net 135.
            GrossSales = result.Lines.Where(l => l.Amount > 0).Sum(l => l.Amount);
            TotalFees = result.Lines.Where(l => l.Amount < 0).Sum(l => l.Amount);
            NetPayout = result.Lines.Sum(l => l.Amount);

            AllFeeTypesRecognized = true;
            HasPreview = true;
        }
        catch (Exception ex)
        {
            // The previous step cleared HasPreview, so on an exception only the message is shown.
            ParseError = $"Failed to parse file: {ex.Message}";
        }
    }

    private static Avalonia.Controls.TopLevel? GetTopLevel()
    {
        // Under any other application lifetime there is no window to host the picker.
        if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            return desktop.MainWindow;
        }
        return null;
    }

    public Task SaveStateAsync()
    {
        _state.TestFilePath = SelectedFilePath;
        // HasPreview is the completion flag, so a failed or never-run parse saves as not
        // completed.
        _state.TestDriveCompleted = HasPreview;
        _state.TestTransactionCount = TransactionCount;
        _state.TestGrossSales = GrossSales;
        _state.TestTotalFees = TotalFees;
        _state.TestNetPayout = NetPayout;

        return Task.CompletedTask;
    }
}
