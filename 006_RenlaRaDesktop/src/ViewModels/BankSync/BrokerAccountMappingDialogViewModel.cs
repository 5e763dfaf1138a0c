/*
 * A dialog view model that lets the user pair each externally discovered brokerage account with an
 * existing internal investment account, or with a new account created on save. InitializeAsync
 * must run first. It loads accounts through the mediator, builds one shared option list headed by
 * a create-new entry, and makes one mapping row per discovered account with that entry
 * preselected. SaveAsync walks the rows, creates accounts where asked, and passes a list of
 * external-to-internal pairs to OnCompleted, while Cancel only raises OnCancelled. Failures in
 * either step are shown through DialogErrorMessage rather than rethrown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Accounts;
using AccountType = RenlaRa.Domain.Accounts.AccountType;

namespace RenlaRa.Desktop.ViewModels.BankSync;

public partial class BrokerAccountMappingDialogViewModel : ViewModelBase
{
    private readonly IScopedMediator _mediator;
    private readonly IReadOnlyList<ExternalBrokerAccount> _discoveredAccounts;
    private readonly ILogger? _logger;
    /// <summary>
    /// Keyed by the row object and kept for the dialog's lifetime, so a retried save can find
    /// accounts that an earlier failed attempt already created.
    /// </summary>
    private readonly Dictionary<BrokerAccountMappingItem, Guid> _createdAccountIds = [];

    public Action<List<BrokerSyncAccountInfo>>? OnCompleted { get; set; }
    public Action? OnCancelled { get; set; }

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private string _dialogErrorMessage = string.Empty;

    /// <summary>
    /// Computed and not raised automatically, so every place that sets DialogErrorMessage also
    /// calls OnPropertyChanged for this name.
    /// </summary>
    public bool HasDialogError => !string.IsNullOrEmpty(DialogErrorMessage);

    public ObservableCollection<BrokerAccountMappingItem> AccountMappings { get; } = [];
    public ObservableCollection<BrokerMappingOption> ExistingAccounts { get; } = [];

    public BrokerAccountMappingDialogViewModel(
        IScopedMediator mediator,
        IReadOnlyList<ExternalBrokerAccount> discoveredAccounts,
        Guid? existingConnectionId = null,
        ILogger? logger = null)
    {
        _mediator = mediator;
        _discoveredAccounts = discoveredAccounts;
        _logger = logger;
    }

    public async Task InitializeAsync()
    {
        try
        {
            var accounts = await _mediator.Send(new GetAllAccountsQuery(IncludeClosed: true, IncludeArchived: false));

            // Only accounts whose type string matches one of these four names exactly
            // (case-sensitive) are offered as mapping targets.
            var investmentTypeNames = new[] { "Brokerage", "TraditionalIRA", "RothIRA", "Account401k" };
            // Added before any real account so it sits at index 0, which the First() call below
            // relies on as each row's default selection.
            ExistingAccounts.Add(new BrokerMappingOption
            {
                Id = null,
                Name = "+ Create New Account",
                IsCreateNew = true
            });

            foreach (var account in accounts
                .Where(a => investmentTypeNames.Contains(a.AccountType))
                .OrderBy(a => a.Name))
            {
                ExistingAccounts.Add(new BrokerMappingOption
                {
                    Id = account.Id,
                    Name = account.Name,
                    AccountType = account.AccountType.ToString(),
                    Balance = account.CurrentBalance
                });
            }

            foreach (var discovered in _discoveredAccounts)
            {
                // Missing values get defaults, and the institution fallback differs per field.
                // With a null institution and name "Main", InstitutionName becomes "SnapTrade" but
                // NewAccountName becomes "Brokerage - Main". Every row shares the same
                // ExistingAccounts instance.
                var mappingItem = new BrokerAccountMappingItem
                {
                    ExternalId = discovered.ExternalId,
                    ExternalName = discovered.Name,
                    InstitutionName = discovered.InstitutionName ?? "SnapTrade",
                    AccountType = discovered.AccountType ?? "Brokerage",
                    TotalValue = discovered.TotalValue ?? 0,
                    Currency = discovered.Currency,
                    NewAccountName = $"{discovered.InstitutionName ?? "Brokerage"} - {discovered.Name}",
                    AvailableAccounts = ExistingAccounts,
                    SelectedAccount = ExistingAccounts.First()
                };

                AccountMappings.Add(mappingItem);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BrokerAccountMappingDialog] Failed to initialize");
            DialogErrorMessage = "Failed to load accounts. Please try again.";
            OnPropertyChanged(nameof(HasDialogError));
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Stays true for the whole save and is reset in the finally block, even when an exception
        // ends the loop early.
        IsSaving = true;
        DialogErrorMessage = string.Empty;
        // Clears any error from an earlier attempt before retrying.
        OnPropertyChanged(nameof(HasDialogError));

        _logger?.LogInformation("[BrokerAccountMappingDialog] SaveAsync started with {Count} mappings", AccountMappings.Count);

        try
        {
            var accountInfos = new List<BrokerSyncAccountInfo>();

            foreach (var mapping in AccountMappings)
            {
                Guid internalId;

                // Accounts created by an earlier attempt are remembered per row, so saving again
                // after a failure reuses them instead of creating them a second time.
                if (mapping.SelectedAccount?.IsCreateNew == true && _createdAccountIds.TryGetValue(mapping, out var createdId))
                {
                    internalId = createdId;
                }
                else if (mapping.SelectedAccount?.IsCreateNew == true)
                {
                    // The broker's free-text type decides the new account's type, and its
                    // financial class follows from that type.
                    var accountType = ParseAccountType(mapping.AccountType);
                    var request = new CreateAccountRequest
                    {
                        Name = mapping.NewAccountName,
                        Type = accountType,
                        FinancialClass = accountType.GetDefaultFinancialClass(),
                        CurrencyCode = mapping.Currency,
                        OpeningBalance = 0,
                        InstitutionName = mapping.InstitutionName
                    };

                    internalId = await _mediator.Send(new CreateAccountCommand(request));
                    // Recorded immediately after each creation, so if a later row throws, this
                    // row's account is reused on the next save instead of being duplicated.
                    _createdAccountIds[mapping] = internalId;
                    _logger?.LogDebug("[BrokerAccountMappingDialog] Created account: {Name} (ID: {Id})",
                        mapping.NewAccountName, internalId);
                }
                else if (mapping.SelectedAccount?.Id != null)
                {
                    internalId = mapping.SelectedAccount.Id.Value;
                    _logger?.LogDebug("[BrokerAccountMappingDialog] Mapped {External} to existing {Internal}",
                        mapping.ExternalName, mapping.SelectedAccount.Name);
                }
                else
                {
                    // A row with no selection is left out of the result entirely.
                    continue;
                }

                // A new id is generated on every save attempt; unlike created account ids, it is
                // not kept across retries.
                var mappingId = Guid.NewGuid();

                accountInfos.Add(new BrokerSyncAccountInfo(
                    mapping.ExternalId,
                    mapping.ExternalName,
                    internalId,
                    mappingId
                ));
            }

            _logger?.LogInformation("[BrokerAccountMappingDialog] Completed with {Count} accounts to sync", accountInfos.Count);
            // Reached only when every row was processed without an exception; the list can be
            // empty if no row had a selection.
            OnCompleted?.Invoke(accountInfos);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BrokerAccountMappingDialog] Save failed");
            // The raw exception message is shown to the user as part of the dialog error.
            DialogErrorMessage = $"Failed to save: {ex.Message}";
            OnPropertyChanged(nameof(HasDialogError));
        }
        finally
        {
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    private static AccountType ParseAccountType(string type)
    {
        // The input is lower-cased before matching, so "Roth IRA" becomes "roth ira" and maps to
        // RothIRA. Any unrecognised text, such as "margin", falls back to Brokerage.
        return type.ToLowerInvariant() switch
        {
            "brokerage" or "taxable" => AccountType.Brokerage,
            "401k" or "401(k)" => AccountType.Account401k,
            "403b" or "403(b)" => AccountType.Account403b,
            "ira" or "traditional ira" => AccountType.TraditionalIRA,
            "roth" or "roth ira" => AccountType.RothIRA,
            "hsa" => AccountType.HSA,
            _ => AccountType.Brokerage
        };
    }

}

public partial class BrokerAccountMappingItem : ObservableObject
{
    public string ExternalId { get; set; } = string.Empty;
    public string ExternalName { get; set; } = string.Empty;
    public string InstitutionName { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public decimal TotalValue { get; set; }
    public string Currency { get; set; } = "USD";

    [ObservableProperty]
    private string _newAccountName = string.Empty;

    [ObservableProperty]
    private BrokerMappingOption? _selectedAccount;

    /// <summary>
    /// Declared non-null but stays null until assigned; InitializeAsync assigns the dialog's shared
    /// option list.
    /// </summary>
    public ObservableCollection<BrokerMappingOption> AvailableAccounts { get; set; } = null!;

    public bool IsCreatingNew => SelectedAccount?.IsCreateNew == true;

    /// <summary>
    /// IsCreatingNew is derived from SelectedAccount, so this generated hook raises its change
    /// notification whenever the selection changes.
    /// </summary>
    partial void OnSelectedAccountChanged(BrokerMappingOption? value)
    {
        OnPropertyChanged(nameof(IsCreatingNew));
    }
}

/// <summary>
/// One selectable target in a row's account list. The create-new entry has a null Id and
/// IsCreateNew set.
/// </summary>
public class BrokerMappingOption
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? AccountType { get; set; }
    public decimal Balance { get; set; }
    public bool IsCreateNew { get; set; }

    /// <summary>
    /// Lets controls that display the object directly show the account name.
    /// </summary>
    public override string ToString() => Name;
}
