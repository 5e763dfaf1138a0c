/*
 * Shows a list of loans, filled by a mediator query when the view is built, with a count label
 * above it. Each row wraps one loan record and turns it into display values: a masked account, a
 * status, the credit-line share drawn and a delinquency fraction. The constructor binds the
 * collection, then starts the load without awaiting it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Features.Loans.Commands;
using RenlaRa.Application.Features.Loans.Queries;
using RenlaRa.Application.Licensing;
using RenlaRa.Application.Services;
using MediatR;
using RenlaRa.Desktop.Views.GeneralLedger;

namespace RenlaRa.Desktop.Views.Loans;

/// <summary>
/// Dedicated loan lifecycle view.
/// </summary>
public partial class LoanCenterView : UserControl
{
    private readonly ObservableCollection<LoanRowViewModel> _loans = new();
    private IMediator? _mediator;

    public LoanCenterView()
    {
        InitializeComponent();
        // The list stays bound to this one collection, so a reload only changes its contents.
        LoansList.ItemsSource = _loans;
        LoadedOnce();
    }

    /// <summary>
    /// Nothing loads if App.Services is null, and errors are only written to debug output, so the
    /// list stays empty.
    /// </summary>
    private async void LoadedOnce()
    {
        var services = App.Services;
        if (services == null) return;

        try
        {
            _mediator = services.GetRequiredService<IMediator>();

            if (_mediator != null)
                await LoadLoansAsync();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex);
        }
    }

    // ── Data ─────────────────────────────────────────────────────────────────

    public async Task LoadLoansAsync()
    {
        var query = new GetLoansQuery { ActiveOnly = false };
        // This needs _mediator to be set first, which only LoadedOnce does.
        var result = await _mediator!.Send(query);

        // Clearing before refilling keeps repeated calls from duplicating rows.
        _loans.Clear();
        foreach (var loan in result.Items)
            _loans.Add(new LoanRowViewModel(loan));

        // The label uses the result's TotalCount, not the number of rows added; 1 gives "1 LOAN"
        // and 3 gives "3 LOANS".
        LoanCount.Text = $"{result.TotalCount} LOAN{(result.TotalCount == 1 ? "" : "S")}";
    }
}

/// <summary>
/// Row view-model presenting loan data with UI formatting.
/// </summary>
public class LoanRowViewModel
{
    private readonly LoanDto _dto;

    public LoanRowViewModel(LoanDto dto) => _dto = dto;

    public int          Id                => _dto.Id;
    /// <summary>
    /// A 12-character account ending "1234" becomes "•••• 1234", while 8 characters or fewer show
    /// in full.
    /// </summary>
    public string       MaskedLoanAccount => _dto.LoanAccount.Length > 8
        ? "•••• " + _dto.LoanAccount[^4..]
        : _dto.LoanAccount;
    public string       BorrowerName      => _dto.BorrowerName;
    public string       LoanTypeLabel     => _dto.LoanType.ToString();
    public DateTime     OriginationDate   => _dto.OriginationDate;
    public decimal      OutstandingPrincipal => _dto.OutstandingPrincipal;
    public decimal?     NextPaymentAmount => _dto.NextPaymentAmount;
    public DateTime?    NextPaymentDate   => _dto.NextPaymentDate;
    public int          DaysDelinquent    => _dto.DaysDelinquent;

    // Drawn percentage (0–100) for LOC progress bars.
    public decimal DrawnPercentage =>
        _dto.CreditLimit.HasValue && _dto.CreditLimit.Value > 0
            ? (_dto.OutstandingPrincipal / _dto.CreditLimit.Value) * 100m
            : 0m;

    // Loan status display.
    public string StatusLabel
    {
        // The checks run in order, so a charged-off loan reads "CHARGED OFF" even with 30 days
        // past due.
        get
        {
            if (_dto.ChargedOffDate.HasValue) return "CHARGED OFF";
            if (_dto.DaysDelinquent > 0) return $"{_dto.DaysDelinquent}D DPD";
            if (!_dto.NextPaymentDate.HasValue) return "UP TO DATE";
            return _dto.NextPaymentDate.Value < DateTime.Today ? "DELINQUENT" : "ACTIVE";
        }
    }

    /// <summary>
    /// Zero days gives 0.01, 90 days gives 0.5, and 180 or more gives 1.0.
    /// </summary>
    public double      DelinquencyProgress => _dto.DaysDelinquent == 0 ? 0.01 : Math.Min((double)_dto.DaysDelinquent / 180.0, 1.0);
}
