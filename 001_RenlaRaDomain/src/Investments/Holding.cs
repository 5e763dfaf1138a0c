using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments.Events;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents a position in a security within an investment account.
/// This is the investment equivalent of a balance in a cash account.
/// Tracks quantity of shares, cost basis, and unrealized gains/losses.
/// </summary>
public class Holding : AggregateRoot<HoldingId>
{
    public AccountId AccountId { get; private set; }
    public SecurityId SecurityId { get; private set; }

    /// <summary>
    /// Number of shares owned. Fractional shares supported.
    /// </summary>
    public decimal Shares { get; private set; }

    /// <summary>
    /// Total cost basis across all lots (in current currency).
    /// </summary>
    public Money CostBasis { get; private set; }

    /// <summary>
    /// Date of first purchase.
    /// </summary>
    public DateTime FirstPurchaseDate { get; private set; }

    /// <summary>
    /// Date of last activity (buy/sell/transfer).
    /// </summary>
    public DateTime LastActivityDate { get; private set; }

    /// <summary>
    /// Realized gains/losses from sold shares (positive = gain, negative = loss).
    /// </summary>
    public Money TotalRealizedGainLoss { get; private set; }

    /// <summary>
    /// Price provided by institution (from Plaid/aggregator sync).
    /// </summary>
    public decimal InstitutionPrice { get; private set; }

    /// <summary>
    /// Total value as reported by institution.
    /// Null for manual holdings.
    /// </summary>
    public Money? InstitutionValue { get; private set; }

    /// <summary>
    /// Date when institution reported these holdings.
    /// Null for manual holdings.
    /// </summary>
    public DateTime? DateAsOf { get; private set; }

    /// <summary>
    /// Vested shares (for equity compensation). Null if not applicable.
    /// </summary>
    public decimal? VestedQuantity { get; private set; }

    /// <summary>
    /// Value of vested shares. Null if not applicable.
    /// </summary>
    public Money? VestedValue { get; private set; }

    /// <summary>
    /// Institution's external account identifier for sync.
    /// Null for manual holdings.
    /// </summary>
    public string? PlaidAccountId { get; private set; }

    /// <summary>
    /// Wallet connection identifier for crypto holdings.
    /// Links this holding to a crypto wallet connection for sync.
    /// Null for non-crypto holdings.
    /// </summary>
    public WalletConnectionId? WalletConnectionId { get; private set; }

    // Navigation properties
    public Security? Security { get; private set; }

    /// <summary>
    /// Average cost per share (cost basis / shares).
    /// </summary>
    public Money AverageCostPerShare =>
        Shares > 0 ? CostBasis.Divide(Shares) : Money.Zero(CostBasis.Currency);

    /// <summary>
    /// Current market value of the holding (shares * current price).
    /// Returns null if security doesn't have a price.
    /// </summary>
    public Money? CurrentValue =>
        Security?.LastPrice is not null && Shares > 0
            ? Security.LastPrice.Multiply(Shares)
            : null;

    /// <summary>
    /// Unrealized gain/loss (market value - cost basis).
    /// Returns null if no current market value.
    /// </summary>
    public Money? UnrealizedGainLoss =>
        CurrentValue is not null ? CurrentValue - CostBasis : null;

    /// <summary>
    /// Percentage gain/loss.
    /// </summary>
    public decimal? UnrealizedGainLossPercent =>
        UnrealizedGainLoss is not null && !CostBasis.IsZero
            ? (UnrealizedGainLoss!.Amount / CostBasis.Amount) * 100
            : null;

    /// <summary>
    /// Day's change in value (security price change * shares).
    /// Returns null if security doesn't have price change data.
    /// </summary>
    public Money? DayGainLoss =>
        Security?.PriceChange is not null && Shares > 0
            ? Security.PriceChange.Multiply(Shares)
            : null;

    /// <summary>
    /// Whether this is a crypto holding sourced from a wallet connection.
    /// </summary>
    public bool IsWalletSourced => WalletConnectionId is not null;

    /// <summary>
    /// Whether this holding has positive shares.
    /// </summary>
    public bool IsActive => Shares > 0;

    /// <summary>
    /// Whether this holding is closed (zero shares).
    /// </summary>
    public bool IsClosed => Shares == 0;

    /// <summary>
    /// EF Core constructor.
    /// </summary>
    private Holding() { }

    /// <summary>
    /// Every holding begins at zero shares and zero cost in the given currency; the factory methods
    /// then overwrite these through object initializers.
    /// </summary>
    private Holding(
        HoldingId id,
        AccountId accountId,
        SecurityId securityId,
        Currency currency)
        : base(id)
    {
        Guard.NotNull(accountId);
        Guard.Require(!accountId.IsEmpty, "Account ID cannot be empty.");
        Guard.NotNull(securityId);
        Guard.Require(!securityId.IsEmpty, "Security ID cannot be empty.");

        AccountId = accountId;
        SecurityId = securityId;
        Shares = 0;
        CostBasis = Money.Zero(currency);
        TotalRealizedGainLoss = Money.Zero(currency);
        FirstPurchaseDate = DateTime.UtcNow;
        LastActivityDate = DateTime.UtcNow;
    }

    /// <summary>
    /// Creates a new holding with an initial purchase.
    /// </summary>
    public static Holding Create(
        AccountId accountId,
        SecurityId securityId,
        decimal shares,
        Money costBasis,
        DateTime? purchaseDate = null)
    {
        // Manual creation requires a positive quantity, unlike the Plaid and wallet factories,
        // which accept any quantity.
        Guard.Require(shares > 0, "Initial shares must be positive.");
        Guard.NotNull(costBasis);
        Guard.Require(costBasis.IsNonNegative, "Cost basis cannot be negative.");

        // If no purchase date is given, the current UTC time is used for both first purchase and
        // last activity.
        var purchaseTime = purchaseDate ?? DateTime.UtcNow;

        var holding = new Holding(HoldingId.New(), accountId, securityId, costBasis.Currency)
        {
            Shares = shares,
            CostBasis = costBasis,
            FirstPurchaseDate = purchaseTime,
            LastActivityDate = purchaseTime
        };

        holding.AddDomainEvent(new HoldingCreatedEvent(
            holding.Id,
            accountId,
            securityId,
            shares,
            costBasis));

        return holding;
    }

    /// <summary>
    /// Creates a new holding synced from an institution (Plaid).
    /// </summary>
    public static Holding CreateFromPlaid(
        AccountId accountId,
        SecurityId securityId,
        decimal quantity,
        Money costBasis,
        decimal institutionPrice,
        Money institutionValue,
        string plaidAccountId,
        DateTime dateAsOf,
        decimal? vestedQuantity = null,
        Money vestedValue = null)
    {
        Guard.NotNull(costBasis);
        Guard.NotNull(institutionValue);
        Guard.NotNullOrWhiteSpace(plaidAccountId, nameof(plaidAccountId));

        // The holding's currency is taken from the cost basis, and every later currency check
        // compares against it.
        var holding = new Holding(HoldingId.New(), accountId, securityId, costBasis.Currency)
        {
            Shares = quantity,
            CostBasis = costBasis,
            InstitutionPrice = institutionPrice,
            InstitutionValue = institutionValue,
            PlaidAccountId = plaidAccountId,
            DateAsOf = dateAsOf,
            FirstPurchaseDate = dateAsOf,
            LastActivityDate = dateAsOf
        };

        // Vesting fields stay null unless supplied, which marks holdings without equity
        // compensation.
        if (vestedQuantity.HasValue)
        {
            holding.VestedQuantity = vestedQuantity;
        }

        if (vestedValue is not null)
        {
            holding.VestedValue = vestedValue;
        }

        holding.AddDomainEvent(new HoldingCreatedEvent(
            holding.Id,
            accountId,
            securityId,
            quantity,
            costBasis));

        return holding;
    }

    /// <summary>
    /// Creates a new crypto holding synced from a wallet connection (Alchemy).
    /// </summary>
    public static Holding CreateFromWallet(
        AccountId accountId,
        SecurityId securityId,
        decimal quantity,
        Money costBasis,
        WalletConnectionId walletConnectionId,
        DateTime dateAsOf)
    {
        Guard.NotNull(costBasis);
        Guard.NotNull(walletConnectionId);
        Guard.Require(!walletConnectionId.IsEmpty, "Wallet connection ID cannot be empty.");

        // Wallet holdings have no institution price or value, only a quantity and a cost basis.
        var holding = new Holding(HoldingId.New(), accountId, securityId, costBasis.Currency)
        {
            Shares = quantity,
            CostBasis = costBasis,
            WalletConnectionId = walletConnectionId,
            DateAsOf = dateAsOf,
            FirstPurchaseDate = dateAsOf,
            LastActivityDate = dateAsOf
        };

        holding.AddDomainEvent(new HoldingCreatedEvent(
            holding.Id,
            accountId,
            securityId,
            quantity,
            costBasis));

        return holding;
    }

    /// <summary>
    /// Adds shares from a buy transaction.
    /// </summary>
    public void Buy(decimal shares, Money cost, DateTime? activityDate = null)
    {
        AddShares(shares, cost, InvestmentAction.Buy, activityDate);
    }

    /// <summary>
    /// Adds shares from a dividend reinvestment.
    /// </summary>
    public void DividendReinvest(decimal shares, Money cost, DateTime? activityDate = null)
    {
        AddShares(shares, cost, InvestmentAction.DividendReinvest, activityDate);
    }

    /// <summary>
    /// Adds shares from a transfer in (e.g., gift, inheritance).
    /// </summary>
    public void TransferIn(decimal shares, Money costBasis, DateTime? activityDate = null)
    {
        AddShares(shares, costBasis, InvestmentAction.Transfer, activityDate);
    }

    private void AddShares(decimal shares, Money cost, InvestmentAction action, DateTime? activityDate)
    {
        Guard.Require(shares > 0, "Shares to add must be positive.");
        Guard.NotNull(cost);
        Guard.Require(cost.IsNonNegative, "Cost cannot be negative.");
        // Money arithmetic below assumes a single currency, so mixed currencies are rejected
        // before any state changes.
        Guard.Require(cost.Currency == CostBasis.Currency, "Currency mismatch.");

        // Example: 10 shares costing 1000 plus 5 shares costing 600 gives 15 shares with a cost
        // basis of 1600, an average of about 106.67.
        Shares += shares;
        CostBasis += cost;
        LastActivityDate = activityDate ?? DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new HoldingSharesAddedEvent(Id, shares, cost, action));
    }

    /// <summary>
    /// Removes shares from a sell transaction.
    /// Calculates and returns realized gain/loss.
    /// </summary>
    public Money Sell(decimal shares, Money proceeds, DateTime? activityDate = null)
    {
        Guard.Require(shares > 0, "Shares to sell must be positive.");
        Guard.Require(shares <= Shares, "Cannot sell more shares than owned.");
        Guard.NotNull(proceeds);
        Guard.Require(proceeds.IsNonNegative, "Proceeds cannot be negative.");
        Guard.Require(proceeds.Currency == CostBasis.Currency, "Currency mismatch.");

        // Calculate cost basis being sold (using average cost method)
        var costOfSoldShares = AverageCostPerShare.Multiply(shares);
        // Example: 15 shares at 1600 cost; selling 5 for 700 takes a cost of 533.33 and realizes a
        // gain of 166.67.
        var realizedGainLoss = proceeds - costOfSoldShares;

        // Update holding
        Shares -= shares;
        // Removing cost at the average price keeps the average per share of the remaining shares
        // unchanged.
        CostBasis -= costOfSoldShares;
        TotalRealizedGainLoss += realizedGainLoss;
        LastActivityDate = activityDate ?? DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new HoldingSharesSoldEvent(
            Id,
            shares,
            costOfSoldShares,
            proceeds,
            realizedGainLoss));

        // If holding is now zero, raise closed event
        if (IsClosed)
        {
            // Selling all shares leaves Shares at zero, so a closed event follows the sold event
            // in the same call.
            AddDomainEvent(new HoldingClosedEvent(Id, SecurityId));
        }

        return realizedGainLoss;
    }

    /// <summary>
    /// Transfers shares out of this holding (e.g., gift, transfer to another account).
    /// </summary>
    public Money TransferOut(decimal shares, DateTime? activityDate = null)
    {
        Guard.Require(shares > 0, "Shares to transfer must be positive.");
        Guard.Require(shares <= Shares, "Cannot transfer more shares than owned.");

        // Calculate cost basis being transferred
        var costBasisTransferred = AverageCostPerShare.Multiply(shares);

        // Update holding
        Shares -= shares;
        // The cost removed here is returned so the receiving holding can add it through
        // TransferIn; no realized gain is recorded.
        CostBasis -= costBasisTransferred;
        LastActivityDate = activityDate ?? DateTime.UtcNow;
        IncrementVersion();

        if (IsClosed)
        {
            AddDomainEvent(new HoldingClosedEvent(Id, SecurityId));
        }

        return costBasisTransferred;
    }

    /// <summary>
    /// Processes a stock split, adjusting shares while keeping cost basis constant.
    /// </summary>
    public void ProcessSplit(decimal splitRatio, DateTime? activityDate = null)
    {
        Guard.Require(splitRatio > 0, "Split ratio must be positive.");

        var oldShares = Shares;
        // Example: a 2-for-1 split uses a ratio of 2, turning 10 shares into 20 while the cost
        // basis stays 1000, halving the average cost. A reverse 1-for-4 split uses 0.25.
        Shares *= splitRatio;
        LastActivityDate = activityDate ?? DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new HoldingSplitProcessedEvent(Id, oldShares, Shares, splitRatio));
    }

    /// <summary>
    /// Updates holding from institution sync (Plaid).
    /// </summary>
    public void UpdateFromSync(
        decimal quantity,
        decimal institutionPrice,
        Money institutionValue,
        DateTime dateAsOf,
        Money? costBasis = null)
    {
        Guard.NotNull(institutionValue);

        // The reported quantity is taken as is, with no sign check and no closed event, unlike
        // AdjustShares.
        Shares = quantity;
        InstitutionPrice = institutionPrice;
        InstitutionValue = institutionValue;
        DateAsOf = dateAsOf;
        LastActivityDate = dateAsOf;

        if (costBasis is not null)
        {
            // The new cost basis may be negative here, unlike AdjustCostBasis, but its currency
            // must still match.
            Guard.Require(costBasis.Currency == CostBasis.Currency, "Currency mismatch.");
            CostBasis = costBasis;
        }

        IncrementVersion();
    }

    /// <summary>
    /// Updates vested shares and value (for equity compensation).
    /// </summary>
    public void UpdateVesting(decimal? vestedQuantity, Money vestedValue)
    {
        VestedQuantity = vestedQuantity;
        VestedValue = vestedValue;
        IncrementVersion();
    }

    /// <summary>
    /// Sets (or clears) the institution's external account identifier.
    /// </summary>
    public void SetPlaidAccountId(string? plaidAccountId)
    {
        // Blank or whitespace-only input clears the identifier, so an empty string is never
        // stored.
        var normalized = plaidAccountId?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
            normalized = null;

        // Unchanged values return early, so repeated syncs do not bump the version.
        if (PlaidAccountId == normalized)
            return;

        PlaidAccountId = normalized;
        IncrementVersion();
    }

    /// <summary>
    /// Updates quantity from a wallet sync (Alchemy).
    /// </summary>
    public void UpdateFromWalletSync(decimal newQuantity, DateTime syncDate)
    {
        // The wallet balance overwrites shares without checks, and the cost basis is left as it
        // was.
        Shares = newQuantity;
        LastActivityDate = syncDate;
        DateAsOf = syncDate;
        IncrementVersion();
    }

    /// <summary>
    /// Adjusts the total cost basis directly. Used during sync when only the
    /// aggregate cost basis is known without per-lot buy transactions.
    /// </summary>
    public void AdjustCostBasis(Money newCostBasis)
    {
        Guard.NotNull(newCostBasis);
        Guard.Require(newCostBasis.IsNonNegative, "Cost basis cannot be negative.");
        Guard.Require(newCostBasis.Currency == CostBasis.Currency, "Currency mismatch.");

        // An equal cost basis returns early so a no-op sync does not bump the version.
        if (CostBasis == newCostBasis)
            return;

        CostBasis = newCostBasis;
        IncrementVersion();
    }

    /// <summary>
    /// Adjusts the share quantity to match an external source. Used during sync
    /// when the institution reports a different quantity than the stored value.
    /// </summary>
    public void AdjustShares(decimal newShares)
    {
        Guard.Require(newShares >= 0, "Shares cannot be negative.");

        // Matching quantities return early so repeated syncs do not raise duplicate closed events.
        if (Shares == newShares)
            return;

        Shares = newShares;
        LastActivityDate = DateTime.UtcNow;
        IncrementVersion();

        // A closed event is raised only when this call changed the quantity to zero.
        if (IsClosed)
            AddDomainEvent(new HoldingClosedEvent(Id, SecurityId));
    }

    /// <summary>
    /// Whether this is a manual holding (not synced from any external provider).
    /// </summary>
    public bool IsManual => string.IsNullOrEmpty(PlaidAccountId) && WalletConnectionId is null;

    /// <summary>
    /// Moves this holding to a different investment account.
    /// Only allowed for manual holdings.
    /// </summary>
    public void ChangeAccount(AccountId newAccountId)
    {
        Guard.NotNull(newAccountId);
        Guard.Require(!newAccountId.IsEmpty, "Account ID cannot be empty.");
        // Synced holdings are tied to their external account or wallet, so only manual ones may be
        // moved.
        Guard.Require(IsManual, "Cannot change account for imported holdings.");

        if (AccountId == newAccountId)
            return;

        AccountId = newAccountId;
        IncrementVersion();
    }

    /// <summary>
    /// Changes the security that this holding points to.
    /// Only allowed for manual holdings (e.g. fixing a wrongly selected security).
    /// </summary>
    public void ChangeSecurity(SecurityId newSecurityId)
    {
        Guard.NotNull(newSecurityId);
        Guard.Require(!newSecurityId.IsEmpty, "Security ID cannot be empty.");
        // Changing the security keeps shares and cost basis, so it only suits correcting a wrong
        // pick.
        Guard.Require(IsManual, "Cannot change security for imported holdings.");

        if (SecurityId == newSecurityId)
            return;

        SecurityId = newSecurityId;
        IncrementVersion();
    }
}
