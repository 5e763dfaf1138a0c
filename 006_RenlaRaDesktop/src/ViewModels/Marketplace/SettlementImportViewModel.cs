/*
 * Drives a settlement import screen. The user picks an account and a file, and a parser matched to
 * the account's platform builds a preview of the totals. The import then sends a command and a
 * detail query through the mediator, and the detail fills the result summary. The preview needs
 * SelectedAccount set before browsing, which LoadAccountsAsync does by selecting the first
 * account. Navigation after the import is left to callbacks set by the host.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.Commands.ImportSettlement;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class SettlementImportViewModel : ViewModelBase
{
    private readonly ISender _mediator;
    private readonly IEnumerable<IMarketplaceSettlementParser> _parsers;

    [ObservableProperty] private MarketplaceAccountDto? _selectedAccount;
    [ObservableProperty] private string? _selectedFilePath;
    [ObservableProperty] private bool _hasPreview;
    [ObservableProperty] private int _previewLineCount;
    [ObservableProperty] private decimal _previewGrossSales;
    [ObservableProperty] private decimal _previewTotalFees;
    [ObservableProperty] private decimal _previewNetPayout;
    [ObservableProperty] private bool _isImportComplete;
    [ObservableProperty] private SettlementImportResultDto? _importResult;
    [ObservableProperty] private string? _parseError;

    public bool HasUnmappedLines => ImportResult?.UnmappedLines > 0;
    public int AutoMappedLines => ImportResult?.MappedLines ?? 0;
    /// <summary>
    /// Fees and refunds are subtracted by absolute value, so their stored sign doesn't matter:
    /// gross 100, fees -15 and refunds 5 give 100 - 15 - 5 = 80. With no result it is 0.
    /// </summary>
    public decimal NetEffect => (ImportResult?.GrossSales ?? 0) - Math.Abs(ImportResult?.TotalFees ?? 0) - Math.Abs(ImportResult?.TotalRefunds ?? 0);

    public Action? OnComplete { get; set; }
    public Action? OnCancel { get; set; }
    public Action? OnOpenReviewQueue { get; set; }
    public Action? OnViewInLedger { get; set; }

    public ObservableCollection<MarketplaceAccountDto> MarketplaceAccounts { get; } = new();

    public SettlementImportViewModel(
        ISender mediator,
        IEnumerable<IMarketplaceSettlementParser> parsers)
    {
        _mediator = mediator;
        _parsers = parsers;
    }

    public async Task LoadAccountsAsync()
    {
        var accounts = await _mediator.Send(new GetMarketplaceAccountsQuery());
        // Clearing first keeps repeated loads from duplicating entries.
        MarketplaceAccounts.Clear();
        foreach (var account in accounts)
        {
            MarketplaceAccounts.Add(account);
        }
        // An empty list leaves SelectedAccount as it was.
        if (MarketplaceAccounts.Count > 0)
        {
            SelectedAccount = MarketplaceAccounts[0];
        }
    }

    [RelayCommand]
    private async Task BrowseFileAsync()
    {
        try
        {
            var topLevel = GetTopLevel();
            // With no desktop main window, browsing ends silently and sets no error.
            if (topLevel == null) return;

            var storageProvider = topLevel.StorageProvider;
            var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select Settlement File",
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("Settlement Files")
                    {
                        Patterns = new[] { "*.tsv", "*.csv", "*.txt" }
                    },
                    FilePickerFileTypes.All
                },
                AllowMultiple = false
            });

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
        // Without an account there is no platform to pick a parser by. Returning here leaves any
        // earlier preview flags untouched.
        if (string.IsNullOrEmpty(SelectedFilePath) || SelectedAccount == null)
            return;

        // Resetting first keeps a failed parse from showing the previous file's preview.
        HasPreview = false;
        ParseError = null;

        try
        {
            // If several parsers share a platform, the first in enumeration order wins.
            var parser = _parsers.FirstOrDefault(p => p.Platform == SelectedAccount.Platform);
            if (parser == null)
            {
                ParseError = $"No parser available for {SelectedAccount.Platform}";
                return;
            }

            await using var stream = File.OpenRead(SelectedFilePath);

            if (!await parser.CanParseAsync(stream))
            {
                ParseError = "This file doesn't appear to be a valid settlement file for the selected platform.";
                return;
            }

            // CanParseAsync reads from the stream, so it is rewound to keep ParseAsync from
            // starting mid-file.
            stream.Position = 0;
            var result = await parser.ParseAsync(stream);

            PreviewLineCount = result.Lines.Count;
            // Positive amounts count as gross and negative ones as fees, kept negative. The net is
            // the sum of all lines: 50, 30 and -8 give gross 80, fees -8 and net 72. Zero amounts
            // add to the line count only.
            PreviewGrossSales = result.Lines.Where(l => l.Amount > 0).Sum(l => l.Amount);
            PreviewTotalFees = result.Lines.Where(l => l.Amount < 0).Sum(l => l.Amount);
            PreviewNetPayout = result.Lines.Sum(l => l.Amount);
            HasPreview = true;
        }
        catch (Exception ex)
        {
            ParseError = $"Failed to parse file: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        if (SelectedAccount == null || string.IsNullOrEmpty(SelectedFilePath))
            return;

        IsLoading = true;
        // Import errors go through SetError, while preview errors use ParseError.
        ClearError();

        try
        {
            // The file is opened again for the import. The stream stays open until the try block
            // ends, after the detail query.
            await using var fileStream = File.OpenRead(SelectedFilePath);

            var command = new ImportSettlementCommand(
                SelectedAccount.Id,
                fileStream,
                Path.GetFileName(SelectedFilePath));

            var settlementId = await _mediator.Send(command);

            var detailQuery = new GetSettlementDetailQuery(settlementId);
            var detail = await _mediator.Send(detailQuery);

            // A null detail makes every count and total zero while Success stays true. Mapped
            // lines are total minus unmapped: 40 lines with 3 unmapped give 37.
            ImportResult = new SettlementImportResultDto
            {
                Success = true,
                SettlementId = settlementId,
                TotalLines = detail?.Settlement.LineCount ?? 0,
                MappedLines = (detail?.Settlement.LineCount ?? 0) - (detail?.Settlement.UnmappedLineCount ?? 0),
                UnmappedLines = detail?.Settlement.UnmappedLineCount ?? 0,
                GrossSales = detail?.Settlement.GrossSales ?? 0,
                TotalFees = detail?.Settlement.TotalFees ?? 0,
                TotalRefunds = detail?.Settlement.TotalRefunds ?? 0,
                NetPayout = detail?.Settlement.NetPayout ?? 0
            };

            IsImportComplete = true;
        }
        catch (Exception ex)
        {
            SetError($"Import failed: {ex.Message}");
        }
        finally
        {
            // Runs on both success and failure, so the loading state never stays on.
            IsLoading = false;
        }
    }

    /// <summary>
    /// These commands only invoke host callbacks and do nothing when a callback is null.
    /// </summary>
    [RelayCommand]
    private void Done() => OnComplete?.Invoke();

    [RelayCommand]
    private void OpenReviewQueue() => OnOpenReviewQueue?.Invoke();

    [RelayCommand]
    private void ViewInLedger() => OnViewInLedger?.Invoke();

    [RelayCommand]
    private void Cancel() => OnCancel?.Invoke();

    private static TopLevel? GetTopLevel()
    {
        // Only the classic desktop lifetime supplies a main window to host the picker.
        return Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.MainWindow
            : null;
    }

    /// <summary>
    /// The computed properties read ImportResult but raise no notifications of their own, so they
    /// are raised here.
    /// </summary>
    partial void OnImportResultChanged(SettlementImportResultDto? value)
    {
        OnPropertyChanged(nameof(HasUnmappedLines));
        OnPropertyChanged(nameof(AutoMappedLines));
        OnPropertyChanged(nameof(NetEffect));
    }
}
