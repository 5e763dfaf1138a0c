using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// ViewModel wrapper around an <see cref="AccountMappingDto"/> that adds the
/// observable UI state the account mapping editor needs — selection, chosen
/// action, sign flip and (for new accounts) the opening balance. Edits are
/// written back into a copy of the dto via <see cref="ToDto"/>.
/// </summary>
public partial class AccountMappingItemViewModel : ViewModelBase
{
    /// <summary>
    /// Kept so ToDto can copy it with `with`, carrying over every dto field this view model does
    /// not edit.
    /// </summary>
    private readonly AccountMappingDto _original;

    /// <summary>
    /// Changing selection re-announces ShowMappingOptions so the row's mapping controls appear or
    /// hide with the tick.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMappingOptions))]
    private bool _isSelected;

    /// <summary>
    /// Only CreateNew and MapToExisting reveal an options panel; any other action hides both.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNewAccountOptions))]
    [NotifyPropertyChangedFor(nameof(ShowExistingAccountOptions))]
    private AccountMappingAction _action;

    [ObservableProperty]
    private string _newAccountName;

    [ObservableProperty]
    private AccountType _newAccountType;

    [ObservableProperty]
    private decimal _openingBalance;

    /// <summary>
    /// Left null until the user picks a date; ToDto then substitutes today's local date, so the
    /// date in the plan depends on when ToDto is called.
    /// </summary>
    [ObservableProperty]
    private DateOnly? _openingDate;

    [ObservableProperty]
    private Guid? _existingAccountId;

    [ObservableProperty]
    private string? _existingAccountName;

    /// <summary>
    /// DisplayBalance and IsDisplayBalanceNegative derive from this flag, so they are re-announced
    /// when it changes; the stored SignCorrectedBalance is never altered.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayBalance))]
    [NotifyPropertyChangedFor(nameof(IsDisplayBalanceNegative))]
    private bool _flipSign;

    public string QboAccountName { get; }
    public QboAccountCategory Category { get; }
    public int TransactionCount { get; }
    public decimal TotalDebits { get; }
    public decimal TotalCredits { get; }
    /// <summary>Balance after the sign-convention correction, before any per-account flip.</summary>
    public decimal SignCorrectedBalance { get; }
    public bool CanSkip { get; }
    public string? SkipReason { get; }

    public IReadOnlyList<AccountMappingAction> MappingActions { get; }
    public IReadOnlyList<AccountType> AccountTypes { get; }

    /// <summary>Mapping controls are only shown for the rows the user has ticked.</summary>
    public bool ShowMappingOptions => IsSelected;

    /// <summary>Balance after both the sign-convention correction and any per-account flip.</summary>
    public decimal DisplayBalance => FlipSign ? -SignCorrectedBalance : SignCorrectedBalance;

    /// <summary>True when the displayed balance is below zero.</summary>
    public bool IsDisplayBalanceNegative => DisplayBalance < 0;

    /// <summary>
    /// Both flags are false at once for any other action, so the view shows neither panel.
    /// </summary>
    public bool ShowNewAccountOptions => Action == AccountMappingAction.CreateNew;
    public bool ShowExistingAccountOptions => Action == AccountMappingAction.MapToExisting;

    /// <summary>Pushes the user's edits back onto the underlying dto so the plan reflects them.</summary>
    public AccountMappingDto ToDto() => _original with
    {
        IsSelected = IsSelected,
        Action = Action,
        NewAccountName = NewAccountName,
        NewAccountType = NewAccountType,
        OpeningBalance = OpeningBalance,
        OpeningDate = OpeningDate ?? DateOnly.FromDateTime(DateTime.Today),
        ExistingAccountId = ExistingAccountId,
        ExistingAccountName = ExistingAccountName,
        FlipSign = FlipSign,
    };
}
