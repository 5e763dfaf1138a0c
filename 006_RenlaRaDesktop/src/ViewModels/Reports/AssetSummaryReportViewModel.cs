/*
 * Builds a point-in-time summary of real estate, vehicle and other asset accounts, with their
 * value, cost, gain and linked debt. LoadReportDataAsync fetches every account and keeps the three
 * asset types. For each asset it fetches the full account and reads its type-specific JSON. For
 * real estate and vehicles it also fetches the linked loan. It then fills Assets and derives the
 * totals and per-type flags from those rows. GeneratePdfBytes and the sort overrides work only on
 * the rows and totals already loaded.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// ViewModel for the Property &amp; Asset Summary report (RealEstate, Vehicle, OtherAsset accounts).
/// Shows assets with purchase price, estimated value, gain/loss, and linked debt.
/// </summary>
public partial class AssetSummaryReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Lets JSON property names match the RealEstateData and VehicleData properties regardless of
    /// letter case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// The filter ignores case, but the switch in LoadReportDataAsync and the Has* flags compare
    /// exactly. A type spelled "realestate" is therefore listed, but it takes the CurrentBalance
    /// fallback and sets no flag.
    /// </summary>
    private static readonly HashSet<string> AssetTypes =
        new(StringComparer.OrdinalIgnoreCase) { "RealEstate", "Vehicle", "OtherAsset" };

    [ObservableProperty]
    private decimal _totalAssetValue;

    [ObservableProperty]
    private decimal _totalPurchaseCost;

    [ObservableProperty]
    private decimal _totalGainLoss;

    [ObservableProperty]
    private decimal _totalLinkedDebt;

    [ObservableProperty]
    private decimal _totalNetEquity;

    [ObservableProperty]
    private bool _hasRealEstate;

    [ObservableProperty]
    private bool _hasVehicles;

    [ObservableProperty]
    private bool _hasOtherAssets;

    /// <summary>
    /// LoadReportDataAsync never reads a date range, business type or tag, so these filters are
    /// hidden.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    /// <summary>
    /// All asset rows. Bound to the DataGrid.
    /// </summary>
    public ObservableCollection<AssetRowViewModel> Assets { get; } = [];

    public AssetSummaryReportViewModel(
        IMediator mediator,
        RenlaRa.Desktop.Services.INavigationService? navigationService = null,
        RenlaRa.Desktop.Services.ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, null, cacheInvalidationService)
    {
        ReportTitle = "Property & Asset Summary";
    }

    protected override async Task LoadReportDataAsync()
    {
        var allAccounts = await Mediator.Send(new GetAllAccountsQuery(false, false));

        // Real estate + vehicle + other assets
        var assetAccounts = allAccounts
            .Where(a => AssetTypes.Contains(a.AccountType))
            .ToList();

        // Clearing first means a reload replaces the rows instead of appending duplicates.
        Assets.Clear();

        // Each asset costs one awaited GetById query, plus one more when it has a linked loan.
        // These run one after another, so load time grows with the asset count.
        foreach (var account in assetAccounts)
        {
            // GetAllAccounts returns a lightweight DTO without TypeSpecificDataJson.
            // Use GetById to retrieve the full DTO with typed data.
            var fullAccount = await Mediator.Send(new GetAccountByIdQuery(account.Id));

            var row = new AssetRowViewModel
            {
                Name = account.Name,
                AssetType = FormatAccountType(account.AccountType),
                RawAccountType = account.AccountType
            };

            var json = fullAccount?.TypeSpecificDataJson;
            if (json is not null && !string.IsNullOrWhiteSpace(json))
            {
                // Any exception in this block sets EstimatedValue to the balance. That includes
                // bad JSON and a failing loan query. Fields already set before the failure stay on
                // the row, such as PurchasePrice and Address.
                try
                {
                    switch (account.AccountType)
                    {
                        case "RealEstate":
                            var realEstate = JsonSerializer.Deserialize<RealEstateData>(json, JsonOptions);
                            if (realEstate is not null)
                            {
                                // A missing purchase price counts as 0. An asset worth 300000 with
                                // no price therefore adds the full 300000 to TotalGainLoss.
                                row.PurchasePrice = realEstate.PurchasePrice ?? 0m;
                                row.EstimatedValue = realEstate.EstimatedValue;
                                row.Address = FormatAddress(realEstate);
                                row.PropertyType = FormatPropertyType(realEstate.PropertyType);

                                if (realEstate.LinkedMortgageAccountId.HasValue)
                                {
                                    var loan = await Mediator.Send(new GetAccountByIdQuery(
                                        realEstate.LinkedMortgageAccountId.Value));
                                    if (loan is not null)
                                    {
                                        row.LinkedLoanName = loan.Name;
                                        // The absolute value counts a loan balance as positive
                                        // debt whatever its sign. A balance of -150000 becomes
                                        // 150000.
                                        row.LinkedLoanBalance = Math.Abs(loan.CurrentBalance);
                                    }
                                }
                            }
                            break;

                        case "Vehicle":
                            var vehicle = JsonSerializer.Deserialize<VehicleData>(json, JsonOptions);
                            if (vehicle is not null)
                            {
                                row.PurchasePrice = vehicle.PurchasePrice ?? 0m;
                                row.EstimatedValue = vehicle.EstimatedValue;
                                row.MakeModelYear = FormatVehicle(vehicle);
                                row.CurrentMileage = vehicle.CurrentMileage;

                                if (vehicle.LinkedLoanAccountId.HasValue)
                                {
                                    var loan = await Mediator.Send(new GetAccountByIdQuery(
                                        vehicle.LinkedLoanAccountId.Value));
                                    if (loan is not null)
                                    {
                                        row.LinkedLoanName = loan.Name;
                                        row.LinkedLoanBalance = Math.Abs(loan.CurrentBalance);
                                    }
                                }
                            }
                            break;

                        default:
                            // Other assets carry no typed value data, so their ledger balance
                            // stands in as the estimated value.
                            row.EstimatedValue = account.CurrentBalance;
                            break;
                    }
                }
                catch
                {
                    row.EstimatedValue = account.CurrentBalance;
                }
            }
            else
            {
                // Accounts with no type-specific JSON still appear, valued at their balance with a
                // purchase price of 0.
                row.EstimatedValue = account.CurrentBalance;
            }

            Assets.Add(row);
        }

        // Totals
        TotalAssetValue = Assets.Sum(a => a.EstimatedValue);
        // Example with two rows: values 300000 and 20000, prices 250000 and 25000, debts 150000
        // and 0. This gives TotalGainLoss 45000, TotalLinkedDebt 150000 and TotalNetEquity 170000.
        TotalPurchaseCost = Assets.Sum(a => a.PurchasePrice);
        TotalGainLoss = TotalAssetValue - TotalPurchaseCost;
        TotalLinkedDebt = Assets.Sum(a => a.LinkedLoanBalance);
        TotalNetEquity = TotalAssetValue - TotalLinkedDebt;

        // These comparisons are case-sensitive, unlike the AssetTypes filter.
        HasRealEstate = Assets.Any(a => a.RawAccountType == "RealEstate");
        HasVehicles = Assets.Any(a => a.RawAccountType == "Vehicle");
        HasOtherAssets = Assets.Any(a => a.RawAccountType == "OtherAsset");

        // With no rows, NoDataMessage explains how to get data instead of showing empty totals.
        HasData = Assets.Count > 0;
        if (!HasData)
            NoDataMessage = "No asset accounts found. Add a real estate, vehicle, or other asset account to see your asset summary.";
    }

    // ==================== Formatting Helpers ====================

    private static string FormatAccountType(string type) => type switch
    {
        "RealEstate" => "Real Estate",
        "Vehicle" => "Vehicle",
        "OtherAsset" => "Other Asset",
        _ => type
    };

    /// <summary>
    /// Unknown names pass through unchanged. A null type also passes through as null, despite the
    /// null-forgiving operator.
    /// </summary>
    private static string FormatPropertyType(string? type) => type switch
    {
        "SingleFamily" => "Single Family",
        "Condo" => "Condo",
        "Townhouse" => "Townhouse",
        "MultiFamily" => "Multi-Family",
        "Land" => "Land",
        "Commercial" => "Commercial",
        _ => type!
    };

    /// <summary>
    /// Blank parts are skipped, so the separators never double up. Only City and State present
    /// gives "City, State". Nothing present gives an empty string.
    /// </summary>
    private static string FormatAddress(RealEstateData data)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(data.Address)) parts.Add(data.Address);
        if (!string.IsNullOrWhiteSpace(data.City)) parts.Add(data.City);
        if (!string.IsNullOrWhiteSpace(data.State)) parts.Add(data.State);
        return parts.Count > 0 ? string.Join(", ", parts) : string.Empty;
    }

    private static string FormatVehicle(VehicleData data)
    {
        var parts = new List<string>();
        // A year of 0 or less counts as unset. Year 2020 with a blank Make and Model "X" yields
        // "2020 X".
        if (data.Year > 0) parts.Add(data.Year.ToString());
        if (!string.IsNullOrWhiteSpace(data.Make)) parts.Add(data.Make);
        if (!string.IsNullOrWhiteSpace(data.Model)) parts.Add(data.Model);
        return parts.Count > 0 ? string.Join(" ", parts) : string.Empty;
    }

    // ==================== PDF Generation ====================

    protected override byte[] GeneratePdfBytes()
    {
        // Copies the loaded rows and totals into a plain data object for the PDF document. The PDF
        // therefore reflects the current sort order of Assets.
        var documentData = new AssetSummaryReportData
        {
            Title = ReportTitle,
            TotalAssetValue = TotalAssetValue,
            TotalPurchaseCost = TotalPurchaseCost,
            TotalGainLoss = TotalGainLoss,
            TotalLinkedDebt = TotalLinkedDebt,
            TotalNetEquity = TotalNetEquity,
            Assets = Assets.Select(a => new AssetItemData
            {
                Name = a.Name,
                AssetType = a.AssetType,
                PurchasePrice = a.PurchasePrice,
                EstimatedValue = a.EstimatedValue,
                GainLoss = a.GainLoss,
                GainLossPercent = a.GainLossPercent,
                LinkedDebt = a.LinkedLoanBalance,
                NetEquity = a.NetEquity
            }).ToList()
        };

        // ReportCompanyName comes from the base class and is passed to the document alongside the
        // data.
        var document = new AssetSummaryReportDocument(documentData, ReportCompanyName);
        return document.GeneratePdf();
    }

    protected override void UpdateReportSubtitle()
    {
        // The subtitle uses today's local date, since values are current balances and estimates
        // rather than a historical range.
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";
    }

    protected override void ApplyCurrentSort()
    {
        // Maps a column name to a comparable key per row. Columns not listed map to null. The last
        // delegate orders rows by Name.
        SortCollection(Assets, SortColumn, SortAscending,
            (a, col) => col switch
            {
                "Name" => (IComparable)a.Name,
                "Address" => (IComparable)a.Address,
                "PurchasePrice" => a.PurchasePrice,
                "EstimatedValue" => a.EstimatedValue,
                "GainLoss" => a.GainLoss,
                "LinkedLoanBalance" => a.LinkedLoanBalance,
                "NetEquity" => a.NetEquity,
                _ => null!
            },
            items => items.OrderBy(x => x.Name));
    }

    protected override void RestoreDefaultSort()
    {
        // Passes no column and a null key selector, so only the by-Name ordering applies.
        SortCollection(Assets, null, true, (_, _) => null!, items => items.OrderBy(x => x.Name));
    }
}
