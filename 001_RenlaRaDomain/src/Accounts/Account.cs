using RenlaRa.Domain.Accounts.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Aggregate Root: Represents a financial account (checking, savings, credit card, etc.).
/// </summary>
public class Account : AggregateRoot<AccountId>
{
    public string Name { get; private set; }
    public AccountType AccountType { get; private set; }
    public FinancialClass FinancialClass { get; private set; }
    public Institution? Institution { get; private set; }
    public AccountNumber? AccountNumber { get; private set; }
    public Currency Currency { get; private set; }
    public Money OpeningBalance { get; private set; }
    public DateOnly OpeningDate { get; private set; }
    public Money CurrentBalance { get; private set; }
    public UsageType UsageType { get; private set; }
    public BusinessId? BusinessId { get; private set; }
    public AccountStatus Status { get; private set; }
    public int DisplayOrder { get; private set; }
    public AccountGroupId? GroupId { get; private set; }
    public string? Notes { get; private set; }

    /// <summary>
    /// If true, statement amounts should be negated before creating transactions.
    /// Useful for bank accounts where charges appear as positive values in statements.
    /// </summary>
    public bool NegateStatementAmounts { get; private set; }

    /// <summary>
    /// Whether this account is included in net worth calculations.
    /// Default is true. Set to false to exclude from net worth.
    /// </summary>
    public bool IncludeInNetWorth { get; private set; } = true;

    /// <summary>
    /// Whether this account is shown in the Banking Center view.
    /// Default is true.
    /// </summary>
    public bool ShowInBanking { get; private set; } = true;

    public BankConnectionId? BankConnectionId { get; private set; }
    public DateTime? LastSyncDate { get; private set; }

    /// <summary>
    /// JSON storage for type-specific data (CreditCardData, InvestmentAccountData, etc.)
    /// </summary>
    public string? TypeSpecificDataJson { get; private set; }

    /// <summary>
    /// URL for the account's online login page.
    /// Used by the Statement Downloader to navigate to the bank/credit card site.
    /// </summary>
    public string? AccountUrl { get; private set; }

    /// <summary>
    /// Encrypted username for quick login to the account's online site.
    /// The encryption uses Windows DPAPI (user-level encryption).
    /// Stored securely in the database.
    /// </summary>
    public string? UserNameEncrypted { get; private set; }

    /// <summary>
    /// Encrypted password for quick login to the account's online site.
    /// The encryption uses Windows DPAPI (user-level encryption).
    /// Stored securely in the database.
    /// </summary>
    public string? PasswordEncrypted { get; private set; }

    /// <summary>
    /// The last successful statement download folder.
    /// Used by the Statement Downloader to remember where to save downloaded statements.
    /// Stored as full path.
    /// </summary>
    public string? StatementDownloadFolder { get; private set; }

    /// <summary>
    /// The filename used for the last statement download.
    /// Used to generate duplicate filenames with incremental numbers.
    /// </summary>
    public string? LastStatementFileName { get; private set; }

    // EF Core constructor
    private Account() : base() { }

    /// <summary>
    /// Creates a new bank account with opening balance.
    /// </summary>
    public Account(
        AccountId id,
        string name,
        AccountType accountType,
        FinancialClass financialClass,
        Money openingBalance,
        DateOnly openingDate)
        : base(id)
    {
        // A null name or balance is rejected before any state is set, and the opening date is
        // compared with the local date, so a date equal to today is allowed.
        Guard.NotNullOrWhiteSpace(name);
        Guard.NotNull(openingBalance);
        Guard.Require(openingDate <= DateOnly.FromDateTime(DateTime.Today),
            "Opening date cannot be in the future.");

        Name = name;
        AccountType = accountType;
        FinancialClass = financialClass;
        // The account currency is taken from the opening balance and never changes afterwards, and
        // UpdateBalance rejects any other currency.
        Currency = openingBalance.Currency;
        OpeningBalance = openingBalance;
        OpeningDate = openingDate;
        // The current balance starts equal to the opening balance; later changes come only through
        // UpdateBalance.
        CurrentBalance = openingBalance;
        Status = AccountStatus.Active;
        UsageType = UsageType.Personal;

        // The created event is raised in the constructor, so it also fires for every factory
        // method below.
        AddDomainEvent(new AccountCreatedEvent(Id, Name, AccountType, FinancialClass, OpeningBalance));
    }

    /// <summary>
    /// Creates a new account of the given type.
    /// </summary>
    public static Account Create(
        string name,
        AccountType accountType,
        Money openingBalance,
        DateOnly openingDate,
        Institution? institution = null)
    {
        // The financial class comes from the account type's default here, while the checking,
        // savings, credit card and investment factories set it directly.
        var account = new Account(
            AccountId.New(),
            name,
            accountType,
            accountType.GetDefaultFinancialClass(),
            openingBalance,
            openingDate);

        // The institution is set after construction, so an account created with one also raises an
        // institution-updated event and bumps its version.
        if (institution is not null)
            account.UpdateInstitution(institution);

        return account;
    }

    /// <summary>
    /// Creates a new checking account.
    /// </summary>
    public static Account CreateChecking(
        string name,
        Money openingBalance,
        DateOnly openingDate,
        Institution? institution = null)
    {
        var account = new Account(
            AccountId.New(),
            name,
            AccountType.Checking,
            FinancialClass.Asset,
            openingBalance,
            openingDate);

        if (institution is not null)
            account.UpdateInstitution(institution);

        return account;
    }

    /// <summary>
    /// Creates a new savings account.
    /// </summary>
    public static Account CreateSavings(
        string name,
        Money openingBalance,
        DateOnly openingDate,
        Institution? institution = null)
    {
        var account = new Account(
            AccountId.New(),
            name,
            AccountType.Savings,
            FinancialClass.Asset,
            openingBalance,
            openingDate);

        if (institution is not null)
            account.UpdateInstitution(institution);

        return account;
    }

    /// <summary>
    /// Creates a credit card account (liability).
    /// </summary>
    public static Account CreateCreditCard(
        string name,
        DateOnly openingDate,
        Currency? currency = null)
    {
        // Credit cards always open at zero, in USD unless another currency is passed.
        var curr = currency ?? Currency.USD;
        return new Account(
            AccountId.New(),
            name,
            AccountType.CreditCard,
            FinancialClass.Liability,
            Money.Zero(curr),
            openingDate);
    }

    /// <summary>
    /// Creates an investment account.
    /// </summary>
    public static Account CreateInvestment(
        string name,
        AccountType investmentType,
        DateOnly openingDate,
        Money? openingBalance = null)
    {
        // The type is checked before building, so a non-investment type fails without creating an
        // account.
        Guard.Require(investmentType.IsInvestmentAccount(),
            $"{investmentType} is not a valid investment account type.");

        // A missing opening balance becomes zero USD, which fixes the account currency to USD.
        var balance = openingBalance ?? Money.Zero(Currency.USD);
        return new Account(
            AccountId.New(),
            name,
            investmentType,
            FinancialClass.Asset,
            balance,
            openingDate);
    }

    /// <summary>
    /// Renames the account.
    /// </summary>
    public void Rename(string newName)
    {
        Guard.NotNullOrWhiteSpace(newName);

        // An unchanged name returns early, so no version bump or rename event is raised.
        if (Name == newName)
            return;

        var oldName = Name;
        Name = newName;
        IncrementVersion();

        AddDomainEvent(new AccountRenamedEvent(Id, oldName, newName));
    }

    /// <summary>
    /// Changes the account type.
    /// </summary>
    public void ChangeType(AccountType newType)
    {
        if (AccountType == newType)
            return;

        var oldType = AccountType;
        AccountType = newType;
        // Changing the type also resets the financial class to the new type's default, which flips
        // the sign used in GetNetWorthContribution.
        FinancialClass = newType.GetDefaultFinancialClass();
        IncrementVersion();

        AddDomainEvent(new AccountTypeChangedEvent(Id, oldType, newType));
    }

    /// <summary>
    /// Updates the institution information.
    /// </summary>
    public void UpdateInstitution(Institution institution)
    {
        // No equality check here, so setting the same institution still bumps the version and
        // raises an event.
        Institution = institution;
        IncrementVersion();

        AddDomainEvent(new AccountInstitutionUpdatedEvent(Id, institution));
    }

    /// <summary>
    /// Updates the account number.
    /// </summary>
    public void SetAccountNumber(AccountNumber accountNumber)
    {
        AccountNumber = accountNumber;
        IncrementVersion();
    }

    /// <summary>
    /// Closes the account.
    /// Closed accounts cannot have new transactions.
    /// </summary>
    public void Close()
    {
        // Only active accounts can be closed; archived ones cannot, even though Archive accepts
        // any status that isn't Archived.
        Guard.Require(Status == AccountStatus.Active, "Only active accounts can be closed.");

        Status = AccountStatus.Closed;
        IncrementVersion();

        AddDomainEvent(new AccountClosedEvent(Id, CurrentBalance));
    }

    /// <summary>
    /// Reopens a closed account.
    /// </summary>
    public void Reopen()
    {
        Guard.Require(Status == AccountStatus.Closed, "Only closed accounts can be reopened.");

        Status = AccountStatus.Active;
        IncrementVersion();

        AddDomainEvent(new AccountReopenedEvent(Id));
    }

    /// <summary>
    /// Updates the opening balance.
    /// This updates the initial balance reference point. The CurrentBalance
    /// is recalculated separately based on transaction sums.
    /// </summary>
    public void UpdateOpeningBalance(Money newOpeningBalance)
    {
        Guard.NotNull(newOpeningBalance);

        // Equality is checked by amount and currency; a new currency is accepted here even though
        // it may differ from the account's Currency.
        if (OpeningBalance.Amount == newOpeningBalance.Amount &&
            OpeningBalance.Currency == newOpeningBalance.Currency)
            return;

        OpeningBalance = newOpeningBalance;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the opening date.
    /// This changes the date from which the opening balance applies.
    /// The CurrentBalance is recalculated separately based on transaction sums.
    /// </summary>
    public void UpdateOpeningDate(DateOnly newOpeningDate)
    {
        // The date is validated before the no-change check, so an unchanged future date still
        // throws.
        Guard.Require(newOpeningDate <= DateOnly.FromDateTime(DateTime.Today),
            "Opening date cannot be in the future.");

        if (OpeningDate == newOpeningDate)
            return;

        OpeningDate = newOpeningDate;
        IncrementVersion();
    }

    /// <summary>
    /// Archives the account (soft delete).
    /// Archived accounts are hidden from normal queries but can be restored.
    /// </summary>
    public void Archive()
    {
        // Archiving is allowed from either Active or Closed; Reopen only handles Closed, so
        // nothing here moves an account out of Archived.
        Guard.Require(Status != AccountStatus.Archived, "Account is already archived.");

        Status = AccountStatus.Archived;
        IncrementVersion();

        AddDomainEvent(new AccountArchivedEvent(Id));
    }

    /// <summary>
    /// Sets the usage type (Personal or Business) for this account.
    /// Business accounts require a BusinessId.
    /// </summary>
    public void SetUsageType(UsageType usageType, BusinessId? businessId = null)
    {
        // Business usage requires a business ID; any other usage is allowed with or without one.
        Guard.Require(usageType != UsageType.Business || businessId is not null,
            "Business accounts must have a BusinessId.");

        var oldUsageType = UsageType;
        UsageType = usageType;
        // Personal usage always clears the business ID so no stale link remains.
        BusinessId = usageType == UsageType.Personal ? null : businessId;
        IncrementVersion();

        AddDomainEvent(new AccountUsageTypeChangedEvent(Id, oldUsageType, usageType, BusinessId));
    }

    /// <summary>
    /// Updates the current balance (typically via imported transactions).
    /// </summary>
    public void UpdateBalance(Money newBalance)
    {
        Guard.NotNull(newBalance);
        // The currency must match the account's Currency, so a balance in another currency throws
        // instead of being converted.
        Guard.Require(newBalance.Currency == Currency, "Balance currency must match account currency.");

        if (CurrentBalance == newBalance)
            return;

        var oldBalance = CurrentBalance;
        CurrentBalance = newBalance;
        IncrementVersion();

        AddDomainEvent(new AccountBalanceChangedEvent(Id, oldBalance, newBalance));
    }

    /// <summary>
    /// Links the account to a banking provider connection.
    /// </summary>
    public void LinkBankConnection(BankConnectionId connectionId)
    {
        Guard.NotNull(connectionId);
        // An empty connection ID is rejected so IsLinkedToBank never reports a link to an empty
        // connection.
        Guard.Require(!connectionId.IsEmpty, "Connection ID cannot be empty.");

        if (BankConnectionId == connectionId)
            return;

        BankConnectionId = connectionId;
        IncrementVersion();

        AddDomainEvent(new BankConnectionLinkedEvent(Id, connectionId));
    }

    /// <summary>
    /// Unlinks the account from banking provider.
    /// </summary>
    public void UnlinkBankConnection()
    {
        if (BankConnectionId is null)
            return;

        var oldConnectionId = BankConnectionId;
        BankConnectionId = null;
        // The last sync date is cleared together with the link, since it belonged to the old
        // connection.
        LastSyncDate = null;
        IncrementVersion();

        AddDomainEvent(new BankConnectionUnlinkedEvent(Id, oldConnectionId));
    }

    /// <summary>
    /// Records a successful sync.
    /// </summary>
    public void RecordSync(DateTime syncDate)
    {
        LastSyncDate = syncDate;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the display order for account list sorting.
    /// </summary>
    public void SetDisplayOrder(int order)
    {
        DisplayOrder = order;
        IncrementVersion();
    }

    /// <summary>
    /// Assigns the account to an account group.
    /// </summary>
    public void AssignToGroup(AccountGroupId groupId)
    {
        GroupId = groupId;
        IncrementVersion();
    }

    /// <summary>
    /// Excludes this account from net worth calculations.
    /// Use for accounts like 401(k), pension plans, brokerage accounts,
    /// or personal vehicle loans that should not count toward net worth.
    /// </summary>
    public void ExcludeFromNetWorth()
    {
        if (!IncludeInNetWorth)
            return;

        IncludeInNetWorth = false;
        IncrementVersion();
    }

    /// <summary>
    /// Includes this account in net worth calculations (default state).
    /// </summary>
    public void IncludeInNetWorthCalculation()
    {
        if (IncludeInNetWorth)
            return;

        IncludeInNetWorth = true;
        IncrementVersion();
    }

    /// <summary>
    /// Shows this account in the Banking Center.
    /// </summary>
    public void ShowInBankingCenter()
    {
        if (ShowInBanking)
            return;

        ShowInBanking = true;
        IncrementVersion();
    }

    /// <summary>
    /// Hides this account from the Banking Center.
    /// The account remains fully functional but won't appear in the Banking Center list.
    /// </summary>
    public void HideFromBankingCenter()
    {
        if (!ShowInBanking)
            return;

        ShowInBanking = false;
        IncrementVersion();
    }

    /// <summary>
    /// Toggles whether the account is shown in the Banking Center.
    /// </summary>
    public void SetShowInBanking(bool show)
    {
        if (ShowInBanking == show)
            return;

        ShowInBanking = show;
        IncrementVersion();
    }

    /// <summary>
    /// Sets custom notes for this account.
    /// </summary>
    public void SetNotes(string? notes)
    {
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Sets whether statement amounts should be negated before creating transactions.
    /// </summary>
    public void SetNegateStatementAmounts(bool negate)
    {
        if (NegateStatementAmounts == negate)
            return;

        NegateStatementAmounts = negate;
        IncrementVersion();
    }

    /// <summary>
    /// Sets type-specific data for the account (serialized as JSON).
    /// </summary>
    public void SetTypeSpecificData<T>(T data) where T : class
    {
        Guard.NotNull(data);
        // Data is written in camelCase and read back case-insensitively, so the names still match
        // when reading.
        TypeSpecificDataJson = System.Text.Json.JsonSerializer.Serialize(data,
            new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                WriteIndented = false
            });
        IncrementVersion();
    }

    /// <summary>
    /// Gets type-specific data for the account.
    /// </summary>
    public T? GetTypeSpecificData<T>() where T : class
    {
        if (string.IsNullOrEmpty(TypeSpecificDataJson))
            return null;

        try
        {
            // Malformed JSON or a type mismatch gives null rather than an exception, so callers
            // cannot tell bad data from no data.
            return System.Text.Json.JsonSerializer.Deserialize<T>(TypeSpecificDataJson,
                new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Clears type-specific data for the account.
    /// </summary>
    public void ClearTypeSpecificData()
    {
        if (TypeSpecificDataJson is null)
            return;

        TypeSpecificDataJson = null;
        IncrementVersion();
    }

    /// <summary>
    /// Sets type-specific data from raw JSON (for UI data that's already serialized).
    /// </summary>
    public void SetTypeSpecificDataJson(string? json)
    {
        // Raw JSON is stored without validation; bad content shows up later only as null from
        // GetTypeSpecificData.
        if (TypeSpecificDataJson == json)
            return;

        TypeSpecificDataJson = json;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the account URL for statement downloads.
    /// </summary>
    public void SetAccountUrl(string? url)
    {
        var normalizedUrl = NormalizeUrl(url);
        if (AccountUrl == normalizedUrl)
            return;

        AccountUrl = normalizedUrl;
        IncrementVersion();
    }

    /// <summary>
    /// Normalizes a URL by adding https:// prefix if missing.
    /// </summary>
    private static string? NormalizeUrl(string? url)
    {
        // Null, empty and whitespace inputs are returned as they are, so a whitespace-only URL is
        // stored untrimmed.
        if (string.IsNullOrWhiteSpace(url))
            return url;

        var trimmed = url.Trim();
        if (trimmed.Length == 0)
            return trimmed;

        // Add protocol if missing
        if (!trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            trimmed = "https://" + trimmed;
        }

        return trimmed;
    }

    /// <summary>
    /// Sets the encrypted username for quick login.
    /// The username should be encrypted using DPAPI before calling this method.
    /// </summary>
    public void SetUserNameEncrypted(string? encryptedUserName)
    {
        // The values are stored as given; this class does not encrypt them.
        if (UserNameEncrypted == encryptedUserName)
            return;

        UserNameEncrypted = encryptedUserName;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the encrypted password for quick login.
    /// The password should be encrypted using DPAPI before calling this method.
    /// </summary>
    public void SetPasswordEncrypted(string? encryptedPassword)
    {
        if (PasswordEncrypted == encryptedPassword)
            return;

        PasswordEncrypted = encryptedPassword;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the statement download location.
    /// </summary>
    public void SetStatementDownloadLocation(string? folder, string? fileName)
    {
        // Folder and file name are updated together, so passing a null for one clears it.
        if (StatementDownloadFolder == folder && LastStatementFileName == fileName)
            return;

        StatementDownloadFolder = folder;
        LastStatementFileName = fileName;
        IncrementVersion();
    }

    /// <summary>
    /// Indicates whether the account is active.
    /// </summary>
    public bool IsActive => Status == AccountStatus.Active;

    /// <summary>
    /// Indicates whether the account is closed.
    /// </summary>
    public bool IsClosed => Status == AccountStatus.Closed;

    /// <summary>
    /// Indicates whether the account is archived.
    /// </summary>
    public bool IsArchived => Status == AccountStatus.Archived;

    /// <summary>
    /// Indicates whether the account is linked to banking provider.
    /// </summary>
    public bool IsLinkedToBank => BankConnectionId is not null;

    /// <summary>
    /// Indicates whether the account is a business account.
    /// </summary>
    public bool IsBusinessAccount => UsageType == UsageType.Business;

    /// <summary>
    /// Indicates whether the account is an investment account.
    /// </summary>
    public bool IsInvestmentAccount => AccountType.IsInvestmentAccount();

    /// <summary>
    /// Indicates whether the account is a debt account.
    /// </summary>
    public bool IsDebtAccount => FinancialClass == FinancialClass.Liability;

    /// <summary>
    /// Gets the balance to use for net worth calculations.
    /// Returns zero if excluded from net worth.
    /// </summary>
    public Money GetNetWorthContribution()
    {
        // Excluded accounts give zero in the account's own currency, so summing with other
        // accounts in that currency still works.
        if (!IncludeInNetWorth)
            return Money.Zero(Currency);

        // Liabilities are negated, for example a credit card with a current balance of 500 gives
        // -500 here.
        return FinancialClass == FinancialClass.Liability
            ? CurrentBalance.Negate() // Liabilities are subtracted from net worth
            : CurrentBalance;
    }
}
