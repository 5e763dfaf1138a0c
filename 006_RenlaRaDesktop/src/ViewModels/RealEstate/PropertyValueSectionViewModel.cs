/*
 * Backs a real-estate account's value section. LoadAsync fills the latest valuation figures, its
 * sources and the full history through mediator queries, then derives appreciation against the
 * purchase price. The commands add, edit, delete or AI-refresh valuations and rerun LoadAsync
 * after a reported success, so the displayed data is re-read from storage rather than patched
 * locally. The PDF export and print preview build one report from the fields stored by
 * SetPropertyDetails plus the currently displayed figures. Call SetPropertyDetails and LoadAsync
 * first, or the report carries empty text and zero values.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.RealEstate.Commands.DeletePropertyValuation;
using RenlaRa.Application.RealEstate.Commands.RefreshPropertyValuation;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Application.RealEstate.Queries.GetLatestValuation;
using RenlaRa.Application.RealEstate.Queries.GetPropertyValuations;
using RenlaRa.Application.RealEstate.Services;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Desktop.Views.RealEstate;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace RenlaRa.Desktop.ViewModels.RealEstate;

public partial class PropertyValueSectionViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly IPropertyValuationService _valuationService;
    private readonly Guid _accountId;
    private readonly decimal? _purchasePrice;
    /// <summary>
    /// Readonly and set once, so HasAddress, ShowAddressGuidance and CanRefreshWithAi cannot change
    /// for this instance.
    /// </summary>
    private readonly bool _hasAddress;

    [ObservableProperty] private decimal _consensusValue;
    /// <summary>
    /// "Never" is the no-valuation placeholder, and LoadAsync restores it when no latest valuation
    /// exists.
    /// </summary>
    [ObservableProperty] private string _lastUpdated = "Never";
    [ObservableProperty] private decimal _purchasePriceDisplay;
    [ObservableProperty] private decimal _appreciation;
    [ObservableProperty] private decimal _appreciationPercent;
    [ObservableProperty] private bool _isAppreciationPositive;
    [ObservableProperty] private string _confidence = string.Empty;
    [ObservableProperty] private bool _hasValuation;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _isAiAvailable;
    /// <summary>
    /// Combines the fixed address flag with IsAiAvailable, which the constructor copies from the
    /// service.
    /// </summary>
    public bool CanRefreshWithAi => _hasAddress && IsAiAvailable;

    /// <summary>Whether a property address has been entered on the Account Details tab.</summary>
    public bool HasAddress => _hasAddress;

    /// <summary>Show address guidance when there is no property address.</summary>
    public bool ShowAddressGuidance => !_hasAddress;

    // Property details for PDF
    private string _accountName = string.Empty;
    private string _address = string.Empty;
    private string _city = string.Empty;
    private string _state = string.Empty;
    private string _zip = string.Empty;
    private string _propertyType = string.Empty;
    /// <summary>
    /// Nullable details stay null when unknown and pass through to the report as null.
    /// </summary>
    private int? _bedrooms;
    private decimal? _bathrooms;
    private int? _squareFeet;
    private int? _yearBuilt;
    private decimal? _lotSizeAcres;
    private DateOnly? _purchaseDate;

    /// <summary>
    /// Both collections are get-only and mutated in place with Clear and Add, so views bound to
    /// these instances see every reload.
    /// </summary>
    public ObservableCollection<ValuationSourceDto> Sources { get; } = [];
    public ObservableCollection<PropertyValuationDto> History { get; } = [];

    public PropertyValueSectionViewModel(IMediator mediator,
        IPropertyValuationService valuationService,
        Guid accountId, decimal? purchasePrice,
        bool hasAddress = true)
    {
        _mediator = mediator;
        _valuationService = valuationService;
        _accountId = accountId;
        _purchasePrice = purchasePrice;
        _hasAddress = hasAddress;
        // A missing price displays as 0, while _purchasePrice keeps null so UpdateAppreciation can
        // skip it.
        PurchasePriceDisplay = purchasePrice ?? 0;
        // This is a snapshot taken at construction; RefreshValueAsync asks the service again at
        // the moment of use.
        IsAiAvailable = valuationService.IsAvailable;
    }

    public async Task LoadAsync()
    {
        try
        {
            // A null result means the account has no valuation yet, which selects the reset branch
            // below.
            var latest = await _mediator.Send(new GetLatestValuationQuery(_accountId));

            if (latest is not null)
            {
                ConsensusValue = latest.ConsensusValue;
                // Formats as an abbreviated month name, an unpadded day and a four-digit year.
                LastUpdated = latest.ValuationDate.ToString("MMM d, yyyy");
                Confidence = latest.Confidence;
                HasValuation = true;

                // Sources is replaced here when a latest valuation exists; with none, the
                // sources and figures are reset in the else branch below.
                Sources.Clear();
                foreach (var s in latest.Sources)
                    Sources.Add(s);

                // Must follow the ConsensusValue assignment, because UpdateAppreciation reads it.
                UpdateAppreciation();
            }
            else
            {
                HasValuation = false;
                ConsensusValue = 0;
                LastUpdated = "Never";
                Confidence = string.Empty;
                Sources.Clear();
                Appreciation = 0;
                AppreciationPercent = 0;
                IsAppreciationPositive = false;
            }

            // History loads whether or not a latest valuation exists. If the first query throws,
            // this step is skipped and the old history stays shown.
            var history = await _mediator.Send(new GetPropertyValuationsQuery(_accountId));
            History.Clear();
            foreach (var h in history)
                History.Add(h);
        }
        catch (Exception ex)
        {
            // Failures from either query end up here, and any figures not yet reassigned keep
            // their previous values.
            HandleOperationError(ex, "load property valuation", true);
        }
    }

    [RelayCommand]
    private async Task AddManualValuationAsync()
    {
        var window = App.MainWindow;
        // Without a main window there is no dialog owner, so the command does nothing.
        if (window is null) return;

        var vm = new AddManualValuationDialogViewModel(_mediator, _accountId);
        var dialog = new AddManualValuationDialog { DataContext = vm };
        await dialog.ShowDialog(window);
        // Reloads only when the dialog reports a save; cancelling leaves the section untouched.
        if (vm.IsSaved)
            await LoadAsync();
    }

    [RelayCommand]
    private async Task EditValuationAsync(PropertyValuationDto valuation)
    {
        var window = App.MainWindow;
        if (window is null) return;

        // Maps stored method codes to the labels the dialog shows. For example, "Manual" becomes
        // "Manual Estimate", and any unknown code passes through unchanged.
        var methodLabel = valuation.Method switch
        {
            "TaxAssessment" => "Tax Assessment",
            "Manual" => "Manual Estimate",
            _ => valuation.Method
        };

        var vm = new AddManualValuationDialogViewModel(_mediator, _accountId,
            valuation.Id, valuation.ValuationDate, valuation.ConsensusValue,
            methodLabel, valuation.Notes);
        var dialog = new AddManualValuationDialog { DataContext = vm };
        await dialog.ShowDialog(window);
        if (vm.IsSaved)
            await LoadAsync();
    }

    [RelayCommand]
    private async Task DeleteValuationAsync(PropertyValuationDto valuation)
    {
        try
        {
            // The delete is sent with no confirmation step here. LoadAsync catches its own errors,
            // so this catch effectively covers the delete command.
            await _mediator.Send(new DeletePropertyValuationCommand(valuation.Id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Delete failed: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task RefreshValueAsync()
    {
        // Checks run in order, address first and then AI availability, so a missing address gets
        // the address hint even when no AI provider is configured.
        if (!_hasAddress)
        {
            StatusMessage = "Add a property address in the Account Details tab to enable AI valuations";
            return;
        }

        // Reads the service live rather than the cached IsAiAvailable.
        if (!_valuationService.IsAvailable)
        {
            StatusMessage = "Configure an AI provider in Settings to enable automatic valuations";
            return;
        }

        // Set before the first await and cleared in finally, so the flag drops on success, on an
        // empty result and on an exception.
        IsRefreshing = true;
        StatusMessage = "Looking up property value...";
        try
        {
            var id = await _mediator.Send(
                new RefreshPropertyValuationCommand(_accountId));

            // Guid.Empty from the command is treated as "no value determined", not as an error.
            if (id != Guid.Empty)
            {
                await LoadAsync();
                // Cleared only after the reload, so the lookup message stays visible until the new
                // figures are in place.
                StatusMessage = null;
            }
            else
            {
                StatusMessage = "Could not determine property value. Try again later.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Only stores report inputs; it raises no property notifications and does not affect the
    /// displayed figures.
    /// </summary>
    public void SetPropertyDetails(string accountName, string address, string city,
        string state, string zip, string propertyType, int? bedrooms,
        decimal? bathrooms, int? squareFeet, int? yearBuilt,
        decimal? lotSizeAcres, DateOnly? purchaseDate)
    {
        _accountName = accountName;
        _address = address;
        _city = city;
        _state = state;
        _zip = zip;
        _propertyType = propertyType;
        _bedrooms = bedrooms;
        _bathrooms = bathrooms;
        _squareFeet = squareFeet;
        _yearBuilt = yearBuilt;
        _lotSizeAcres = lotSizeAcres;
        _purchaseDate = purchaseDate;
    }

    private byte[] GeneratePdfBytes()
    {
        // Snapshots state at call time. PurchasePrice uses the display value, so a missing
        // purchase price appears as 0 in the report.
        var document = new PropertyValuationReportDocument(new()
        {
            AccountName = _accountName,
            Address = _address,
            City = _city,
            State = _state,
            Zip = _zip,
            PropertyType = _propertyType,
            Bedrooms = _bedrooms,
            Bathrooms = _bathrooms,
            SquareFeet = _squareFeet,
            YearBuilt = _yearBuilt,
            LotSizeAcres = _lotSizeAcres,
            ConsensusValue = ConsensusValue,
            LastUpdated = LastUpdated,
            PurchasePrice = PurchasePriceDisplay,
            PurchaseDate = _purchaseDate,
            Appreciation = Appreciation,
            AppreciationPercent = AppreciationPercent,
            Confidence = Confidence,
            Sources = Sources.Select(s => new ValuationSourceItem
            {
                SourceName = s.SourceName,
                EstimatedValue = s.EstimatedValue,
                RetrievedAt = s.RetrievedAt
            }).ToList(),
            History = History.Select(h => new ValuationHistoryItem
            {
                ValuationDate = h.ValuationDate,
                ConsensusValue = h.ConsensusValue,
                Method = h.Method,
                Confidence = h.Confidence,
                Notes = h.Notes
            }).ToList()
        });
        return document.GeneratePdf();
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        try
        {
            var data = GeneratePdfBytes();
            // Guards against an empty or null result before anything is written to disk.
            if (data is null || data.Length == 0)
            {
                StatusMessage = "PDF generation failed";
                return;
            }

            // Reports go under Documents/RenlaRa/Reports; CreateDirectory does nothing when the
            // folder already exists.
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            Directory.CreateDirectory(dir);

            // Uses local time to the second, producing names like
            // Property_Valuation_yyyyMMdd_HHmmss.pdf.
            var fileName = $"Property_Valuation_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(dir, fileName);
            await File.WriteAllBytesAsync(filePath, data);

            // UseShellExecute opens the file with the system's default PDF handler. If that
            // throws, the file has already been written and only the message reports failure.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            StatusMessage = $"Export failed: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task PrintReportAsync()
    {
        try
        {
            // Resolved on each call, and a null result means no print service is registered.
            var printService = App.GetService<IPrintService>();
            if (printService is null)
            {
                StatusMessage = "Print service not available";
                return;
            }

            var doc = new PrintableDocument
            {
                Title = "Property Valuation Report",
                DefaultOrientation = PageOrientation.Portrait,
                DefaultPaperSize = PaperSize.Letter,
                IncludePageNumbers = true,
                PdfGenerator = () => GeneratePdfBytes()
            };

            await printService.ShowPrintPreviewAsync(doc, App.MainWindow);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Print failed: {ex.Message}";
        }
    }

    private void UpdateAppreciation()
    {
        // Runs only with a positive purchase price and a positive consensus value; otherwise the
        // earlier Appreciation, AppreciationPercent and IsAppreciationPositive stay as they were;
        // LoadAsync resets them when no valuation exists.
        if (_purchasePrice.HasValue && _purchasePrice.Value > 0 && ConsensusValue > 0)
        {
            Appreciation = ConsensusValue - _purchasePrice.Value;
            // For example, with a purchase price of 200000 and a consensus value of 250000,
            // Appreciation is 50000 and the percent is 50000 / 200000 * 100 = 25.0. Math.Round on
            // a decimal rounds midpoints to even by default, so 12.25 becomes 12.2.
            AppreciationPercent = Math.Round(Appreciation / _purchasePrice.Value * 100, 1);
            // Zero appreciation counts as positive.
            IsAppreciationPositive = Appreciation >= 0;
        }
    }
}
