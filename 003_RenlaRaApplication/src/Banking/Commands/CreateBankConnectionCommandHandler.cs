/*
 * Records a new bank connection and the accounts linked to it. The request's access token is
 * encrypted and a connection is built for the request's provider. Each account mapping is then
 * handled in one of three ways. A mapping with sync off, no new-account request and no internal id
 * is stored as a skipped linked account. Any other mapping with sync off is dropped. A mapping
 * with sync on gets a linked account, tied to a new or existing internal account when the mapping
 * asks for one. One SaveChangesAsync at the end commits every add, and any exception is returned
 * as a failed result rather than rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Banking.Commands;

public class CreateBankConnectionCommandHandler : IRequestHandler<CreateBankConnectionCommand, CreateBankConnectionResult>
{
    private readonly IBankConnectionRepository _connectionRepository;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly RenlaRa.Domain.Accounts.IAccountRepository _accountRepository;
    private readonly ITokenEncryptionService _tokenEncryption;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional; every log call goes through ?. so the handler runs unchanged when no logger is
    /// supplied.
    /// </summary>
    private readonly ILogger<CreateBankConnectionCommandHandler>? _logger;

    public CreateBankConnectionCommandHandler(
        IBankConnectionRepository connectionRepository,
        ILinkedBankAccountRepository linkedAccountRepository,
        RenlaRa.Domain.Accounts.IAccountRepository accountRepository,
        ITokenEncryptionService tokenEncryption,
        IUnitOfWork unitOfWork,
        ILogger<CreateBankConnectionCommandHandler>? logger = null)
    {
        _connectionRepository = connectionRepository;
        _linkedAccountRepository = linkedAccountRepository;
        _accountRepository = accountRepository;
        _tokenEncryption = tokenEncryption;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<CreateBankConnectionResult> Handle(
        CreateBankConnectionCommand request,
        CancellationToken cancellationToken)
    {
        _logger?.LogInformation(
            "[BankSync] CreateBankConnectionCommand started: Provider={Provider}, Institution={Institution}",
            request.Provider, request.InstitutionName);

        // Every step is inside this try, so any exception, including an OperationCanceledException
        // from an awaited call, ends up as a Failed result rather than reaching the caller.
        try
        {
            // Encrypt the access token
            var encryptedToken = _tokenEncryption.Encrypt(request.AccessToken);
            _logger?.LogDebug("[BankSync] Access token encrypted, creating BankConnection...");

            // Create bank connection based on provider
            BankConnection connection = request.Provider switch
            {
                BankProvider.SimpleFIN => BankConnection.CreateSimpleFinConnection(
                    request.InstitutionName,
                    request.InstitutionId,
                    encryptedToken),
                _ => BankConnection.CreatePlaidConnection(
                    request.InstitutionName,
                    request.InstitutionId,
                    encryptedToken)
            };

            // The switch above sends every provider other than SimpleFIN to the Plaid factory. The
            // connection's Id comes from that factory, so the linked accounts below can reference
            // it before anything is saved.
            await _connectionRepository.AddAsync(connection, cancellationToken);
            _logger?.LogInformation("[BankSync] BankConnection created: Id={ConnectionId}, Provider={Provider}",
                connection.Id.Value, connection.Provider);

            // Ids of every linked account created, skipped ones included.
            var linkedAccountIds = new List<Guid>();
            // Ids of only the internal accounts created for mappings with CreateNewAccount set.
            var createdInternalAccountIds = new List<Guid>();
            // Keyed by external account id; if two mappings share an external id, the later linked
            // id overwrites the earlier one here, while linkedAccountIds keeps both.
            var externalToLinkedMap = new Dictionary<string, Guid>();

            foreach (var mapping in request.AccountMappings)
            {
                _logger?.LogDebug("[BankSync] Processing mapping: ExternalId={ExternalId}, Name={Name}, CreateNew={CreateNew}, EnableSync={EnableSync}",
                    mapping.ExternalAccountId, mapping.AccountName, mapping.CreateNewAccount, mapping.EnableSync);

                // If EnableSync is false and CreateNewAccount is false (SKIP), create a skipped LinkedBankAccount
                if (!mapping.EnableSync && !mapping.CreateNewAccount && !mapping.InternalAccountId.HasValue)
                {
                    // Reached only when sync is off, no new account is wanted and no existing
                    // internal account is given, so the external account is recorded without being
                    // linked to anything.
                    LinkedBankAccount skippedAccount;

                    if (request.Provider == BankProvider.SimpleFIN)
                    {
                        skippedAccount = LinkedBankAccount.CreateSkipped(
                            connection.Id,
                            mapping.ExternalAccountId,
                            mapping.AccountName,
                            mapping.AccountType,
                            mapping.Mask,
                            mapping.CurrencyCode);
                    }
                    else
                    {
                        skippedAccount = LinkedBankAccount.CreateFromPlaid(
                            connection.Id,
                            mapping.ExternalAccountId,
                            mapping.AccountName,
                            mapping.AccountType,
                            mapping.Mask,
                            mapping.Subtype,
                            mapping.CurrencyCode);
                        // For Plaid the skipped record is built with the regular Plaid factory and
                        // then disabled.
                        skippedAccount.Disable();
                    }

                    await _linkedAccountRepository.AddAsync(skippedAccount, cancellationToken);
                    linkedAccountIds.Add(skippedAccount.Id.Value);
                    // Skipped accounts are still returned in the id list and the map, so the
                    // caller can resolve their external ids.
                    externalToLinkedMap[mapping.ExternalAccountId] = skippedAccount.Id.Value;

                    _logger?.LogInformation("[BankSync] Created SKIPPED LinkedBankAccount: Id={Id}, ExternalId={ExternalId}, Name={Name}",
                        skippedAccount.Id.Value, mapping.ExternalAccountId, mapping.AccountName);
                    continue;
                }

                // Skip remaining mappings that have sync disabled
                if (!mapping.EnableSync)
                {
                    // Reached when sync is off but CreateNewAccount or InternalAccountId is set:
                    // nothing is created, the mapping is absent from all result collections, and a
                    // CreateNewAccount request is ignored.
                    _logger?.LogDebug("[BankSync] Skipping non-sync mapping: {ExternalId}", mapping.ExternalAccountId);
                    continue;
                }

                // Stays null when the mapping neither creates an account nor names an existing
                // one, leaving the linked account below unlinked.
                AccountId? internalAccountId = null;

                // Create internal account if requested
                if (mapping.CreateNewAccount)
                {
                    // For example, type "depository" with subtype "savings" becomes
                    // AccountType.Savings.
                    var accountType = MapExternalTypeToAccountType(mapping.AccountType, mapping.Subtype);
                    // NewAccountName, when given, replaces the bank's account name for the
                    // internal account only; the linked account keeps AccountName.
                    var accountName = mapping.NewAccountName ?? mapping.AccountName;
                    // A currency code that FromCode cannot resolve to a value falls back to USD.
                    var currency = Currency.FromCode(mapping.CurrencyCode) ?? Currency.USD;

                    // New internal accounts start with a zero balance in the mapped currency,
                    // opened on the server's current local date, under the request's institution
                    // name.
                    var account = Account.Create(
                        name: accountName,
                        accountType: accountType,
                        openingBalance: Money.Zero(currency),
                        openingDate: DateOnly.FromDateTime(DateTime.Today),
                        institution: new Institution(request.InstitutionName));

                    await _accountRepository.AddAsync(account, cancellationToken);
                    internalAccountId = account.Id;
                    createdInternalAccountIds.Add(account.Id.Value);

                    _logger?.LogInformation("[BankSync] Created internal Account: Id={AccountId}, Name={Name}, Type={Type}",
                        account.Id.Value, accountName, accountType);
                }
                else if (mapping.InternalAccountId.HasValue)
                {
                    // The caller-supplied id is wrapped as-is; this handler does not check that
                    // the account exists.
                    internalAccountId = new AccountId(mapping.InternalAccountId.Value);
                    _logger?.LogDebug("[BankSync] Linking to existing Account: {AccountId}", mapping.InternalAccountId);
                }

                // Create linked bank account
                LinkedBankAccount linkedAccount;

                if (request.Provider == BankProvider.SimpleFIN)
                {
                    // Only the SimpleFIN factory receives the mapping's Balance; the Plaid factory
                    // receives Subtype instead.
                    linkedAccount = LinkedBankAccount.CreateFromSimpleFin(
                        connection.Id,
                        mapping.ExternalAccountId,
                        mapping.AccountName,
                        mapping.AccountType,
                        mapping.Mask,
                        mapping.CurrencyCode,
                        mapping.Balance);
                }
                else
                {
                    linkedAccount = LinkedBankAccount.CreateFromPlaid(
                        connection.Id,
                        mapping.ExternalAccountId,
                        mapping.AccountName,
                        mapping.AccountType,
                        mapping.Mask,
                        mapping.Subtype,
                        mapping.CurrencyCode);
                }

                if (internalAccountId is not null)
                {
                    // Links only when an internal account was created or named above.
                    linkedAccount.LinkToAccount(internalAccountId);
                }

                await _linkedAccountRepository.AddAsync(linkedAccount, cancellationToken);
                linkedAccountIds.Add(linkedAccount.Id.Value);
                externalToLinkedMap[mapping.ExternalAccountId] = linkedAccount.Id.Value;

                _logger?.LogInformation("[BankSync] Created LinkedBankAccount: Id={LinkedId}, ExternalId={ExternalId}, InternalId={InternalId}",
                    linkedAccount.Id.Value, mapping.ExternalAccountId, internalAccountId?.Value);
            }

            // The single save covers the connection, every linked account and every internal
            // account added in the loop; if it throws, the catch below returns a failure.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger?.LogInformation(
                "[BankSync] CreateBankConnectionCommand completed: ConnectionId={ConnectionId}, LinkedAccounts={LinkedCount}, CreatedAccounts={CreatedCount}",
                connection.Id.Value, linkedAccountIds.Count, createdInternalAccountIds.Count);

            // Returns the connection id with the three collections built in the loop.
            return CreateBankConnectionResult.Ok(connection.Id.Value, linkedAccountIds, createdInternalAccountIds, externalToLinkedMap);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankSync] CreateBankConnectionCommand failed: {Message}", ex.Message);
            // Includes only one level of inner exception; for example, an outer message "A" with
            // inner message "B" gives "A -> B".
            var message = ex.InnerException is not null
                ? $"{ex.Message} -> {ex.InnerException.Message}"
                : ex.Message;
            return CreateBankConnectionResult.Failed($"Failed to create bank connection: {message}");
        }
    }

    /// <summary>
    /// Converts a provider's account type and subtype into the domain AccountType. A string
    /// matching an enum name, ignoring case, wins first. Otherwise the lowercased type picks a
    /// family and the subtype refines it. For example, ("investment", "roth 401k") gives
    /// Account401k, and ("loan", "home equity") gives HELOC.
    /// </summary>
    internal static AccountType MapExternalTypeToAccountType(string externalType, string? subtype)
    {
        // Try to parse direct mapping first (handles new extended types)
        if (Enum.TryParse<AccountType>(externalType, ignoreCase: true, out var directType))
        {
            // For example, "Checking" or "checking" returns here without consulting the subtype.
            return directType;
        }

        // Handle provider-specific type strings
        var lowerType = externalType.ToLowerInvariant();
        // A null subtype becomes "", which falls to the default arm of every nested switch; for
        // example, ("depository", null) gives Checking.
        var lowerSubtype = subtype?.ToLowerInvariant() ?? "";

        // Because the enum parse runs first, any wizard label that equals an enum name never
        // reaches this switch. Any type string not listed here, such as "other", maps to
        // OtherAsset.
        return lowerType switch
        {
            // Depository accounts
            "depository" => lowerSubtype switch
            {
                "checking" => AccountType.Checking,
                "savings" => AccountType.Savings,
                "money market" => AccountType.MoneyMarket,
                "cd" => AccountType.Savings,
                "paypal" => AccountType.Checking,
                "cash management" => AccountType.Checking,
                _ => AccountType.Checking
            },

            // Credit accounts
            "credit" => lowerSubtype switch
            {
                "credit card" => AccountType.CreditCard,
                _ => AccountType.CreditCard
            },

            // Investment accounts - detailed subtypes from Plaid
            "investment" => lowerSubtype switch
            {
                "401a" => AccountType.Account401k,
                "401k" => AccountType.Account401k,
                "403b" => AccountType.Account403b,
                "457b" => AccountType.Account401k,
                "529" => AccountType.Plan529,
                "brokerage" => AccountType.Brokerage,
                "cash isa" => AccountType.Brokerage,
                "crypto exchange" => AccountType.CryptoWallet,
                "education savings account" => AccountType.Plan529,
                "fixed annuity" => AccountType.Brokerage,
                "gic" => AccountType.Brokerage,
                "health reimbursement arrangement" => AccountType.HSA,
                "hsa" => AccountType.HSA,
                "ira" => AccountType.TraditionalIRA,
                "isa" => AccountType.Brokerage,
                "keogh" => AccountType.TraditionalIRA,
                "lif" => AccountType.TraditionalIRA,
                "life insurance" => AccountType.OtherAsset,
                "lira" => AccountType.TraditionalIRA,
                "lrif" => AccountType.TraditionalIRA,
                "lrsp" => AccountType.TraditionalIRA,
                "non-custodial wallet" => AccountType.CryptoWallet,
                "non-taxable brokerage account" => AccountType.Brokerage,
                "other" => AccountType.Brokerage,
                "other annuity" => AccountType.Brokerage,
                "other insurance" => AccountType.OtherAsset,
                "pension" => AccountType.Account401k,
                "prif" => AccountType.TraditionalIRA,
                "profit sharing plan" => AccountType.Account401k,
                "qshr" => AccountType.Brokerage,
                "rdsp" => AccountType.Plan529,
                "resp" => AccountType.Plan529,
                "retirement" => AccountType.TraditionalIRA,
                "rlif" => AccountType.TraditionalIRA,
                "roth" => AccountType.RothIRA,
                "roth 401k" => AccountType.Account401k,
                "rrif" => AccountType.TraditionalIRA,
                "rrsp" => AccountType.TraditionalIRA,
                "sarsep" => AccountType.TraditionalIRA,
                "sep ira" => AccountType.TraditionalIRA,
                "simple ira" => AccountType.TraditionalIRA,
                "sipp" => AccountType.TraditionalIRA,
                "stock plan" => AccountType.RSU,
                "thrift savings plan" => AccountType.Account401k,
                "tfsa" => AccountType.Brokerage,
                "trust" => AccountType.Brokerage,
                "ugma" => AccountType.Brokerage,
                "utma" => AccountType.Brokerage,
                "variable annuity" => AccountType.Brokerage,
                _ => AccountType.Brokerage
            },

            // Loan accounts
            "loan" => lowerSubtype switch
            {
                "auto" => AccountType.AutoLoan,
                "business" => AccountType.PersonalLoan,
                "commercial" => AccountType.PersonalLoan,
                "construction" => AccountType.Mortgage,
                "consumer" => AccountType.PersonalLoan,
                "home equity" => AccountType.HELOC,
                "line of credit" => AccountType.LineOfCredit,
                "loan" => AccountType.PersonalLoan,
                "mortgage" => AccountType.Mortgage,
                "overdraft" => AccountType.LineOfCredit,
                "student" => AccountType.StudentLoan,
                _ => AccountType.PersonalLoan
            },

            // Display labels the bank setup wizard sends (the adapters' account type labels)
            "money market" => AccountType.MoneyMarket,
            "cd" => AccountType.Savings,
            "credit card" => AccountType.CreditCard,
            "auto loan" => AccountType.AutoLoan,
            "student loan" => AccountType.StudentLoan,
            "401(k)" => AccountType.Account401k,
            "ira" => AccountType.TraditionalIRA,

            _ => AccountType.OtherAsset
        };
    }
}
