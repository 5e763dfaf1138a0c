/*
 * Loads a mortgage wizard's closing-cost figures into bindable properties, keeps three mode flags
 * mutually exclusive, and writes the figures back when the wizard saves the step. The constructor
 * copies amounts and the cost mode out of the shared wizard state. Edits to any fee raise change
 * notifications for the derived totals. Mode toggles clear the other flags and refresh the
 * selected mode and financed total. SaveStateAsync copies everything back into the same state
 * object.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Loans.WizardSteps;

/// <summary>
/// Closing-costs step of the Mortgage loan-creation wizard. User picks one of three
/// closing-cost strategies (Itemize / SingleAdjustment / Skip).
/// <para>
/// The ViewModel reads from and writes back to <see cref="MortgageWizardState"/>.
/// Values are surfaced as plain <c>decimal</c> fields with change-notification
/// for the computed <see cref="TotalFinanced"/> line.
/// </para>
/// </summary>
public partial class ClosingCostsStepViewModel : ViewModelBase, IWizardStep
{
    /// <summary>
    /// Shared wizard state: it is read once in the constructor and written only by SaveStateAsync,
    /// so edits stay local until a save.
    /// </summary>
    private readonly MortgageWizardState _state;

    [ObservableProperty]
    private bool _isItemizeMode;

    [ObservableProperty]
    private bool _isSingleAdjustmentMode;

    [ObservableProperty]
    private bool _isSkipMode;

    /// <summary>
    /// Set only from state.LoanAmount in the constructor and never written back, so it has no
    /// dependent notifications.
    /// </summary>
    [ObservableProperty]
    private decimal _loanPrincipal;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    [NotifyPropertyChangedFor(nameof(ItemizedCostsTotal))]
    private decimal _originationFee;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    [NotifyPropertyChangedFor(nameof(ItemizedCostsTotal))]
    private decimal _prepaidInterest;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    [NotifyPropertyChangedFor(nameof(ItemizedCostsTotal))]
    private decimal _initialEscrow;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    [NotifyPropertyChangedFor(nameof(ItemizedCostsTotal))]
    private decimal _titleInsurance;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    [NotifyPropertyChangedFor(nameof(ItemizedCostsTotal))]
    private decimal _otherFees;

    /// <summary>
    /// Changing this refreshes TotalFinanced but not ItemizedCostsTotal, because it is not part of
    /// the itemized sum.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalFinanced))]
    private decimal _singleAdjustment;

    /// <summary>
    /// Flags are checked in a fixed order: SingleAdjustment wins over Skip, and Itemize is the
    /// fallback. That fallback also covers all three flags being false, for example after a radio
    /// button is unchecked.
    /// </summary>
    public ClosingCostMode SelectedMode =>
        IsSingleAdjustmentMode ? ClosingCostMode.SingleAdjustment
        : IsSkipMode ? ClosingCostMode.Skip
        : ClosingCostMode.Itemize;

    /// <summary>Sum of itemized fees only — excludes the loan principal.</summary>
    public decimal ItemizedCostsTotal =>
        OriginationFee + PrepaidInterest + InitialEscrow + TitleInsurance + OtherFees;

    /// <summary>
    /// Computed live total of <c>LoanPrincipal + costs-as-financed</c>.
    /// In Itemize mode all 5 line items get financed into the loan; in
    /// SingleAdjustment mode the user's adjustment is the entire delta;
    /// in Skip mode nothing is added.
    /// </summary>
    public decimal TotalFinanced
    {
        get
        {
            // Example with a principal of 200000, itemized fees of 5000 and an adjustment of 3000:
            // Itemize gives 205000, SingleAdjustment gives 203000, and Skip gives 200000.
            return SelectedMode switch
            {
                ClosingCostMode.Itemize          => LoanPrincipal + ItemizedCostsTotal,
                ClosingCostMode.SingleAdjustment => LoanPrincipal + SingleAdjustment,
                _                                => LoanPrincipal,
            };
        }
    }

    public ClosingCostsStepViewModel(MortgageWizardState state)
    {
        _state          = state;
        LoanPrincipal   = state.LoanAmount;
        OriginationFee  = state.OriginationFee;
        PrepaidInterest = state.PrepaidInterest;
        InitialEscrow   = state.InitialEscrow;
        TitleInsurance  = state.TitleInsurance;
        OtherFees       = state.OtherFees;
        SingleAdjustment = state.SingleAdjustment;

        // Any stored mode other than SingleAdjustment or Skip falls to Itemize. Setting one flag
        // true runs its handler, which writes false to the other flags; those are already false,
        // so no further change events fire.
        switch (state.CostMode)
        {
            case ClosingCostMode.SingleAdjustment:
                IsSingleAdjustmentMode = true;
                break;
            case ClosingCostMode.Skip:
                IsSkipMode = true;
                break;
            default:
                IsItemizeMode = true;
                break;
        }
    }

    /// <summary>
    /// Completes synchronously. Amounts for the inactive mode are saved too, so switching modes
    /// later restores the user's earlier entries.
    /// </summary>
    public Task SaveStateAsync()
    {
        _state.CostMode         = SelectedMode;
        _state.OriginationFee   = OriginationFee;
        _state.PrepaidInterest  = PrepaidInterest;
        _state.InitialEscrow    = InitialEscrow;
        _state.TitleInsurance   = TitleInsurance;
        _state.OtherFees        = OtherFees;
        _state.SingleAdjustment = SingleAdjustment;
        return Task.CompletedTask;
    }

    // --------------------------------------------------------- mode toggles

    partial void OnIsItemizeModeChanged(bool value)
    {
        // Only a true value clears the other two flags. Each cleared flag runs its own handler
        // with false, which raises notifications but does not cascade further.
        if (value)
        {
            IsSingleAdjustmentMode = false;
            IsSkipMode             = false;
        }
        // Raised on both true and false, because either change can alter SelectedMode and
        // therefore which formula TotalFinanced uses.
        OnPropertyChanged(nameof(SelectedMode));
        OnPropertyChanged(nameof(TotalFinanced));
    }

    partial void OnIsSingleAdjustmentModeChanged(bool value)
    {
        if (value)
        {
            IsItemizeMode = false;
            IsSkipMode    = false;
        }
        OnPropertyChanged(nameof(SelectedMode));
        OnPropertyChanged(nameof(TotalFinanced));
    }

    partial void OnIsSkipModeChanged(bool value)
    {
        if (value)
        {
            IsItemizeMode          = false;
            IsSingleAdjustmentMode = false;
        }
        OnPropertyChanged(nameof(SelectedMode));
        OnPropertyChanged(nameof(TotalFinanced));
    }

}
