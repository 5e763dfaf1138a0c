/*
 * Handle loads the connection with its linked accounts, then walks the requested mappings. A
 * mapping with no sync, no new account and no target is stored as a skipped or disabled record.
 * One with sync off but a target or a new-account request is dropped. The rest become linked
 * accounts, optionally tied to a new or existing internal account. Every exception, including from
 * the lookup and the save, is caught, logged and turned into a failed result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Links further provider accounts to an existing connection the same way
/// <see cref="CreateBankConnectionCommandHandler"/> links them to a new one; an account already
/// linked to the connection is left as it is. Everything is saved in one unit-of-work commit.
/// </summary>
public class AddLinkedAccountsCommandHandler : IRequestHandler<AddLinkedAccountsCommand, AddLinkedAccountsResult>
{
    private readonly IBankConnectionRepository _connectionRepository;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// The logger is optional, and every log call uses ?. so a missing logger only silences
    /// logging.
    /// </summary>
    private readonly ILogger<AddLinkedAccountsCommandHandler>? _logger;

    public AddLinkedAccountsCommandHandler(
        IBankConnectionRepository connectionRepository,
        ILinkedBankAccountRepository linkedAccountRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<AddLinkedAccountsCommandHandler>? logger = null)
    {
        _connectionRepository = connectionRepository;
        _linkedAccountRepository = linkedAccountRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<AddLinkedAccountsResult> Handle(AddLinkedAccountsCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Linked accounts must be loaded with the connection, since the duplicate check below
            // reads them.
            var connection = await _connectionRepository.GetWithLinkedAccountsAsync(new BankConnectionId(request.BankConnectionId), cancellationToken);
            if (connection is null)
            {
                return AddLinkedAccountsResult.Failed("Bank connection not found.");
            }

            // The dictionary is keyed on ExternalAccountId. Two existing linked accounts sharing
            // one would make ToDictionary throw, and the catch turns that into a failed result.
            var existingByExternalId = connection.LinkedAccounts.ToDictionary(a => a.ExternalAccountId, a => a);
            var newLinkedAccountIds = new List<Guid>();
            var createdInternalAccountIds = new List<Guid>();
            // The map is seeded with the accounts already linked, so the returned map covers the
            // whole connection, not only this call's additions.
            var externalToLinkedMap = existingByExternalId.ToDictionary(p => p.Key, p => p.Value.Id.Value);

            foreach (var mapping in request.AccountMappings)
            {
                if (existingByExternalId.ContainsKey(mapping.ExternalAccountId))
                {
                    _logger?.LogDebug("[BankSync] Account {ExternalId} is already linked to connection {ConnectionId}",
                        mapping.ExternalAccountId, request.BankConnectionId);
                    continue;
                }

                LinkedBankAccount linkedAccount;
                // The record differs by provider: SimpleFIN uses CreateSkipped, while any other
                // provider gets an account from CreateFromPlaid that is then disabled.
                if (!mapping.EnableSync && !mapping.CreateNewAccount && !mapping.InternalAccountId.HasValue)
                {
                    if (connection.Provider == BankProvider.SimpleFIN)
                    {
                        linkedAccount = LinkedBankAccount.CreateSkipped(
                            connection.Id, mapping.ExternalAccountId, mapping.AccountName, mapping.AccountType, mapping.Mask, mapping.CurrencyCode);
                    }
                    else
                    {
                        linkedAccount = LinkedBankAccount.CreateFromPlaid(
                            connection.Id, mapping.ExternalAccountId, mapping.AccountName, mapping.AccountType, mapping.Mask, mapping.Subtype, mapping.CurrencyCode);
                        linkedAccount.Disable();
                    }
                }
                else
                {
                    // With sync off and a target or CreateNewAccount set, nothing is created and
                    // the account is left out of every result list.
                    if (!mapping.EnableSync)
                    {
                        continue;
                    }

                    AccountId? internalAccountId = null;
                    // CreateNewAccount wins when an InternalAccountId is also given.
                    if (mapping.CreateNewAccount)
                    {
                        var accountType = CreateBankConnectionCommandHandler.MapExternalTypeToAccountType(mapping.AccountType, mapping.Subtype);
                        // The currency falls back to USD when FromCode returns null for the given
                        // code.
                        var currency = Currency.FromCode(mapping.CurrencyCode) ?? Currency.USD;
                        // A new account starts at a zero balance in that currency, opened today.
                        // It is named NewAccountName, or else the provider's name, and takes the
                        // connection's institution.
                        var account = Account.Create(
                            name: mapping.NewAccountName ?? mapping.AccountName,
                            accountType: accountType,
                            openingBalance: Money.Zero(currency),
                            openingDate: DateOnly.FromDateTime(DateTime.Today),
                            institution: new Institution(connection.InstitutionName));
                        // The account is only added here; the handler's one SaveChangesAsync after
                        // the loop stores it together with the linked accounts.
                        await _accountRepository.AddAsync(account, cancellationToken);
                        internalAccountId = account.Id;
                        createdInternalAccountIds.Add(account.Id.Value);
                    }
                    else if (mapping.InternalAccountId.HasValue)
                    {
                        internalAccountId = new AccountId(mapping.InternalAccountId.Value);
                    }

                    // Only the SimpleFIN path passes the provider balance; the Plaid path passes
                    // the subtype instead.
                    linkedAccount = connection.Provider == BankProvider.SimpleFIN
                        ? LinkedBankAccount.CreateFromSimpleFin(
                            connection.Id, mapping.ExternalAccountId, mapping.AccountName, mapping.AccountType, mapping.Mask, mapping.CurrencyCode, mapping.Balance)
                        : LinkedBankAccount.CreateFromPlaid(
                            connection.Id, mapping.ExternalAccountId, mapping.AccountName, mapping.AccountType, mapping.Mask, mapping.Subtype, mapping.CurrencyCode);

                    // With sync on but neither a new nor an existing account, the linked account
                    // is saved unattached.
                    if (internalAccountId is not null)
                    {
                        linkedAccount.LinkToAccount(internalAccountId);
                    }
                }

                // Skipped and disabled records from the first branch are added and reported here
                // too.
                await _linkedAccountRepository.AddAsync(linkedAccount, cancellationToken);
                newLinkedAccountIds.Add(linkedAccount.Id.Value);
                externalToLinkedMap[mapping.ExternalAccountId] = linkedAccount.Id.Value;
            }

            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger?.LogInformation("[BankSync] Added {LinkedCount} linked accounts ({CreatedCount} new accounts) to connection {ConnectionId}",
                newLinkedAccountIds.Count, createdInternalAccountIds.Count, request.BankConnectionId);

            return new AddLinkedAccountsResult(true, newLinkedAccountIds, createdInternalAccountIds, externalToLinkedMap);
        }
        catch (Exception ex)
        {
            // The exception text is repeated in the failure message returned to the caller.
            _logger?.LogError(ex, "[BankSync] AddLinkedAccountsCommand failed: {Message}", ex.Message);
            return AddLinkedAccountsResult.Failed($"Failed to add linked accounts: {ex.Message}");
        }
    }
}
