/*
 * Builds a loan payoff report that compares paying only the regular amount with paying an extra
 * monthly amount on one loan account. InitializeAsync loads the loan accounts and selects one, and
 * the selection's change handler starts LoadProjectionAsync. That method sends a MediatR query and
 * copies the result into summary properties, a two-line balance chart and the subtitle.
 * GeneratePdfBytes later reads those same properties. ExtraPayment and UseActualExtraPayment
 * together decide which amount is sent and whether a change reloads. A navigation account id is
 * read only while accounts load, so it must arrive before InitializeAsync to take effect.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetLoanPayoffProjection;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Loan Payoff Projection report — compares standard payment vs. accelerated
/// (extra payment) payoff for a selected loan account.
/// </summary>
public partial class LoanPayoffProjectionReportViewModel : ReportViewModelBase, INavigationAware
{
    private const string CurrentColor = "#6366F1";
    private const string AcceleratedColor = "#10B981";

    /// <summary>
    /// AccountType must match one of these strings exactly, since the set uses the default
    /// case-sensitive comparer; accounts of any other type never appear in the picker.
    /// </summary>
    private static readonly HashSet<string> LoanTypeNames = ["Mortgage", "AutoLoan", "StudentLoan", "PersonalLoan", "HELOC"];

    public ObservableCollection<LoanAccountOption> LoanAccounts { get; } = new();
    public ObservableCollection<ISeries> ChartSeries { get; } = new();
    /// <summary>
    /// Both axis collections start with one axis so that index 0 exists for InitializeAxes to
    /// replace; UpdateChart clears XAxes and adds a fresh axis on each load.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = new() { new Axis() };
    public ObservableCollection<Axis> YAxes { get; } = new() { new Axis() };

    [ObservableProperty]
    private LoanAccountOption? _selectedLoanAccount;

    /// <summary>
    /// With stored-extra mode on by default, the first projection overwrites this 100 with the
    /// account's stored amount.
    /// </summary>
    [ObservableProperty]
    private decimal _extraPayment = 100m;

    /// <summary>
    /// Stored extra amount from the last loaded projection; it is copied back into ExtraPayment
    /// when stored-extra mode is switched on.
    /// </summary>
    [ObservableProperty]
    private decimal _actualExtraPayment;
    [ObservableProperty]
    private bool _useActualExtraPayment = true;

    [ObservableProperty]
    private decimal _currentPayoffInterest;

    [ObservableProperty]
    private decimal _acceleratedPayoffInterest;

    [ObservableProperty]
    private decimal _interestSaved;

    [ObservableProperty]
    private int _monthsSaved;

    [ObservableProperty]
    private string _currentPayoffDateText = string.Empty;

    [ObservableProperty]
    private string _acceleratedPayoffDateText = string.Empty;

    [ObservableProperty]
    private decimal _currentPayment;

    [ObservableProperty]
    private decimal _currentBalance;

    [ObservableProperty]
    private decimal _interestRate;

    /// <summary>
    /// Set by OnNavigatedTo and consumed by LoadLoanAccountsAsync.
    /// </summary>
    private Guid? _preselectedAccountId;

    // ── Filter visibility ────────────────────────────────────────────────────

    public override bool ShowDateRangeFilter => false;
    /// <summary>
    /// The base report filters are hidden; the loan picker and the extra amount drive the query
    /// instead.
    /// </summary>
    public override bool ShowAccountFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;
    public override bool ShowSortToggle => false;

    // ── Constructor ──────────────────────────────────────────────────────────

    public LoanPayoffProjectionReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, cacheInvalidationService: cacheInvalidationService)
    {
        ReportTitle = "Loan Payoff Projection";
        HasGraph = true;
        InitializeAxes();
    }

    // ── Navigation ────────────────────────────────────────────────────────────

    public void OnNavigatedTo(object? parameter)
    {
        // A parameter of any other type leaves an earlier preselection in place.
        if (parameter is Guid accountId)
        {
            _preselectedAccountId = accountId;
        }
    }

    public void OnNavigatedFrom() { }

    // ── Axes Setup ───────────────────────────────────────────────────────────

    private void InitializeAxes()
    {
        // Amounts of 1000 or more are shown in thousands, so 125000 becomes the currency symbol
        // plus "125k" and 850 becomes the symbol plus "850"; MinLimit keeps the balance axis from
        // starting below zero.
        YAxes[0] = new Axis
        {
            Labeler = value =>
                value >= 1000
                    ? $"{FormatProvider.CurrencySymbol}{value / 1000:N0}k"
                    : $"{FormatProvider.CurrencySymbol}{value:N0}",
            MinLimit = 0,
        };
    }

    // ── Data Loading ──────────────────────────────────────────────────────────

    public override async Task InitializeAsync()
    {
        await LoadLoanAccountsAsync();
    }

    private async Task LoadLoanAccountsAsync()
    {
        // Cleared first so that running initialisation again does not list accounts twice.
        LoanAccounts.Clear();

        var accounts = await Mediator.Send(new GetAllAccountsQuery());

        foreach (var account in accounts.Where(a => LoanTypeNames.Contains(a.AccountType)))
        {
            LoanAccounts.Add(new LoanAccountOption
            {
                AccountId = account.Id,
                Name = account.Name,
                AccountType = account.AccountType,
            });
        }

        if (LoanAccounts.Count > 0)
        {
            // If the preselected id is not among the loans, the first loan is used.
            var accountToSelect = _preselectedAccountId.HasValue
                ? LoanAccounts.FirstOrDefault(a => a.AccountId == _preselectedAccountId.Value) ?? LoanAccounts[0]
                : LoanAccounts[0];

            // Setting this fires OnSelectedLoanAccountChanged, which starts the projection load
            // without awaiting it.
            SelectedLoanAccount = accountToSelect;
        }
        else
        {
            // With no loans nothing is selected, so no projection query is ever sent.
            HasData = false;
            NoDataMessage = "No loan accounts found. Add a loan account to see payoff projections.";
        }
    }

    private async Task LoadProjectionAsync()
    {
        if (SelectedLoanAccount == null) return;

        // These flags are reset in the finally block, which also runs on the null-result return
        // and after the recursive reload.
        IsRefreshing = true;
        IsLoading = true;

        try
        {
            var result = await Mediator.Send(new GetLoanPayoffProjectionQuery(
                SelectedLoanAccount.AccountId,
                ExtraPayment));

            if (result == null)
            {
                // On a null result the summary properties and chart keep the values from the
                // previous loan.
                HasData = false;
                NoDataMessage = "Unable to generate projection. Check that the loan has valid terms and interest rate.";
                return;
            }

            CurrentPayment = result.CurrentPayment;
            CurrentBalance = result.CurrentBalance;
            InterestRate = result.InterestRate;
            ActualExtraPayment = result.StoredExtraPayment;
            // When the stored-extra mode is on and the amount sent differs from the stored one,
            // ExtraPayment is overwritten with the stored amount and the projection is loaded
            // again with it. The change handler does not reload in this mode, so the reload is
            // done here.
            if (UseActualExtraPayment && ExtraPayment != result.StoredExtraPayment)
            {
                ExtraPayment = result.StoredExtraPayment;
                // The second pass sends the stored amount, so the check above no longer matches
                // and this reload happens once per load.
                await LoadProjectionAsync();
                return;
            }

            CurrentPayoffInterest = result.CurrentTotalInterest;
            AcceleratedPayoffInterest = result.AcceleratedTotalInterest;
            InterestSaved = result.InterestSaved;
            MonthsSaved = result.MonthsSaved;
            // The month abbreviation and four-digit year are formatted with the current culture;
            // the PDF receives this text as-is.
            CurrentPayoffDateText = result.CurrentPayoffDate.ToString("MMM yyyy");
            AcceleratedPayoffDateText = result.AcceleratedPayoffDate.ToString("MMM yyyy");

            UpdateChart(result);
            UpdateReportSubtitle();
            HasData = true;
        }
        catch (Exception ex)
        {
            // Any failure in the query or in the chart update ends up here, and the exception
            // message is shown.
            SetError($"Failed to load projection: {ex.Message}");
            HasData = false;
        }
        finally
        {
            IsRefreshing = false;
            IsLoading = false;
        }
    }

    private void UpdateChart(LoanPayoffProjectionDto result)
    {
        // The series are rebuilt on each load; both lines and the labels come from the same
        // ComparisonSchedule, so entry i of each list refers to the same month.
        ChartSeries.Clear();
        XAxes.Clear();

        var months = result.ComparisonSchedule.Select(e => (double)(double)e.CurrentBalance).ToList();
        var accelMonths = result.ComparisonSchedule.Select(e => (double)(double)e.AcceleratedBalance).ToList();
        var labels = result.ComparisonSchedule.Select(e => e.Date.ToString("MMM yy")).ToList();

        ChartSeries.Add(new LineSeries<double>
        {
            Name = $"Current ({FormatProvider.CurrencySymbol}{CurrentPayment:N0}/mo)",
            Values = months,
            Stroke = new SolidColorPaint(SKColor.Parse(CurrentColor)) { StrokeThickness = 2 },
            Fill = null,
            GeometrySize = 0,
        });

        ChartSeries.Add(new LineSeries<double>
        {
            Name = $"With Extra ({FormatProvider.CurrencySymbol}{CurrentPayment + ExtraPayment:N0}/mo)",
            Values = accelMonths,
            Stroke = new SolidColorPaint(SKColor.Parse(AcceleratedColor)) { StrokeThickness = 2 },
            Fill = new SolidColorPaint(SKColor.Parse(AcceleratedColor).WithAlpha(30)),
            GeometrySize = 0,
        });

        XAxes.Add(new Axis
        {
            Labels = labels,
            LabelsRotation = 45,
        });
    }

    // ── PDF Export ────────────────────────────────────────────────────────────

    protected override byte[]? GeneratePdfBytes()
    {
        // With no selection there is nothing to export, and null is returned.
        if (SelectedLoanAccount == null) return null;

        // Values come from the last successful projection; a failed or null load leaves the
        // earlier figures here.
        var reportData = new LoanPayoffProjectionReportData
        {
            Title                   = ReportTitle,
            LoanName                = SelectedLoanAccount.Name,
            CurrentBalance          = CurrentBalance,
            InterestRate            = InterestRate,
            CurrentPayment          = CurrentPayment,
            ExtraPayment            = ExtraPayment,
            CurrentTotalInterest    = CurrentPayoffInterest,
            AcceleratedTotalInterest = AcceleratedPayoffInterest,
            InterestSaved           = InterestSaved,
            MonthsSaved             = MonthsSaved,
            CurrentPayoffDate       = CurrentPayoffDateText,
            AcceleratedPayoffDate   = AcceleratedPayoffDateText
        };

        var doc = new LoanPayoffProjectionReportDocument(reportData, ReportCompanyName);
        return doc.GeneratePdf();
    }

    // ── Data Loading (required by base) ──────────────────────────────────────

    protected override Task LoadReportDataAsync() => Task.CompletedTask;

    protected override void UpdateReportSubtitle()
    {
        if (SelectedLoanAccount != null)
        {
            // For example, "Home Loan — Extra $150/month" for a loan named Home Loan with 150
            // extra.
            ReportSubtitle = $"{SelectedLoanAccount.Name} — Extra {FormatProvider.CurrencySymbol}{ExtraPayment:N0}/month";
        }
    }

    // ── Property Changed Handlers ─────────────────────────────────────────────

    partial void OnSelectedLoanAccountChanged(LoanAccountOption? value)
    {
        // The load is not awaited here; its exceptions are caught inside LoadProjectionAsync.
        if (value != null) _ = LoadProjectionAsync();
    }

    partial void OnExtraPaymentChanged(decimal value)
    {
        // In stored-extra mode a changed amount does not reload, and the next load replaces it
        // with the stored amount.
        if (SelectedLoanAccount != null && !UseActualExtraPayment)
            _ = LoadProjectionAsync();
    }

    partial void OnUseActualExtraPaymentChanged(bool value)
    {
        // Turning the mode on copies the stored amount first; that change does not reload by
        // itself because the mode is already on, so the explicit reload below covers both
        // directions.
        if (value)
            ExtraPayment = ActualExtraPayment;
        if (SelectedLoanAccount != null)
            _ = LoadProjectionAsync();
    }

    [RelayCommand]
    private void IncreaseExtraPayment()
    {
        // Steps of 50 are capped at 5000, so 4980 becomes 5000.
        ExtraPayment = Math.Min(ExtraPayment + 50, 5000);
    }

    [RelayCommand]
    private void DecreaseExtraPayment()
    {
        // Steps of 50 stop at zero, so 30 becomes 0.
        ExtraPayment = Math.Max(ExtraPayment - 50, 0);
    }
}
