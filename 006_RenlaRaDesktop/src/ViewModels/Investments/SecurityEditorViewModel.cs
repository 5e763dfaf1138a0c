/*
 * Backs a dialog that either creates a new security or edits an existing one by sending MediatR
 * requests. For editing, callers use CreateForEditAsync, which loads the record with a by-id
 * query, copies its fields into the observable properties and turns on edit mode; the plain
 * constructor leaves the dialog in create mode. Save validates Symbol and Name, sends an update or
 * a create command, sets DialogResult and then calls CloseAction, which the hosting window
 * assigns. Cancel closes with a false result. Load and save failures are caught and shown through
 * SetError rather than rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Investments.Commands.CreateSecurity;
using RenlaRa.Application.Investments.Commands.UpdateSecurity;
using RenlaRa.Application.Investments.Queries.GetSecurityById;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for adding or editing a security.
/// </summary>
public partial class SecurityEditorViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set only after a successful load; together with IsEditMode it selects the update path in
    /// Save.
    /// </summary>
    private Guid? _editingSecurityId;

    /// <summary>
    /// Symbol and Name both re-evaluate SaveCommand's CanExecute when they change, because CanSave
    /// reads them.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _symbol = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _name = string.Empty;

    [ObservableProperty]
    private SecurityType _selectedType;

    [ObservableProperty]
    private string? _exchange;

    /// <summary>
    /// OnSelectedTypeChanged overwrites this whenever the type changes, so a custom value is lost
    /// on a type switch.
    /// </summary>
    [ObservableProperty]
    private int _decimalPlaces = 2;

    [ObservableProperty]
    private decimal? _lastPrice;

    [ObservableProperty]
    private string? _cusip;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private bool _isActive = true;

    [ObservableProperty]
    private bool _isEditMode;

    [ObservableProperty]
    private string? _validationError;

    /// <summary>
    /// Available security types.
    /// </summary>
    public static SecurityType[] SecurityTypes { get; } = Enum.GetValues<SecurityType>();

    /// <summary>
    /// Dialog title based on mode.
    /// </summary>
    public string DialogTitle => IsEditMode ? "Edit Security" : "Add Security";

    /// <summary>
    /// Last price as string for XAML binding.
    /// </summary>
    public string LastPriceText
    {
        // Always formats to two decimals whatever DecimalPlaces holds, e.g. 12.5 shows as "12.50".
        get => LastPrice?.ToString("F2") ?? string.Empty;
        set
        {
            // Blank input clears the price. Unparsable or negative text leaves LastPrice
            // unchanged, and the notification at the end makes the box show the previous value
            // again, e.g. typing "-3" over 12.50 reverts to "12.50".
            if (string.IsNullOrWhiteSpace(value))
            {
                LastPrice = null;
            }
            else if (decimal.TryParse(value, out var price) && price >= 0)
            {
                LastPrice = price;
            }
            OnPropertyChanged(nameof(LastPriceText));
        }
    }

    /// <summary>
    /// Result of the dialog - true if created/updated.
    /// </summary>
    public bool DialogResult { get; private set; }

    /// <summary>
    /// Close action for the window.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// The created/updated security ID.
    /// </summary>
    public Guid? CreatedSecurityId { get; private set; }

    public SecurityEditorViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// If the security is missing or the query throws, the returned view model stays in create mode
    /// with an error set instead of throwing.
    /// </summary>
    public static async Task<SecurityEditorViewModel> CreateForEditAsync(IMediator mediator, Guid securityId)
    {
        var vm = new SecurityEditorViewModel(mediator);
        await vm.LoadSecurityForEditAsync(securityId);
        return vm;
    }

    private async Task LoadSecurityForEditAsync(Guid securityId)
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetSecurityByIdQuery { SecurityId = securityId };
            var result = await _mediator.Send(query);

            // Leaves _editingSecurityId unset, so a later Save would create rather than update.
            if (result == null)
            {
                SetError("Security not found.");
                return;
            }

            _editingSecurityId = securityId;
            IsEditMode = true;
            // DialogTitle is computed and not observable, so its change has to be raised by hand.
            OnPropertyChanged(nameof(DialogTitle));

            Symbol = result.Symbol;
            Name = result.Name;
            // Assigning SelectedType fires OnSelectedTypeChanged, which resets DecimalPlaces to
            // the type default; the next line then restores the stored value, so this order must
            // be kept.
            SelectedType = result.Type;
            Exchange = result.Exchange;
            DecimalPlaces = result.DecimalPlaces;
            LastPrice = result.LastPrice;
            Cusip = result.Cusip;
            Notes = result.Notes;
            IsActive = result.IsActive;
            OnPropertyChanged(nameof(LastPriceText));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load security: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Whitespace-only values count as empty, and this also drives SaveCommand's CanExecute.
    /// </summary>
    public bool CanSave()
    {
        if (string.IsNullOrWhiteSpace(Symbol)) return false;
        if (string.IsNullOrWhiteSpace(Name)) return false;
        return true;
    }

    /// <summary>
    /// Repeats CanSave's checks but records a message for the first failing field, with Symbol
    /// checked before Name.
    /// </summary>
    private bool ValidateAndSetError()
    {
        ValidationError = null;

        if (string.IsNullOrWhiteSpace(Symbol))
        {
            ValidationError = "Symbol is required.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(Name))
        {
            ValidationError = "Name is required.";
            return false;
        }

        return true;
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task Save()
    {
        if (!ValidateAndSetError())
            return;

        IsLoading = true;
        ClearError();

        try
        {
            // The update command carries no Symbol or Type, so changes to those two fields are not
            // sent in edit mode.
            if (IsEditMode && _editingSecurityId.HasValue)
            {
                var command = new UpdateSecurityCommand
                {
                    SecurityId = _editingSecurityId.Value,
                    Name = Name.Trim(),
                    Exchange = Exchange?.Trim(),
                    DecimalPlaces = DecimalPlaces,
                    Cusip = Cusip?.Trim(),
                    Notes = Notes?.Trim(),
                    IsActive = IsActive,
                    LastPrice = LastPrice
                };

                await _mediator.Send(command);
            }
            else
            {
                var command = new CreateSecurityCommand
                {
                    Symbol = Symbol.Trim(),
                    Name = Name.Trim(),
                    Type = SelectedType,
                    Exchange = Exchange?.Trim(),
                    DecimalPlaces = DecimalPlaces,
                    InitialPrice = LastPrice,
                    Cusip = Cusip?.Trim(),
                    Notes = Notes?.Trim()
                };

                var result = await _mediator.Send(command);
                // Set only on the create path; after an edit, CreatedSecurityId stays null.
                CreatedSecurityId = result.Id;
            }

            // DialogResult is set before closing so the caller reads true. On an exception neither
            // step runs, and the dialog stays open showing the error.
            DialogResult = true;
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to save security: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        CloseAction?.Invoke();
    }

    /// <summary>
    /// Also fires during edit loading, which is why LoadSecurityForEditAsync assigns DecimalPlaces
    /// after the type.
    /// </summary>
    partial void OnSelectedTypeChanged(SecurityType value)
    {
        // Set default decimal places based on type
        DecimalPlaces = value.GetDefaultDecimalPlaces();
    }

    /// <summary>
    /// Keeps the text binding in step when LastPrice is set directly, as during loading.
    /// </summary>
    partial void OnLastPriceChanged(decimal? value)
    {
        OnPropertyChanged(nameof(LastPriceText));
    }
}
