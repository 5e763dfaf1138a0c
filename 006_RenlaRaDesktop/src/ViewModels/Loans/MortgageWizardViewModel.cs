/*
 * Drives a four-step mortgage setup wizard in which every step view model is built around one
 * shared MortgageWizardState. For an existing account, the constructor starts a background load
 * that prefills that state before step 1 is shown. Going forward or back first asks the current
 * step to save into the state. Going forward then validates, and either moves to the next step or,
 * on the last step, turns the state into a CompleteMortgageWizardCommand sent through MediatR. The
 * command returns an account id, which is passed to OnComplete; a failure is shown through
 * SetError instead.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Loans.Commands.CompleteMortgageWizard;
using RenlaRa.Desktop.ViewModels.Loans.WizardSteps;
using RenlaRa.Desktop.ViewModels.Setup;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Desktop.ViewModels.Loans;

public partial class MortgageWizardViewModel : ViewModelBase
{
    /// <summary>
    /// Used for two requests: the account lookup when loading an existing account, and the final
    /// completion command.
    /// </summary>
    private readonly ISender _mediator;
    /// <summary>
    /// May be null; it is only handed to the statement step's view model.
    /// </summary>
    private readonly IStatementAIParser? _statementParser;
    private readonly ILogger<MortgageWizardViewModel>? _logger;
    /// <summary>
    /// Shared by reference with every step view model. Step view models are rebuilt on each
    /// navigation, so entered data survives between steps only through this object.
    /// </summary>
    private readonly MortgageWizardState _state;

    /// <summary>
    /// Setting CurrentStep only raises change notifications for the derived properties listed; the
    /// visible step changes only when NavigateToStep is also called.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StepTitle))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(IsLastStep))]
    [NotifyPropertyChangedFor(nameof(ProgressText))]
    [NotifyPropertyChangedFor(nameof(NextButtonText))]
    private int _currentStep = 1;

    /// <summary>
    /// Replaced by NavigateToStep and left null for any step number outside 1 to 4.
    /// </summary>
    [ObservableProperty]
    private ViewModelBase? _currentStepViewModel;

    /// <summary>
    /// Must agree with the four entries added in InitializeSteps and the four cases in StepTitle
    /// and NavigateToStep.
    /// </summary>
    private const int TotalStepCount = 4;

    /// <summary>
    /// Entry i describes step i + 1; UpdateStepStates relies on that index mapping.
    /// </summary>
    public ObservableCollection<WizardStep> Steps { get; } = new();

    /// <summary>Raised when wizard completes successfully, with the created AccountId.</summary>
    public Action<Guid>? OnComplete { get; set; }

    /// <summary>Raised when wizard is cancelled.</summary>
    public Action? OnCancel { get; set; }

    public string StepTitle => CurrentStep switch
    {
        1 => "Loan Details",
        2 => "Closing Costs",
        3 => "First Statement (Optional)",
        4 => "Review",
        _ => "Mortgage Setup"
    };

    public int StepCount => TotalStepCount;

    public bool CanGoBack => CurrentStep > 1;

    /// <summary>
    /// Also decides whether GoNextAsync advances or completes the wizard.
    /// </summary>
    public bool IsLastStep => CurrentStep == TotalStepCount;

    public string ProgressText => $"Step {CurrentStep} of {StepCount}";

    public string NextButtonText => IsLastStep ? "Complete Setup" : "Continue";

    public MortgageWizardViewModel(
        ISender mediator,
        IStatementAIParser? statementParser = null,
        Guid? existingAccountId = null,
        ILogger<MortgageWizardViewModel>? logger = null)
    {
        _mediator = mediator;
        _statementParser = statementParser;
        _logger = logger;
        _state = new MortgageWizardState();

        // Runs before any navigation because UpdateStepStates indexes into Steps.
        InitializeSteps();

        _logger?.LogInformation("MortgageWizard: === WIZARD OPENED === ExistingAccountId={Id}", existingAccountId);

        // The load is started without being awaited, so CurrentStepViewModel stays null until the
        // load calls NavigateToStep(1) itself.
        if (existingAccountId.HasValue)
        {
            // Set before the load so the wizard stays in edit mode even if the lookup fails or
            // finds nothing.
            _state.IsNewAccount = false;
            _state.ExistingAccountId = existingAccountId.Value;
            _ = LoadExistingAccountAsync(existingAccountId.Value);
        }
        else
        {
            NavigateToStep(1);
        }
    }

    private void InitializeSteps()
    {
        Steps.Add(new WizardStep { StepNumber = 1, Title = "Loan Details", IsActive = true });
        Steps.Add(new WizardStep { StepNumber = 2, Title = "Closing Costs" });
        Steps.Add(new WizardStep { StepNumber = 3, Title = "Statement" });
        Steps.Add(new WizardStep { StepNumber = 4, Title = "Review", IsLast = true });
    }

    /// <summary>
    /// Derives the indicator flags from CurrentStep. For example, with CurrentStep 3, entries 0 and
    /// 1 are completed, entry 2 is active and entry 3 is neither.
    /// </summary>
    private void UpdateStepStates()
    {
        for (var i = 0; i < Steps.Count; i++)
        {
            Steps[i].IsCompleted = i < CurrentStep - 1;
            Steps[i].IsActive = i == CurrentStep - 1;
        }
    }

    /// <summary>
    /// Fills the state in two layers: first from the basic account fields, then from the loan JSON,
    /// whose values overwrite the earlier ones where set. Every exit path leads to step 1.
    /// </summary>
    private async Task LoadExistingAccountAsync(Guid accountId)
    {
        try
        {
            _logger?.LogInformation("MortgageWizard: Loading existing account {Id}", accountId);

            var account = await _mediator.Send(new GetAccountByIdQuery(accountId));
            // With no account found, the wizard opens on step 1 with an empty form, while
            // ExistingAccountId stays set.
            if (account is null)
            {
                _logger?.LogWarning("MortgageWizard: Account {Id} not found", accountId);
                NavigateToStep(1);
                return;
            }

            _logger?.LogInformation(
                "MortgageWizard: [DIAG] Loaded account: Name={Name}, OpeningBalance={OB}, CurrentBalance={CB}, Type={Type}, HasTypeData={HasTD}",
                account.Name, account.OpeningBalance, account.CurrentBalance,
                account.AccountType, !string.IsNullOrWhiteSpace(account.TypeSpecificDataJson));

            _state.AccountName = account.Name;
            _state.LenderName = account.InstitutionName;
            _state.CurrencyCode = account.CurrencyCode ?? "USD";
            // The opening balance may be stored signed, so -250000 becomes a loan amount of
            // 250000.
            _state.LoanAmount = Math.Abs(account.OpeningBalance);
            // A default DateOnly is treated as "no date" and leaves ClosingDate unset.
            if (account.OpeningDate != default)
                _state.ClosingDate = account.OpeningDate.ToDateTime(TimeOnly.MinValue);

            // Deserialize TypeData for extended fields
            if (!string.IsNullOrWhiteSpace(account.TypeSpecificDataJson))
            {
                try
                {
                    // Case-insensitive matching lets JSON property names differ in casing. If
                    // parsing fails, the values copied from the account above are kept.
                    var loanData = JsonSerializer.Deserialize<LoanAccountData>(
                        account.TypeSpecificDataJson,
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    if (loanData is not null)
                    {
                        _logger?.LogInformation(
                            "MortgageWizard: [DIAG] LoanAccountData: OriginalAmount={OA}, Rate={R}%, Term={T}mo, Payment={P}, RatePeriods={RP}, ExtraPayment={EP}",
                            loanData.OriginalAmount, loanData.InterestRate, loanData.TermMonths,
                            loanData.PaymentAmount, loanData.RatePeriods?.Count ?? 0, loanData.ExtraPaymentAmount);

                        // Replaces the opening-balance amount only when the JSON carries a
                        // positive original amount.
                        if (loanData.OriginalAmount > 0)
                            _state.LoanAmount = loanData.OriginalAmount;

                        _state.InterestRate = loanData.InterestRate;
                        _state.InterestType = loanData.InterestType ?? "Fixed";
                        // A missing or non-positive term falls back to 360 months. A non-positive
                        // payment becomes null, meaning unknown rather than zero.
                        _state.TermMonths = loanData.TermMonths > 0 ? loanData.TermMonths : 360;
                        _state.MonthlyPayment = loanData.PaymentAmount > 0 ? loanData.PaymentAmount : null;
                        _state.LoanNumber = loanData.LoanNumber;
                        _state.PropertyAddress = loanData.PropertyAddress;
                        _state.PurchasePrice = loanData.PurchasePrice;
                        _state.DownPayment = loanData.DownPayment;
                        _state.EscrowAmount = loanData.EscrowAmount;
                        _state.HasPmi = loanData.HasPmi;
                        _state.PmiAmount = loanData.PmiAmount;

                        // The loan start date takes precedence over the account opening date as
                        // the closing date.
                        if (loanData.LoanStartDate.HasValue)
                            _state.ClosingDate = loanData.LoanStartDate.Value.ToDateTime(TimeOnly.MinValue);

                        if (loanData.NextPaymentDate.HasValue)
                            _state.FirstPaymentDate = loanData.NextPaymentDate.Value.ToDateTime(TimeOnly.MinValue);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "MortgageWizard: Failed to deserialize LoanAccountData");
                }
            }

            LogCurrentState("After loading existing account");
        }
        catch (Exception ex)
        {
            // Whatever fields were set before the exception stay in the state.
            _logger?.LogError(ex, "MortgageWizard: Failed to load existing account {Id}", accountId);
        }

        // Reached after a successful load and after the outer catch; the not-found path has
        // already navigated and returned.
        NavigateToStep(1);
    }

    [RelayCommand]
    private async Task GoNextAsync()
    {
        ClearError();

        _logger?.LogInformation("MortgageWizard: GoNext from step {Step}", CurrentStep);

        // Save state from current step
        if (CurrentStepViewModel is IWizardStep step)
        {
            await step.SaveStateAsync();
            LogCurrentState($"After SaveState (step {CurrentStep})");
        }

        // Validate
        var error = ValidateCurrentStep();
        if (error is not null)
        {
            _logger?.LogWarning("MortgageWizard: Validation failed on step {Step}: {Error}", CurrentStep, error);
            SetError(error);
            return;
        }

        // Navigate or complete
        if (CurrentStep < TotalStepCount)
        {
            // Incremented before NavigateToStep so that UpdateStepStates sees the new step.
            CurrentStep++;
            NavigateToStep(CurrentStep);
        }
        else
        {
            // Only reached on step 4, after the current step has saved and validation has passed.
            await CompleteAsync();
        }
    }

    [RelayCommand]
    private async Task GoBackAsync()
    {
        _logger?.LogInformation("MortgageWizard: GoBack from step {Step}", CurrentStep);

        // Save current state before going back
        if (CurrentStepViewModel is IWizardStep step)
        {
            await step.SaveStateAsync();
            LogCurrentState($"After SaveState (going back from step {CurrentStep})");
        }

        if (CurrentStep > 1)
        {
            CurrentStep--;
            NavigateToStep(CurrentStep);
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancel?.Invoke();
    }

    /// <summary>
    /// Only step 1 has rules; every other step returns null. An interest rate of 0 or a loan amount
    /// of 0 is rejected here, and the first failing rule's message is returned.
    /// </summary>
    private string? ValidateCurrentStep()
    {
        if (CurrentStep == 1)
        {
            if (string.IsNullOrWhiteSpace(_state.AccountName))
                return "Account name is required.";
            if (_state.LoanAmount <= 0)
                return "Loan amount must be greater than zero.";
            if (_state.ClosingDate is null)
                return "Closing date is required.";
            if (_state.InterestRate <= 0)
                return "Interest rate must be greater than zero.";
        }
        return null;
    }

    [RelayCommand]
    private void DismissError() => ClearError();

    private void NavigateToStep(int stepNumber)
    {
        _logger?.LogInformation("MortgageWizard: Navigating to step {Step}", stepNumber);
        LogCurrentState($"Before navigating to step {stepNumber}");

        // A fresh step view model is built each time from the same state, so any view-only values
        // not saved to the state are lost on navigation.
        CurrentStepViewModel = stepNumber switch
        {
            1 => new LoanDetailsStepViewModel(_state),
            2 => new ClosingCostsStepViewModel(_state),
            3 => new FirstStatementStepViewModel(_state, _statementParser),
            4 => new ReviewStepViewModel(_state),
            _ => null
        };

        UpdateStepStates();
    }

    /// <summary>
    /// Only writes three log lines describing the loan, closing-cost and statement fields; it
    /// changes nothing.
    /// </summary>
    private void LogCurrentState(string context)
    {
        _logger?.LogInformation(
            "MortgageWizard: [STATE] {Context}: AccountName={Name}, LoanAmount={LA}, InterestRate={IR}%, TermMonths={TM}, MonthlyPayment={MP}, ClosingDate={CD}",
            context, _state.AccountName, _state.LoanAmount, _state.InterestRate,
            _state.TermMonths, _state.MonthlyPayment, _state.ClosingDate);

        _logger?.LogInformation(
            "MortgageWizard: [STATE] {Context}: CostMode={CM}, Origination={OF}, PrepaidInt={PI}, InitialEscrow={IE}, TitleIns={TI}, OtherFees={OF2}, SingleAdj={SA}, TotalFinanced={TF}",
            context, _state.CostMode, _state.OriginationFee, _state.PrepaidInterest,
            _state.InitialEscrow, _state.TitleInsurance, _state.OtherFees, _state.SingleAdjustment,
            _state.TotalFinanced);

        _logger?.LogInformation(
            "MortgageWizard: [STATE] {Context}: HasStatement={HS}, StatementUPB={UPB}, StatementDate={SD}, AdjustToMatch={ATM}, StatementFilename={SF}",
            context, _state.HasStatement, _state.StatementUPB, _state.StatementDate,
            _state.AdjustToMatchStatement, _state.StatementFilename);
    }

    private async Task CompleteAsync()
    {
        // IsLoading is reset in the finally block, so it clears on failure as well as success.
        IsLoading = true;
        ClearError();

        try
        {
            LogCurrentState("Before CompleteAsync");

            var closingCosts = BuildClosingCostEntries();

            _logger?.LogInformation(
                "MortgageWizard: [DIAG] CompleteAsync: Building command with {Count} closing cost entries, TotalFinanced={TF}, AutoReconcile={AR}",
                closingCosts.Count, _state.TotalFinanced,
                _state.HasStatement && _state.StatementUPB.HasValue);

            foreach (var cc in closingCosts)
            {
                _logger?.LogInformation(
                    "MortgageWizard: [DIAG] ClosingCostEntry: {Desc} = {Amount}, Category={Cat}",
                    cc.Description, cc.Amount, cc.CategoryName);
            }

            // Build prior servicer data if applicable
            PriorServicerPaymentData? priorServicerData = null;
            // The adjustment becomes prior-servicer data only in this case;
            // BuildClosingCostEntries skips it when IsPriorServicerPayment is true, so it is never
            // recorded both ways.
            if (_state.IsPriorServicerPayment && _state.StatementAdjustment != 0)
            {
                var priorOverpayment = Math.Abs(_state.StatementAdjustment);
                var priorEscrow = _state.EscrowAmount ?? 0;
                var priorFullPayment = _state.MonthlyPayment
                    ?? (priorOverpayment + priorEscrow);
                // The remainder after overpayment and escrow. For example, an adjustment of -500,
                // escrow of 300 and a monthly payment of 2000 give an overpayment of 500 and a
                // remainder of 1200. With no monthly payment, the full payment is 800 and the
                // remainder is 0.
                var priorPI = priorFullPayment - priorOverpayment - priorEscrow;

                // The payment date falls back from the prior payment date to the first payment
                // date, then to today.
                priorServicerData = new PriorServicerPaymentData(
                    ServicerName: _state.PriorServicerName ?? "Prior Servicer",
                    PaymentDate: _state.PriorPaymentDate != null
                        ? DateOnly.FromDateTime(_state.PriorPaymentDate.Value)
                        : _state.FirstPaymentDate != null
                            ? DateOnly.FromDateTime(_state.FirstPaymentDate.Value)
                            : DateOnly.FromDateTime(DateTime.Today),
                    FullPaymentAmount: priorFullPayment,
                    PrincipalOverpayment: priorOverpayment,
                    InterestAmount: priorPI,
                    EscrowAmount: priorEscrow);
            }

            // ClosingDate falls back to today when unset, although step 1 validation normally
            // requires it. FirstPaymentDate stays null when unset.
            var command = new CompleteMortgageWizardCommand(
                ExistingAccountId: _state.ExistingAccountId,
                AccountName: _state.AccountName,
                CurrencyCode: _state.CurrencyCode,
                LoanAmount: _state.LoanAmount,
                InterestRate: _state.InterestRate,
                InterestType: _state.InterestType,
                TermMonths: _state.TermMonths,
                MonthlyPayment: _state.MonthlyPayment,
                ClosingDate: _state.ClosingDate != null
                    ? DateOnly.FromDateTime(_state.ClosingDate.Value)
                    : DateOnly.FromDateTime(DateTime.Today),
                FirstPaymentDate: _state.FirstPaymentDate != null
                    ? DateOnly.FromDateTime(_state.FirstPaymentDate.Value)
                    : null,
                LenderName: _state.LenderName,
                LoanNumber: _state.LoanNumber,
                PropertyAddress: _state.PropertyAddress,
                PurchasePrice: _state.PurchasePrice,
                DownPayment: _state.DownPayment,
                EscrowAmount: _state.EscrowAmount,
                HasPmi: _state.HasPmi,
                PmiAmount: _state.PmiAmount,
                TotalFinancedAmount: _state.TotalFinanced,
                ClosingCosts: closingCosts,
                HasStatement: _state.HasStatement && _state.StatementUPB.HasValue,
                StatementDate: _state.StatementDate,
                StatementUPB: _state.StatementUPB,
                PriorServicerPayment: priorServicerData);

            _logger?.LogInformation("MortgageWizard: Sending CompleteMortgageWizardCommand...");
            var accountId = await _mediator.Send(command);
            _logger?.LogInformation("MortgageWizard: Command completed. AccountId={Id}", accountId);

            // Invoked only after the command returns; failures skip it.
            OnComplete?.Invoke(accountId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "MortgageWizard: CompleteAsync FAILED");
            // The wizard stays on the last step with the exception message shown, so Complete
            // Setup can be pressed again.
            SetError("Failed to complete mortgage setup: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Zero amounts are skipped, while negative amounts are kept as entries. A cost mode other than
    /// the two handled here adds no cost entries, although the statement adjustment can still be
    /// added.
    /// </summary>
    private List<ClosingCostEntry> BuildClosingCostEntries()
    {
        var entries = new List<ClosingCostEntry>();

        // Itemized costs (default mode)
        if (_state.CostMode == ClosingCostMode.Itemize)
        {
            // In itemized mode, the single-adjustment value is ignored even if it is non-zero.
            if (_state.OriginationFee != 0)
                entries.Add(new ClosingCostEntry("Origination Fee", _state.OriginationFee, "Closing Costs"));
            if (_state.PrepaidInterest != 0)
                entries.Add(new ClosingCostEntry("Prepaid Interest", _state.PrepaidInterest, "Mortgage Interest"));
            if (_state.InitialEscrow != 0)
                entries.Add(new ClosingCostEntry("Initial Escrow Deposit", _state.InitialEscrow, "Escrow Deposit"));
            if (_state.TitleInsurance != 0)
                entries.Add(new ClosingCostEntry("Title Insurance", _state.TitleInsurance, "Closing Costs"));
            if (_state.OtherFees != 0)
                entries.Add(new ClosingCostEntry("Other Closing Fees", _state.OtherFees, "Closing Costs"));
        }
        // Single adjustment (alternative mode)
        else if (_state.CostMode == ClosingCostMode.SingleAdjustment && _state.SingleAdjustment != 0)
        {
            entries.Add(new ClosingCostEntry(
                "Closing Costs Adjustment",
                _state.SingleAdjustment,
                "Closing Costs"));
        }

        // Statement adjustment
        if (_state.AdjustToMatchStatement && _state.StatementAdjustment != 0 && !_state.IsPriorServicerPayment)
        {
            entries.Add(new ClosingCostEntry(
                "Statement Balance Adjustment",
                _state.StatementAdjustment,
                "Closing Costs"));
        }

        return entries;
    }
}
