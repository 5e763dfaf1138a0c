/*
 * Builds a credit card summary report from the current non-archived accounts whose type is credit
 * card or line of credit. Each matching account is fetched again by id so its type-specific JSON
 * can supply limit, APR, payment and reward details. The resulting rows fill CreditAccounts, and
 * the totals are computed from that collection. Sorting and PDF export also read CreditAccounts,
 * so they only reflect data after LoadReportDataAsync has filled it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Domain.Accounts.TypeData;
using System.Text.Json;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class CreditCardSummaryReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Matching ignores case, but FormatAccountType compares exactly, so a type spelled
    /// "creditcard" is included yet shown unformatted.
    /// </summary>
    private static readonly HashSet<string> CreditTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "CreditCard", "LineOfCredit"
    };

    [ObservableProperty] private decimal _totalBalance;
    [ObservableProperty] private decimal _totalCreditLimit;
    [ObservableProperty] private decimal _overallUtilization;
    [ObservableProperty] private decimal _totalMinPayment;
    [ObservableProperty] private decimal _totalAnnualFees;
    [ObservableProperty] private decimal _totalAvailableCredit;

    public ObservableCollection<CreditAccountRowViewModel> CreditAccounts { get; } = [];

    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    public CreditCardSummaryReportViewModel(IMediator mediator, INavigationService? navigationService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, cacheInvalidationService: cacheInvalidationService)
    {
        ReportTitle = "Credit Card Summary";
    }

    protected override async Task LoadReportDataAsync()
    {
        // Archived accounts are left out of every total.
        var accounts = await Mediator.Send(new GetAllAccountsQuery(IncludeArchived: false));

        var creditAccounts = accounts.Where(a => CreditTypes.Contains(a.AccountType)).ToList();

        // Clearing first keeps a reload from duplicating rows.
        CreditAccounts.Clear();
        foreach (var a in creditAccounts)
        {
            // One extra query per credit account; the type-specific JSON is read only from this
            // by-id result.
            var account = await Mediator.Send(new GetAccountByIdQuery(a.Id));
            CreditAccountData? typeData = null;
            var json = account?.TypeSpecificDataJson;
            if (json is not null && !string.IsNullOrWhiteSpace(json))
            {
                // If the JSON cannot be parsed, typeData stays null and the row falls back to
                // zeros and nulls instead of aborting the report.
                try
                {
                    typeData = JsonSerializer.Deserialize<CreditAccountData>(json,
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                catch { }
            }

            // The sign is dropped so the balance reads as an amount owed, e.g. -450 becomes 450.
            var balance = Math.Abs(a.CurrentBalance);
            // An account with no stored limit counts as 0, which adds its balance but nothing to
            // the total limit.
            var creditLimit = typeData?.CreditLimit ?? 0;

            CreditAccounts.Add(new CreditAccountRowViewModel
            {
                Name = a.Name,
                AccountType = FormatAccountType(a.AccountType),
                Balance = balance,
                CreditLimit = creditLimit,
                Apr = typeData?.Apr ?? 0,
                MinPayment = typeData?.MinPayment ?? 0,
                AnnualFee = typeData?.AnnualFee ?? 0,
                RewardsProgram = typeData?.RewardsProgram,
                RewardRate = typeData?.RewardRate ?? 0,
                CardNetwork = typeData?.CardNetwork,
                StatementClosingDay = typeData?.StatementClosingDay,
                PaymentDueDay = typeData?.PaymentDueDay
            });
        }

        TotalBalance = CreditAccounts.Sum(a => a.Balance);
        TotalCreditLimit = CreditAccounts.Sum(a => a.CreditLimit);
        // For example, a balance of 1500 against a limit of 5000 gives 30.0; a total limit of 0
        // yields 0 and avoids dividing by zero.
        OverallUtilization = TotalCreditLimit > 0 ? Math.Round(TotalBalance / TotalCreditLimit * 100, 1) : 0;
        TotalMinPayment = CreditAccounts.Sum(a => a.MinPayment);
        TotalAnnualFees = CreditAccounts.Sum(a => a.AnnualFee);
        // This goes negative when balances exceed limits, such as when accounts without limit data
        // still carry a balance.
        TotalAvailableCredit = TotalCreditLimit - TotalBalance;

        HasData = CreditAccounts.Count > 0;
        // The message is set only when empty, so the view can show it in place of the table.
        if (!HasData) NoDataMessage = "No credit card accounts found. Add a credit card or line of credit to see your credit summary.";
    }

    protected override void ApplyCurrentSort()
    {
        // Column keys map to row values, and unknown keys give null; the final delegate orders by
        // Name, the same ordering RestoreDefaultSort passes.
        SortCollection(CreditAccounts, SortColumn, SortAscending, (item, col) => col switch
        {
            "Name" => item.Name,
            "Balance" => item.Balance,
            "CreditLimit" => item.CreditLimit,
            "Apr" => item.Apr,
            "Utilization" => item.Utilization,
            "MinPayment" => item.MinPayment,
            "AnnualFee" => item.AnnualFee,
            "RewardsProgram" => item.RewardsProgram,
            _ => null
        }, items => items.OrderBy(x => x.Name));
    }
    /// <summary>
    /// With no column and a selector that returns null for every row, only the Name ordering
    /// applies.
    /// </summary>
    protected override void RestoreDefaultSort() => SortCollection(CreditAccounts, null, true, (_, _) => null, items => items.OrderBy(x => x.Name));

    protected override byte[] GeneratePdfBytes()
    {
        // Card rows in the PDF carry fewer fields than the screen rows; type, rewards, network and
        // statement and due days are not exported.
        var data = new CreditCardSummaryReportData
        {
            Title = ReportTitle,
            TotalBalance = TotalBalance,
            TotalCreditLimit = TotalCreditLimit,
            TotalAvailableCredit = TotalAvailableCredit,
            OverallUtilization = OverallUtilization,
            TotalMinPayment = TotalMinPayment,
            TotalAnnualFees = TotalAnnualFees,
            Cards = CreditAccounts
                .Select(c => new CreditCardItemData
                {
                    Name = c.Name,
                    Balance = c.Balance,
                    CreditLimit = c.CreditLimit,
                    Utilization = c.Utilization,
                    Apr = c.Apr,
                    MinPayment = c.MinPayment,
                    AnnualFee = c.AnnualFee
                })
                .ToList()
        };
        var document = new CreditCardSummaryReportDocument(data, ReportCompanyName);
        return document.GeneratePdf();
    }

    protected override void UpdateReportSubtitle() =>
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";

    /// <summary>
    /// Types other than the two credit types are returned unchanged.
    /// </summary>
    private static string FormatAccountType(string type) => type switch
    {
        "CreditCard" => "Credit Card",
        "LineOfCredit" => "Line of Credit",
        _ => type
    };
}
