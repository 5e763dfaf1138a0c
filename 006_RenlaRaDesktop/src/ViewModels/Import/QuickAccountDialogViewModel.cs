/*
 * Backs a dialog that creates an account while a file is being imported, filling its fields from
 * what the parsed file reports. The caller runs Initialize first, which copies metadata (or, when
 * there is none, basic file details) into the observable properties. It then builds a suggested
 * name from those properties. Create sends a create-account command through the mediator, and
 * Cancel ends the dialog. Each one records the outcome in DialogResult and reports back through
 * the OnCreated or OnCancelled callback.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for quick account creation dialog during import.
/// Pre-populates from parsed file metadata.
/// </summary>
public partial class QuickAccountDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Null only when built by the parameterless constructor, in which case CreateAsync does
    /// nothing.
    /// </summary>
    private readonly IMediator? _mediator;

    public QuickAccountDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    // Parameterless constructor for XAML design-time
    public QuickAccountDialogViewModel()
    {
        _mediator = null;
    }

    /// <summary>
    /// A change here also raises change notification for CanCreate, and OnAccountNameChanged
    /// re-evaluates the Create command's enabled state.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCreate))]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private decimal _openingBalance;

    /// <summary>
    /// Defaults to today's date when the view model is constructed, and is kept unless the metadata
    /// supplies a start date.
    /// </summary>
    [ObservableProperty]
    private DateOnly _openingDate = DateOnly.FromDateTime(DateTime.Today);

    [ObservableProperty]
    private AccountType _accountType;

    [ObservableProperty]
    private string? _accountNumber;

    [ObservableProperty]
    private string? _institutionName;

    public string AccountTypeDisplay => AccountType.ToString();

    /// <summary>
    /// Shows the stored digits behind a mask, so "1234" displays as "****1234".
    /// </summary>
    public string AccountNumberDisplay =>
        !string.IsNullOrEmpty(AccountNumber) ? $"****{AccountNumber}" : "Not specified";

    public string InstitutionDisplay =>
        !string.IsNullOrEmpty(InstitutionName) ? InstitutionName : "Not specified";

    public bool HasInstitutionInfo => !string.IsNullOrEmpty(InstitutionName);

    public bool CanCreate => !string.IsNullOrWhiteSpace(AccountName);

    /// <summary>
    /// Stays null until Create succeeds (true) or Cancel runs (false). A failed create leaves it
    /// unchanged.
    /// </summary>
    public bool? DialogResult { get; private set; }
    public Action<Guid>? OnCreated { get; set; }
    public Action? OnCancelled { get; set; }

    partial void OnAccountNameChanged(string value)
    {
        CreateCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Initialize the dialog with data from file parsing.
    /// </summary>
    public void Initialize(ImportFileInfo importFile)
    {
        // A null file skips all pre-population but still raises the display notifications below.
        if (importFile != null)
        {
            var metadata = importFile.Metadata;
            if (metadata != null)
            {
                // Pre-populate from metadata
                OpeningBalance = metadata.BeginningBalance ?? 0m;
                // Assigns the default account type when the metadata type is missing or doesn't
                // parse as an AccountType name, since TryParse is only attempted then.
                if (metadata.StartDate.HasValue)
                {
                    OpeningDate = metadata.StartDate.Value;
                }

                // Account type
                if (!string.IsNullOrEmpty(metadata.AccountType) &&
                    Enum.TryParse<AccountType>(metadata.AccountType, out var accountType))
                {
                    AccountType = accountType;
                }

                // Account number
                if (!string.IsNullOrEmpty(metadata.AccountLast4))
                {
                    AccountNumber = metadata.AccountLast4;
                }

                // Institution
                if (!string.IsNullOrEmpty(metadata.InstitutionName) &&
                    metadata.InstitutionName != "B1")
                {
                    // The literal "B1" is never taken as an institution name.
                    InstitutionName = metadata.InstitutionName;
                }

                // Suggested name
                if (!string.IsNullOrEmpty(metadata.SuggestedAccountName))
                {
                    AccountName = metadata.SuggestedAccountName;
                }
                else
                {
                    // Runs after type, number and institution are set, because
                    // GenerateSuggestedName reads those properties.
                    AccountName = GenerateSuggestedName();
                }
            }
            else
            {
                // Fallback to basic importFile info
                if (!string.IsNullOrEmpty(importFile.DetectedAccountType) &&
                    Enum.TryParse<AccountType>(importFile.DetectedAccountType, out var accountType))
                {
                    AccountType = accountType;
                }

                if (!string.IsNullOrEmpty(importFile.AccountInFile))
                {
                    // Extract account number from formats like "**** 1234"
                    var match = System.Text.RegularExpressions.Regex.Match(
                        importFile.AccountInFile, @"\*{4}(\d{4})");
                    // Matches four asterisks directly followed by four digits and keeps only the
                    // digits. If nothing matches, AccountNumber stays unset.
                    if (match.Success)
                    {
                        AccountNumber = match.Groups[1].Value;
                    }
                }

                AccountName = GenerateSuggestedName();
            }
        }

        // Notify display properties
        OnPropertyChanged(nameof(AccountTypeDisplay));
        // These computed properties have no notify attributes on their backing fields, so the view
        // sees their new values only through these explicit calls.
        OnPropertyChanged(nameof(AccountNumberDisplay));
        OnPropertyChanged(nameof(InstitutionDisplay));
        OnPropertyChanged(nameof(HasInstitutionInfo));
    }

    /// <summary>
    /// Joins institution, type and masked number with spaces. For example, no institution, the
    /// type's name and number "1234" give "&lt;type name&gt; ****1234".
    /// </summary>
    private string GenerateSuggestedName()
    {
        var parts = new List<string>();

        if (!string.IsNullOrEmpty(InstitutionName) && InstitutionName != "B1")
        {
            parts.Add(InstitutionName);
        }

        // The type is always added, so parts is never empty here.
        parts.Add(AccountType.ToString());

        if (!string.IsNullOrEmpty(AccountNumber))
        {
            parts.Add($"****{AccountNumber}");
        }

        return parts.Count > 0 ? string.Join(" ", parts) : $"Imported {AccountType}";
    }

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task CreateAsync()
    {
        // Also guards direct calls, since the command's CanExecute only governs binding-driven
        // invocation.
        if (!CanCreate || _mediator == null) return;

        try
        {
            // Only name, type, derived financial class, balance and date are sent. AccountNumber
            // and InstitutionName feed display and the suggested name only.
            var request = new CreateAccountRequest
            {
                Name = AccountName,
                Type = AccountType,
                FinancialClass = AccountType.GetDefaultFinancialClass(),
                OpeningBalance = OpeningBalance,
                OpeningDate = OpeningDate,
                UsageType = UsageType.Both
            };

            var accountId = await _mediator.Send(new CreateAccountCommand(request));

            // Set before the callback so a handler that closes the dialog can already read the
            // result.
            DialogResult = true;
            OnCreated?.Invoke(accountId);
        }
        catch (Exception ex)
        {
            // On failure the error goes to the base view model's SetError, and neither
            // DialogResult nor OnCreated is touched, so the dialog can be retried.
            SetError($"Failed to create account: {ex.Message}");
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancelled?.Invoke();
    }
}
