/*
 * Builds the loan summary report by sending a parameterless GetLoanSummaryQuery through the
 * mediator, copying each loan into a LoanSummaryRowViewModel in Loans, and copying the totals into
 * observable properties. Its overrides of ReportViewModelBase share Loans as their common state:
 * the load fills it, the two sort methods hand it to SortCollection, and GeneratePdfBytes reads it
 * in whatever order it currently holds to build the PDF rows. The totals for the PDF come from the
 * properties set during the load, so the load must run before a PDF is produced.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetLoanSummary;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class LoanSummaryReportViewModel : ReportViewModelBase
{
    [ObservableProperty]
    private decimal _totalOriginalAmount;

    [ObservableProperty]
    private decimal _totalCurrentBalance;

    [ObservableProperty]
    private decimal _totalMonthlyPayments;

    [ObservableProperty]
    private decimal _averageInterestRate;

    [ObservableProperty]
    private decimal _totalInterestEstimated;

    [ObservableProperty]
    private decimal _totalPaidDown;

    public ObservableCollection<LoanSummaryRowViewModel> Loans { get; } = [];

    /// <summary>
    /// The query takes no date, business type or tag arguments, so these filters are hidden.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    public LoanSummaryReportViewModel(IMediator mediator, INavigationService? navigationService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, null, cacheInvalidationService)
    {
        ReportTitle = "Loan Summary";
    }

    protected override async Task LoadReportDataAsync()
    {
        var summary = await Mediator.Send(new GetLoanSummaryQuery());

        // Clearing first means a reload replaces the rows instead of appending duplicates.
        Loans.Clear();
        foreach (var item in summary.Loans)
        {
            // Only AccountType is reformatted; every other field is copied unchanged from the
            // query result.
            Loans.Add(new LoanSummaryRowViewModel
            {
                AccountId = item.AccountId,
                Name = item.Name,
                AccountType = FormatAccountType(item.AccountType),
                OriginalAmount = item.OriginalAmount,
                CurrentBalance = item.CurrentBalance,
                InterestRate = item.InterestRate,
                InterestType = item.InterestType,
                PaymentAmount = item.PaymentAmount,
                PaymentFrequency = item.PaymentFrequency,
                TermMonths = item.TermMonths,
                RemainingPayments = item.RemainingPayments,
                TotalInterestEstimated = item.TotalInterestEstimated,
                PayoffProgress = item.PayoffProgress,
                MaturityDate = item.MaturityDate,
                LenderName = item.LenderName,
            });
        }

        TotalOriginalAmount = summary.TotalOriginalAmount;
        TotalCurrentBalance = summary.TotalCurrentBalance;
        TotalMonthlyPayments = summary.TotalMonthlyPayments;
        AverageInterestRate = summary.AverageInterestRate;
        TotalInterestEstimated = summary.TotalInterestEstimated;
        // Paid-down is derived here rather than read from the query, e.g. original 200,000 minus
        // balance 150,000 gives 50,000.
        TotalPaidDown = summary.TotalOriginalAmount - summary.TotalCurrentBalance;

        // HasData depends on the row count alone; the message is set only when no rows were loaded
        // and is otherwise left as it was.
        HasData = Loans.Count > 0;
        if (!HasData)
        {
            NoDataMessage = "No loan accounts found. Add a loan account to see your debt summary.";
        }
    }

    protected override void ApplyCurrentSort()
    {
        // Column names map to row values for sorting; any other name, such as AccountType or
        // LenderName, maps to null, and an ordering by Name is passed alongside.
        SortCollection(Loans, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Name" => item.Name,
                "OriginalAmount" => item.OriginalAmount,
                "CurrentBalance" => item.CurrentBalance,
                "InterestRate" => item.InterestRate,
                "PaymentAmount" => item.PaymentAmount,
                "TermMonths" => item.TermMonths,
                "RemainingPayments" => item.RemainingPayments,
                "PayoffProgress" => item.PayoffProgress,
                _ => null,
            },
            items => items.OrderBy(x => x.Name));
    }

    protected override void RestoreDefaultSort()
    {
        // Default sort passes no column and a key selector that returns null for every row,
        // leaving the by-Name ordering as the only key supplied.
        SortCollection(Loans, null, true,
            (_, _) => null,
            items => items.OrderBy(x => x.Name));
    }

    protected override byte[] GeneratePdfBytes()
    {
        // TotalDebt takes the current balance total, TotalOriginalAmount is not passed, and each
        // row's MonthlyPayment is its PaymentAmount as loaded.
        var data = new LoanSummaryReportData
        {
            Title = ReportTitle,
            TotalDebt = TotalCurrentBalance,
            TotalMonthlyPayment = TotalMonthlyPayments,
            AverageRate = AverageInterestRate,
            TotalInterest = TotalInterestEstimated,
            TotalPaidDown = TotalPaidDown,
            Loans = Loans.Select(l => new LoanSummaryItemData
            {
                Name = l.Name,
                AccountType = l.AccountType,
                OriginalAmount = l.OriginalAmount,
                CurrentBalance = l.CurrentBalance,
                InterestRate = l.InterestRate,
                MonthlyPayment = l.PaymentAmount,
                TermDisplay = l.TermDisplay,
                PayoffProgress = l.PayoffProgress,
            }).ToList(),
        };

        var document = new LoanSummaryReportDocument(data, ReportCompanyName);
        return document.GeneratePdf();
    }

    protected override void UpdateReportSubtitle()
    {
        // Formats today's date as full month name, day and four-digit year using the current
        // culture.
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";
    }

    /// <summary>
    /// Turns known type codes into spaced labels, e.g. "AutoLoan" becomes "Auto Loan"; unrecognised
    /// codes pass through unchanged.
    /// </summary>
    private static string FormatAccountType(string type) => type switch
    {
        "Mortgage" => "Mortgage",
        "AutoLoan" => "Auto Loan",
        "StudentLoan" => "Student Loan",
        "PersonalLoan" => "Personal Loan",
        "HELOC" => "HELOC",
        _ => type,
    };
}
