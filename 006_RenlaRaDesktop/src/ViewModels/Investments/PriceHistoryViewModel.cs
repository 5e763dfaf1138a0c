/*
 * Drives a page that lists, charts, fetches, imports and deletes daily price records for one
 * chosen security, sending every read and write through MediatR queries and commands. Navigating
 * to the page loads the active securities. Choosing one clears the old data, queries its whole
 * history, then fills the date filter from the earliest record to yesterday. Each successful load
 * fills Records newest first, sets the summary figures and rebuilds the chart from the same
 * records sorted oldest first. Fetch, CSV import and delete each report through StatusMessage or
 * the error state and then reload, and crypto securities also get a provider choice that depends
 * on whether a CryptoCompare API key is configured.
 */
namespace RenlaRa.Desktop.ViewModels.Investments;

using System.Collections.ObjectModel;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;

using MediatR;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.Investments.Commands.DeletePriceHistory;
using RenlaRa.Application.Investments.Commands.FetchHistoricalPrices;
using RenlaRa.Application.Investments.Commands.ImportPriceHistoryCsv;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;
using RenlaRa.Application.Investments.Queries.GetPriceHistory;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Investments;

using SkiaSharp;

/// <summary>
/// ViewModel for the price history management page.
/// </summary>
public partial class PriceHistoryViewModel : ViewModelBase, INavigationAware
{
    /// <summary>
    /// Every load, fetch, import and delete goes through this mediator; the view model does no data
    /// access of its own.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Read only when the provider list is refreshed, to see whether a CryptoCompare API key is
    /// set.
    /// </summary>
    private readonly IMarketDataSettingsProvider _settingsProvider;

    /// <summary>
    /// Hex colour strings parsed with SKColor.Parse each time a series is built: one for the
    /// close-price line, and one each for rising and falling candles.
    /// </summary>
    private const string LineColor = "#3B82F6";
    private const string CandleUpColor = "#10B981";
    private const string CandleDownColor = "#EF4444";

    [ObservableProperty]
    private SecurityDto? selectedSecurity;

    [ObservableProperty]
    private DateTime? filterFromDate;

    [ObservableProperty]
    private DateTime? filterToDate;

    [ObservableProperty]
    private bool showCandlestick;

    /// <summary>
    /// Set during both a provider fetch and a CSV import, so one flag covers both long-running
    /// actions.
    /// </summary>
    [ObservableProperty]
    private bool isFetching;

    [ObservableProperty]
    private string? statusMessage;

    [ObservableProperty]
    private bool isDeleteConfirmOpen;

    /// <summary>
    /// Filled from the query's stats when they are present, otherwise from the number of loaded
    /// records.
    /// </summary>
    [ObservableProperty]
    private int recordCount;

    [ObservableProperty]
    private string dateRange = string.Empty;

    [ObservableProperty]
    private decimal? latestPrice;

    [ObservableProperty]
    private string? selectedProviderName;

    /// <summary>
    /// Gets or sets the top-level window for file dialogs.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Gets the list of available securities.
    /// </summary>
    public ObservableCollection<SecurityDto> Securities { get; } = [];

    /// <summary>
    /// Gets the price history records for the selected security.
    /// </summary>
    public ObservableCollection<PriceHistoryDto> Records { get; } = [];

    /// <summary>
    /// Gets the chart series.
    /// </summary>
    public ObservableCollection<ISeries> ChartSeries { get; } = [];

    /// <summary>
    /// Gets the chart X axes.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = [new Axis()];

    /// <summary>
    /// Gets the chart Y axes.
    /// </summary>
    public ObservableCollection<Axis> YAxes { get; } = [new Axis()];

    /// <summary>
    /// Gets the available data providers.
    /// </summary>
    public ObservableCollection<string> AvailableProviders { get; } = [];

    /// <summary>
    /// Gets the currently selected provider enum value.
    /// </summary>
    public CryptoHistoricalProvider SelectedProvider =>
        Enum.TryParse<CryptoHistoricalProvider>(this.SelectedProviderName, out var provider)
            ? provider
            : default;

    /// <summary>
    /// Gets whether the selected security is a crypto security.
    /// </summary>
    public bool ShowProviderDropdown =>
        this.SelectedSecurity is not null &&
        this.SelectedSecurity.Type == SecurityType.Crypto;

    /// <summary>
    /// Gets whether there are any records loaded.
    /// </summary>
    public bool HasRecords => this.Records.Count > 0;

    /// <summary>
    /// Gets whether the empty state should be shown.
    /// </summary>
    public bool ShowEmptyState => !this.HasRecords && !this.IsLoading && this.SelectedSecurity is not null;

    /// <summary>
    /// Gets whether a security is selected.
    /// </summary>
    public bool HasSelectedSecurity => this.SelectedSecurity is not null;

    public PriceHistoryViewModel(
        IMediator mediator,
        IMarketDataSettingsProvider settingsProvider,
        ILogger<PriceHistoryViewModel>? logger = null)
    {
        this._mediator = mediator;
        this._settingsProvider = settingsProvider;
        // The logger is optional; every logging call uses a null-conditional, so the view model
        // works without one.
        this.Logger = logger;

        // Default to yesterday
        this.FilterToDate = DateTime.Today.AddDays(-1);
        // Replaces the placeholder Y axis created by the property initializer.
        this.InitializeAxes();
    }

    /// <inheritdoc />
    public void OnNavigatedTo(object? parameter)
    {
        // Started without awaiting so navigation returns at once; the method catches its own
        // exceptions and reports them through the error state.
        _ = this.LoadSecuritiesAsync();
        // Rebuilds the provider list for the current selection, which also picks up a
        // CryptoCompare key added since the last visit.
        this.RefreshAvailableProviders();
    }

    /// <inheritdoc />
    public void OnNavigatedFrom()
    {
        // No action needed - data is refreshed on next navigation
    }

    private void InitializeAxes()
    {
        // Prices on the Y axis are formatted as currency with two decimals in the current culture,
        // and the axis never starts below zero.
        this.YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C2"),
            MinLimit = 0,
        };
    }

    private async Task LoadSecuritiesAsync()
    {
        try
        {
            // Only active securities are offered, and they are sorted by symbol before being
            // shown.
            var query = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await this._mediator.Send(query);

            // Clearing before adding keeps repeated navigations from duplicating entries.
            this.Securities.Clear();
            foreach (var security in securities.OrderBy(s => s.Symbol))
            {
                this.Securities.Add(security);
            }
        }
        catch (Exception ex)
        {
            this.Logger?.LogError(ex, "Failed to load securities");
            this.SetError($"Failed to load securities: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs when a new security is chosen. It loads the full history first and then derives the
    /// filter dates from what came back, so the filter shows the real span of stored data.
    /// </summary>
    private async Task LoadPriceHistoryForNewSecurityAsync()
    {
        // Drop the previous security's data so it is never shown as this one's
        this.Records.Clear();
        this.ChartSeries.Clear();
        // A fresh empty axis drops the previous security's date labels.
        this.XAxes[0] = new Axis();
        this.UpdateStats();

        // Always reset both dates so the query is truly unbounded
        this.FilterFromDate = null;
        this.FilterToDate = null;

        await this.LoadPriceHistoryAsync();

        // Example: if the earliest stored record is 2019-03-04, From becomes that day and To
        // becomes yesterday; these dates only shape later filtered loads, not the load just done.
        if (this.Records.Count > 0)
        {
            var earliest = this.Records.MinBy(r => r.PriceDate);
            this.FilterFromDate = earliest?.PriceDate;
        }
        else
        {
            // No data at all — default to 5 years back
            this.FilterFromDate = DateTime.Today.AddYears(-5);
        }

        // Always end at yesterday regardless of what data exists
        this.FilterToDate = DateTime.Today.AddDays(-1);
    }

    /// <summary>
    /// With no selection or a non-crypto security, the list stays empty, matching
    /// ShowProviderDropdown being false. For crypto, Binance is always offered and CryptoCompare
    /// only with a non-blank key, in which case CryptoCompare becomes the default choice.
    /// </summary>
    private void RefreshAvailableProviders()
    {
        this.AvailableProviders.Clear();

        if (this.SelectedSecurity is null || this.SelectedSecurity.Type != SecurityType.Crypto)
        {
            return;
        }

        var hasCryptoCompareKey = !string.IsNullOrWhiteSpace(this._settingsProvider.GetCryptoCompareApiKey());

        this.AvailableProviders.Add("Binance");
        if (hasCryptoCompareKey)
        {
            this.AvailableProviders.Add("CryptoCompare");
        }

        this.SelectedProviderName = hasCryptoCompareKey ? "CryptoCompare" : "Binance";
    }

    private async Task LoadPriceHistoryAsync()
    {
        if (this.SelectedSecurity is null)
        {
            return;
        }

        // The error is cleared up front so a stale message does not sit beside fresh data.
        this.IsLoading = true;
        this.ClearError();

        try
        {
            // Null From or To dates are passed through unchanged; after a new selection both are
            // null, so the query is unbounded.
            var query = new GetPriceHistoryQuery
            {
                SecurityId = new SecurityId(this.SelectedSecurity.Id),
                FromDate = this.FilterFromDate,
                ToDate = this.FilterToDate,
            };

            var result = await this._mediator.Send(query);

            // On failure the previously loaded records and chart are left as they were.
            if (!result.Success)
            {
                this.SetError(result.Error ?? "Failed to load price history");
                return;
            }

            this.Records.Clear();
            // Newest first, which UpdateStats relies on when it takes Records[0] as the latest
            // price.
            foreach (var record in result.Records.OrderByDescending(r => r.PriceDate))
            {
                this.Records.Add(record);
            }

            // Use stats for summary
            if (result.Stats is not null)
            {
                this.RecordCount = result.Stats.RecordCount;
                this.LatestPrice = result.Stats.LatestClosePrice;
                // DateRange is only filled when the stats carry both ends, e.g. "Mar 4, 2019 - Jun
                // 9, 2024"; otherwise it is empty.
                this.DateRange = result.Stats.EarliestDate.HasValue && result.Stats.LatestDate.HasValue
                    ? $"{result.Stats.EarliestDate.Value:MMM d, yyyy} - {result.Stats.LatestDate.Value:MMM d, yyyy}"
                    : string.Empty;
            }
            else
            {
                this.UpdateStats();
            }

            this.BuildChart();
        }
        catch (Exception ex)
        {
            this.Logger?.LogError(ex, "Failed to load price history for {SecurityId}", this.SelectedSecurity.Id);
            this.SetError($"Failed to load price history: {ex.Message}");
        }
        finally
        {
            this.IsLoading = false;
            // These computed flags depend on Records and the loading state, which raise no
            // notification for them, so they are refreshed here on every path, including failures.
            this.OnPropertyChanged(nameof(HasRecords));
            this.OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// Fallback summary computed from Records alone. It is also used to blank the figures when the
    /// selection is cleared.
    /// </summary>
    private void UpdateStats()
    {
        this.RecordCount = this.Records.Count;

        if (this.Records.Count > 0)
        {
            // Records is kept newest first, so index zero holds the most recent close.
            this.LatestPrice = this.Records[0].ClosePrice;
            var earliest = this.Records.MinBy(r => r.PriceDate);
            var latest = this.Records.MaxBy(r => r.PriceDate);
            if (earliest is not null && latest is not null)
            {
                this.DateRange = $"{earliest.PriceDate:MMM d, yyyy} - {latest.PriceDate:MMM d, yyyy}";
            }
        }
        else
        {
            this.LatestPrice = null;
            this.DateRange = string.Empty;
        }

        this.OnPropertyChanged(nameof(HasRecords));
        this.OnPropertyChanged(nameof(ShowEmptyState));
    }

    private void BuildChart()
    {
        this.ChartSeries.Clear();

        if (this.Records.Count == 0)
        {
            this.XAxes[0] = new Axis();
            return;
        }

        // The chart needs the records oldest first so points run left to right, while Records is
        // newest first for the table.
        var sortedRecords = this.Records.OrderBy(r => r.PriceDate).ToList();

        // Candles are drawn only if every record has an open price. A single missing open switches
        // the whole chart to the close line, even when candlestick mode is on.
        if (this.ShowCandlestick && sortedRecords.All(r => r.OpenPrice.HasValue))
        {
            this.BuildCandlestickChart(sortedRecords);
        }
        else
        {
            this.BuildLineChart(sortedRecords);
        }

        // Set X axis labels
        var labels = sortedRecords.Select(r => r.PriceDate.ToString("MMM yy")).ToList();

        // Show only some labels to avoid crowding
        var labelInterval = Math.Max(1, labels.Count / 12);
        // Example: 300 records give an interval of 300 / 12 = 25, so every 25th label is kept and
        // about 12 appear. Fewer than 24 records give 0 or 1, which is clamped to 1, so every
        // label shows. Blank strings keep each label aligned with its point.
        var displayLabels = new List<string>();
        for (var i = 0; i < labels.Count; i++)
        {
            displayLabels.Add(i % labelInterval == 0 ? labels[i] : string.Empty);
        }

        // Labels are index-based, one per data point, in the same order as the values in the
        // series built above.
        this.XAxes[0] = new Axis { Labels = displayLabels, LabelsRotation = 45 };
    }

    private void BuildLineChart(List<PriceHistoryDto> sortedRecords)
    {
        // Close prices are converted from decimal to double for the chart; GeometrySize 0 hides
        // point markers so only the line is drawn.
        var values = sortedRecords.Select(r => (double)r.ClosePrice).ToArray();
        this.ChartSeries.Add(new LineSeries<double>
        {
            Name = "Close Price",
            Values = values,
            Fill = null,
            Stroke = new SolidColorPaint(SKColor.Parse(LineColor)) { StrokeThickness = 2 },
            GeometrySize = 0,
            LineSmoothness = 0.3,
        });
    }

    private void BuildCandlestickChart(List<PriceHistoryDto> sortedRecords)
    {
        // FinancialPointI takes high, open, close, low in that order, which differs from the usual
        // OHLC order. Missing high or low values fall back to the close so each candle can still
        // be built.
        var values = sortedRecords.Select(r => new FinancialPointI(
            (double)(r.HighPrice ?? r.ClosePrice),    // High
            (double)(r.OpenPrice ?? r.ClosePrice),     // Open
            (double)(r.ClosePrice),                     // Close
            (double)(r.LowPrice ?? r.ClosePrice))       // Low
        ).ToArray();

        // The up paints are used for rising candles and the down paints for falling ones, each
        // with a 2-pixel outline.
        this.ChartSeries.Add(new CandlesticksSeries<FinancialPointI>
        {
            Name = "OHLC",
            Values = values,
            UpStroke = new SolidColorPaint(SKColor.Parse(CandleUpColor)) { StrokeThickness = 2 },
            UpFill = new SolidColorPaint(SKColor.Parse(CandleUpColor)),
            DownStroke = new SolidColorPaint(SKColor.Parse(CandleDownColor)) { StrokeThickness = 2 },
            DownFill = new SolidColorPaint(SKColor.Parse(CandleDownColor)),
        });
    }

    /// <summary>
    /// Reloads using the From and To dates currently set in the filter.
    /// </summary>
    [RelayCommand]
    private async Task ApplyFilterAsync()
    {
        await this.LoadPriceHistoryAsync();
    }

    [RelayCommand]
    private async Task FetchHistoryAsync()
    {
        if (this.SelectedSecurity is null)
        {
            return;
        }

        // StatusMessage shows progress here; it is replaced by the command's summary on success or
        // cleared on failure.
        this.IsFetching = true;
        this.StatusMessage = $"Fetching historical prices for {this.SelectedSecurity.Symbol}...";
        this.ClearError();

        try
        {
            // A crypto provider is only sent for crypto securities; for others it is null. If no
            // provider name parses, SelectedProvider falls back to the enum's default value.
            var command = new FetchHistoricalPricesCommand
            {
                SecurityId = new SecurityId(this.SelectedSecurity.Id),
                CryptoProvider = this.SelectedSecurity.Type == SecurityType.Crypto
                    ? this.SelectedProvider
                    : null,
            };

            var result = await this._mediator.Send(command);

            if (result.Success)
            {
                this.StatusMessage = result.Summary;
                // The reload keeps the current filter dates, so newly fetched prices outside them
                // stay hidden until the filter is widened.
                await this.LoadPriceHistoryAsync();
            }
            else
            {
                this.SetError(result.Error ?? "Fetch failed");
                this.StatusMessage = null;
            }
        }
        catch (Exception ex)
        {
            this.Logger?.LogError(ex, "Failed to fetch historical prices for {Symbol}", this.SelectedSecurity.Symbol);
            this.SetError($"Failed to fetch historical prices: {ex.Message}");
            this.StatusMessage = null;
        }
        finally
        {
            this.IsFetching = false;
        }
    }

    [RelayCommand]
    private async Task ImportCsvAsync()
    {
        if (this.SelectedSecurity is null)
        {
            return;
        }

        // File dialogs need the window's storage provider, so without TopLevel the command does
        // nothing.
        if (this.TopLevel is null)
        {
            return;
        }

        try
        {
            var storageProvider = this.TopLevel.StorageProvider;
            var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Import Price History CSV",
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType("CSV Files") { Patterns = ["*.csv"] },
                    new FilePickerFileType("All Files") { Patterns = ["*.*"] },
                ],
            });

            // A cancelled dialog returns no files and ends the command before any status or busy
            // state is set.
            if (files.Count == 0)
            {
                return;
            }

            this.IsFetching = true;
            this.StatusMessage = "Importing CSV...";
            this.ClearError();

            // The whole file is read into one string and handed to the import command, which does
            // the parsing.
            await using var stream = await files[0].OpenReadAsync();
            using var reader = new StreamReader(stream);
            var csvContent = await reader.ReadToEndAsync();

            var command = new ImportPriceHistoryCsvCommand
            {
                SecurityId = new SecurityId(this.SelectedSecurity.Id),
                CsvContent = csvContent,
            };

            var result = await this._mediator.Send(command);

            if (result.Success)
            {
                this.StatusMessage = result.Summary;
                await this.LoadPriceHistoryAsync();
            }
            else
            {
                this.SetError(result.Error ?? "Import failed");
                this.StatusMessage = null;
            }
        }
        catch (Exception ex)
        {
            this.Logger?.LogError(ex, "Failed to import CSV for {Symbol}", this.SelectedSecurity.Symbol);
            this.SetError($"Failed to import CSV: {ex.Message}");
            this.StatusMessage = null;
        }
        finally
        {
            this.IsFetching = false;
        }
    }

    [RelayCommand]
    private void ShowDeleteConfirm()
    {
        // The dialog only opens when there is something to delete.
        if (this.SelectedSecurity is null || this.Records.Count == 0)
        {
            return;
        }

        this.IsDeleteConfirmOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (this.SelectedSecurity is null)
        {
            return;
        }

        // The dialog closes before the delete runs, and the reload afterwards shows the emptied
        // list.
        this.IsDeleteConfirmOpen = false;
        this.IsLoading = true;
        this.ClearError();

        try
        {
            var command = new DeletePriceHistoryCommand { SecurityId = new SecurityId(this.SelectedSecurity.Id) };
            // The command carries only the security id, not the filter dates; the returned count
            // is shown as the status.
            var count = await this._mediator.Send(command);

            this.StatusMessage = $"Deleted {count} price record(s)";
            await this.LoadPriceHistoryAsync();
        }
        catch (Exception ex)
        {
            this.Logger?.LogError(ex, "Failed to delete price history for {Symbol}", this.SelectedSecurity.Symbol);
            this.SetError($"Failed to delete price history: {ex.Message}");
        }
        finally
        {
            this.IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        this.IsDeleteConfirmOpen = false;
    }

    /// <summary>
    /// The generated setter only announces SelectedSecurity itself, so the dependent computed
    /// properties are raised here. Providers are refreshed before the load so that a crypto
    /// security has a provider ready for a fetch.
    /// </summary>
    partial void OnSelectedSecurityChanged(SecurityDto? value)
    {
        this.OnPropertyChanged(nameof(HasSelectedSecurity));
        this.OnPropertyChanged(nameof(ShowEmptyState));
        this.OnPropertyChanged(nameof(this.ShowProviderDropdown));
        this.RefreshAvailableProviders();

        if (value is not null)
        {
            // Fire and forget; the load path catches its own exceptions.
            _ = this.LoadPriceHistoryForNewSecurityAsync();
        }
        else
        {
            // With no selection, the data is dropped and the summary blanked without querying.
            this.Records.Clear();
            this.ChartSeries.Clear();
            this.UpdateStats();
        }
    }

    /// <summary>
    /// Switching mode redraws from the loaded records without another query.
    /// </summary>
    partial void OnShowCandlestickChanged(bool value)
    {
        if (this.Records.Count > 0)
        {
            this.BuildChart();
        }
    }
}
