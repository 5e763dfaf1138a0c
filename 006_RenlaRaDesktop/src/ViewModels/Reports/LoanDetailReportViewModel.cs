/*
 * Drives a report screen that shows one loan account's balances, terms, payment history, yearly
 * totals and escrow periods, and renders them as a PDF. Navigation passes a LoanDetailMode that
 * picks either mortgage accounts or other loan types and empties the loan list.
 * LoadReportDataAsync fills that list once per mode from an accounts query, auto-selects the first
 * loan by name, then sends a summary query for the selected account and copies its fields and rows
 * into observable properties and collections. Choosing another loan asks the base class for a
 * refresh. Sorting reorders the annual and payment collections, and GeneratePdfBytes snapshots the
 * current values and row order.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetMortgageSummary;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class LoanDetailReportViewModel : ReportViewModelBase, INavigationAware
{
    /// <summary>
    /// Chooses which type set filters the account list and which no-data message is shown; only
    /// OnNavigatedTo changes it after construction.
    /// </summary>
    private LoanDetailMode _mode = LoanDetailMode.Mortgage;

    /// <summary>
    /// Matching ignores case, so the account type is compared without regard to capitalization when
    /// the list is filtered.
    /// </summary>
    private static readonly HashSet<string> MortgageTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Mortgage",
    };

    /// <summary>
    /// Loan mode lists only these four types; an account whose type is in neither set never appears
    /// in either mode.
    /// </summary>
    private static readonly HashSet<string> OtherLoanTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "AutoLoan", "StudentLoan", "PersonalLoan", "HELOC",
    };

    [ObservableProperty] private LoanAccountItem? _selectedLoan;

    /// <summary>
    /// Set from the mode on navigation and again from the selected account's type, and each change
    /// also raises IsHeloc.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHeloc))]
    private bool _isMortgage = true;

    /// <summary>
    /// These four overrides hide the base filters because the report depends only on the selected
    /// loan.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;
    public override bool ShowAccountFilter => false;

    /// <summary>
    /// Computed rather than stored, so code that changes SelectedLoan or IsMortgage raises IsHeloc
    /// itself; it requires the exact type string "HELOC".
    /// </summary>
    public bool IsHeloc => !IsMortgage && SelectedLoan?.AccountType == "HELOC";

    /// <summary>
    /// The collection's own change events do not raise this property, so LoadReportDataAsync raises
    /// it after refilling the list.
    /// </summary>
    public bool ShowLoanSelector => LoanAccounts.Count > 0;

    public ObservableCollection<LoanAccountItem> LoanAccounts { get; } = [];

    [ObservableProperty] private decimal _currentBalance;
    [ObservableProperty] private decimal _originalAmount;
    [ObservableProperty] private decimal _equity;
    [ObservableProperty] private decimal _interestRate;
    [ObservableProperty] private decimal _totalMonthlyPayment;
    [ObservableProperty] private decimal _payoffProgress;
    [ObservableProperty] private int _remainingPayments;
    [ObservableProperty] private decimal _totalInterestEstimated;
    [ObservableProperty] private string _lenderName = string.Empty;
    [ObservableProperty] private string? _loanNumber;
    [ObservableProperty] private string? _propertyAddress;
    [ObservableProperty] private string _interestType = "Fixed";
    [ObservableProperty] private decimal _paymentAmount;
    [ObservableProperty] private decimal? _escrowAmount;
    [ObservableProperty] private decimal? _pmiAmount;
    [ObservableProperty] private int _termMonths;
    [ObservableProperty] private DateOnly? _loanStartDate;
    [ObservableProperty] private DateOnly? _maturityDate;
    [ObservableProperty] private decimal? _purchasePrice;
    [ObservableProperty] private decimal? _downPayment;
    [ObservableProperty] private decimal _closingCostsFinanced;
    [ObservableProperty] private string _paymentFrequency = "Monthly";
    [ObservableProperty] private decimal? _creditLimit;
    [ObservableProperty] private DateOnly? _drawPeriodEndDate;
    [ObservableProperty] private decimal _totalPrincipalPaid;
    [ObservableProperty] private decimal _totalInterestPaid;
    [ObservableProperty] private decimal _totalEscrowPaid;
    [ObservableProperty] private decimal _totalPaid;
    [ObservableProperty] private bool _hasPmi;
    [ObservableProperty] private bool _hasPayments;

    public ObservableCollection<EscrowPeriodRowViewModel> EscrowHistory { get; } = [];
    public ObservableCollection<LoanPaymentRowViewModel> Payments { get; } = [];
    public ObservableCollection<LoanAnnualRowViewModel> AnnualSummary { get; } = [];

    public LoanDetailReportViewModel(IMediator mediator, INavigationService? navigationService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, cacheInvalidationService: cacheInvalidationService)
    {
        // Matches the default Mortgage mode until navigation supplies another mode.
        ReportTitle = "Mortgage Detail";
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Any other parameter, including null, leaves the mode, list and selection as they were.
        if (parameter is LoanDetailMode mode)
        {
            _mode = mode;
            IsMortgage = mode == LoanDetailMode.Mortgage;
            ReportTitle = mode == LoanDetailMode.Mortgage ? "Mortgage Detail" : "Loan Detail";
            // Emptying the list makes the next load refetch and refilter accounts for the new mode
            // instead of reusing the previous mode's loans.
            LoanAccounts.Clear();
            // The null value reaches OnSelectedLoanChanged, which then neither changes IsMortgage
            // nor requests a refresh.
            SelectedLoan = null;
        }
    }

    public void OnNavigatedFrom() { }

    partial void OnSelectedLoanChanged(LoanAccountItem? value)
    {
        if (value != null)
        {
            // The loan's own type overrides the mode-based value, so a HELOC picked in loan mode
            // leaves IsMortgage false and can make IsHeloc true.
            IsMortgage = value.AccountType == "Mortgage";
            OnPropertyChanged(nameof(IsHeloc));
        }
        // Skipped while the base class reports it is still constructing, and for a cleared
        // selection.
        if (!_isConstructing && value != null)
            RefreshDataAsync();
    }

    protected override async Task LoadReportDataAsync()
    {
        // The list is fetched once and reused while it has items; if no account qualifies it stays
        // empty, and every load queries accounts again.
        if (LoanAccounts.Count == 0)
        {
            var accounts = await Mediator.Send(new GetAllAccountsQuery());
            var allowedTypes = _mode == LoanDetailMode.Mortgage ? MortgageTypes : OtherLoanTypes;
            // For example, in loan mode the accounts "Home" (Mortgage), "Car" (AutoLoan) and
            // "Boat" (PersonalLoan) become the list Boat, Car.
            var filtered = accounts
                .Where(a => allowedTypes.Contains(a.AccountType))
                .OrderBy(a => a.Name)
                .ToList();

            LoanAccounts.Clear();
            foreach (var account in filtered)
            {
                LoanAccounts.Add(new LoanAccountItem
                {
                    AccountId = account.Id,
                    Name = account.Name,
                    AccountType = account.AccountType,
                });
            }

            OnPropertyChanged(nameof(ShowLoanSelector));

            // This assignment runs OnSelectedLoanChanged, which requests a refresh outside
            // construction, while this method goes on to load the same loan.
            if (SelectedLoan == null && LoanAccounts.Count > 0)
            {
                SelectedLoan = LoanAccounts[0];
            }
        }

        // Reached only when no account passed the filter; the message names mortgages or loans
        // according to the mode.
        if (SelectedLoan == null)
        {
            HasData = false;
            NoDataMessage = _mode == LoanDetailMode.Mortgage
                ? "No mortgage accounts found. Add a mortgage account to see this report."
                : "No loan accounts found. Add a loan account to see this report.";
            return;
        }

        var query = new GetMortgageSummaryQuery(SelectedLoan.AccountId);
        var report = await Mediator.Send(query);
        // A null summary clears HasData and leaves all figures and rows from the previous loan
        // unchanged.
        if (report == null)
        {
            HasData = false;
            NoDataMessage = "Could not load loan data.";
            return;
        }

        var m = report.Mortgage;
        CurrentBalance = m.CurrentBalance;
        OriginalAmount = m.OriginalAmount;
        Equity = report.Equity;
        InterestRate = m.InterestRate;
        TotalMonthlyPayment = m.TotalMonthlyPayment;
        PayoffProgress = m.PayoffProgress;
        RemainingPayments = m.RemainingPayments;
        TotalInterestEstimated = m.TotalInterestEstimated;
        // A missing lender shows as "Unknown"; the other nullable fields are copied as null.
        LenderName = m.LenderName ?? "Unknown";
        LoanNumber = m.LoanNumber;
        PropertyAddress = m.PropertyAddress;
        InterestType = m.InterestType;
        PaymentAmount = m.PaymentAmount;
        EscrowAmount = m.EscrowAmount;
        PmiAmount = m.PmiAmount;
        TermMonths = m.TermMonths;
        LoanStartDate = m.LoanStartDate;
        MaturityDate = m.MaturityDate;
        PurchasePrice = m.PurchasePrice;
        DownPayment = m.DownPayment;
        ClosingCostsFinanced = report.ClosingCostsFinanced;
        PaymentFrequency = m.PaymentFrequency;
        HasPmi = m.HasPmi;
        CreditLimit = m.CreditLimit;
        DrawPeriodEndDate = m.DrawPeriodEndDate;
        // Recomputed from the loaded account so the HELOC-only and mortgage-only fields follow the
        // loan actually shown, then IsHeloc is raised because it is computed.
        IsMortgage = SelectedLoan.AccountType == "Mortgage";
        OnPropertyChanged(nameof(IsHeloc));
        TotalPrincipalPaid = report.TotalPrincipalPaid;
        TotalInterestPaid = report.TotalInterestPaid;
        TotalEscrowPaid = report.TotalEscrowPaid;
        TotalPaid = report.TotalPaid;

        // Each collection is cleared and refilled in the order the query returns; no sort is
        // applied here.
        Payments.Clear();
        foreach (var p in report.PaymentHistory)
        {
            Payments.Add(new LoanPaymentRowViewModel
            {
                Date = p.Date,
                Description = p.Description,
                TotalAmount = p.TotalAmount,
                PrincipalPortion = p.PrincipalPortion,
                InterestPortion = p.InterestPortion,
                EscrowPortion = p.EscrowPortion,
                RunningBalance = p.RunningBalance,
            });
        }

        AnnualSummary.Clear();
        foreach (var a in report.AnnualSummary)
        {
            AnnualSummary.Add(new LoanAnnualRowViewModel
            {
                Year = a.Year,
                TotalInterestPaid = a.TotalInterestPaid,
                TotalPrincipalPaid = a.TotalPrincipalPaid,
                TotalEscrowPaid = a.TotalEscrowPaid,
                TotalPayments = a.TotalPayments,
                PaymentCount = a.PaymentCount,
                EndingBalance = a.EndingBalance,
            });
        }

        EscrowHistory.Clear();
        foreach (var e in report.EscrowHistory)
        {
            EscrowHistory.Add(new EscrowPeriodRowViewModel
            {
                EffectiveDate = e.EffectiveDate,
                InterestRate = e.InterestRate,
                MonthlyEscrow = e.MonthlyEscrow,
                TermMonths = e.TermMonths,
                Balance = e.Balance,
            });
        }

        // HasPayments depends only on payment rows, so a loan with yearly or escrow rows but no
        // payments still reports data.
        HasPayments = Payments.Count > 0;
        HasData = true;
    }

    protected override void UpdateReportSubtitle()
    {
        // The subtitle always uses today's date, written as full month name, day and four-digit
        // year, not a date taken from the loan data.
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";
    }

    protected override void ApplyCurrentSort()
    {
        // One SortColumn drives both collections, and a column unknown to a collection falls back
        // to its default key, so sorting by "Date" orders the annual rows by Year. The IComparable
        // cast gives the switch arms a common type.
        SortCollection(AnnualSummary, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Year" => item.Year,
                "PaymentCount" => (IComparable)item.PaymentCount,
                "TotalInterestPaid" => item.TotalInterestPaid,
                "TotalPrincipalPaid" => item.TotalPrincipalPaid,
                "TotalEscrowPaid" => item.TotalEscrowPaid,
                "TotalPayments" => item.TotalPayments,
                "EndingBalance" => item.EndingBalance,
                _ => item.Year,
            },
            items => items.OrderBy(x => x.Year));

        // Likewise, a "Year" sort or any annual-only column orders the payments by Date.
        SortCollection(Payments, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Date" => item.Date,
                "Description" => item.Description,
                "TotalAmount" => item.TotalAmount,
                "PrincipalPortion" => item.PrincipalPortion,
                "InterestPortion" => item.InterestPortion,
                "EscrowPortion" => item.EscrowPortion,
                "RunningBalance" => item.RunningBalance,
                _ => item.Date,
            },
            items => items.OrderBy(x => x.Date));
    }

    protected override void RestoreDefaultSort()
    {
        // Passes no column and a key selector that yields null, leaving the order to the default
        // functions: year for the annual rows and date for payments.
        SortCollection(AnnualSummary, null, true, (_, _) => null, items => items.OrderBy(x => x.Year));
        SortCollection(Payments, null, true, (_, _) => null, items => items.OrderBy(x => x.Date));
    }

    public string TermDisplay
    {
        get
        {
            // Worked values: 6 gives "6mo", 30 gives "2yr 6mo (30 months)", 360 gives "30yr 0mo
            // (360 months)"; zero and negative terms take the first branch.
            if (TermMonths < 12)
                return $"{TermMonths}mo";
            var years = TermMonths / 12;
            var months = TermMonths % 12;
            return $"{years}yr {months}mo ({TermMonths} months)";
        }
    }

    /// <summary>
    /// Built from the current property values, and the rows keep whatever order the current sort
    /// has given the collections.
    /// </summary>
    protected override byte[] GeneratePdfBytes()
    {
        var pdfData = new LoanDetailPdfData
        {
            Title = ReportTitle,
            CurrentBalance = CurrentBalance,
            Equity = Equity,
            TotalMonthlyPayment = TotalMonthlyPayment,
            InterestRate = InterestRate,
            LenderName = LenderName,
            LoanNumber = LoanNumber,
            PropertyAddress = PropertyAddress,
            InterestType = InterestType,
            TermDisplay = TermDisplay,
            PaymentFrequency = PaymentFrequency,
            PurchasePrice = PurchasePrice,
            DownPayment = DownPayment,
            ClosingCostsFinanced = ClosingCostsFinanced,
            OriginalAmount = OriginalAmount,
            LoanStartDate = LoanStartDate,
            MaturityDate = MaturityDate,
            PaymentAmount = PaymentAmount,
            EscrowAmount = EscrowAmount,
            PmiAmount = PmiAmount,
            HasPmi = HasPmi,
            TotalPrincipalPaid = TotalPrincipalPaid,
            TotalInterestPaid = TotalInterestPaid,
            TotalEscrowPaid = TotalEscrowPaid,
            TotalPaid = TotalPaid,
            TotalInterestEstimated = TotalInterestEstimated,
            RemainingPayments = RemainingPayments,
            PayoffProgress = PayoffProgress,
            AccountType = SelectedLoan?.AccountType ?? "Mortgage",
            CreditLimit = CreditLimit,
            DrawPeriodEndDate = DrawPeriodEndDate,
            EscrowHistory = EscrowHistory.Select(e => new EscrowPeriodPdfItem
            {
                EffectiveDate = e.EffectiveDate,
                InterestRate = e.InterestRate,
                MonthlyEscrow = e.MonthlyEscrow,
                TermMonths = e.TermMonths,
                Balance = e.Balance,
            }).ToList(),
            AnnualSummary = AnnualSummary.Select(a => new AnnualSummaryPdfItem
            {
                Year = a.Year,
                PaymentCount = a.PaymentCount,
                TotalInterestPaid = a.TotalInterestPaid,
                TotalPrincipalPaid = a.TotalPrincipalPaid,
                TotalEscrowPaid = a.TotalEscrowPaid,
                TotalPayments = a.TotalPayments,
                EndingBalance = a.EndingBalance,
            }).ToList(),
            PaymentHistory = Payments.Select(p => new PaymentHistoryPdfItem
            {
                Date = p.Date,
                Description = p.Description,
                TotalAmount = p.TotalAmount,
                PrincipalPortion = p.PrincipalPortion,
                InterestPortion = p.InterestPortion,
                EscrowPortion = p.EscrowPortion,
                RunningBalance = p.RunningBalance,
            }).ToList(),
        };

        // The company name comes from the base class and is handed to the document along with the
        // snapshot.
        var document = new LoanDetailReportDocument(pdfData, ReportCompanyName);
        return document.GeneratePdf();
    }

    /// <summary>
    /// The print dialog starts in portrait for this report.
    /// </summary>
    protected override PageOrientation GetDefaultPrintOrientation() => PageOrientation.Portrait;
}
