using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments.Events;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents a tradeable security (stock, ETF, mutual fund, etc.).
/// </summary>
public class Security : AggregateRoot<SecurityId>
{
    public string Symbol { get; private set; } = default!;
    public string Name { get; private set; } = default!;
    public SecurityType Type { get; private set; }
    public string? Exchange { get; private set; }  // NYSE, NASDAQ, etc.
    public int DecimalPlaces { get; private set; }
    public Money? LastPrice { get; private set; }
    public DateTime? LastPriceDate { get; private set; }
    public Money? PreviousClosePrice { get; private set; }  // For calculating daily change
    public string? Cusip { get; private set; }  // US securities identifier
    public string? Isin { get; private set; }   // International securities identifier
    public string? Sedol { get; private set; }  // UK securities identifier
    public string? PlaidSecurityId { get; private set; }  // Plaid's security ID for matching
    public bool IsPrivateFund { get; private set; }  // Flag for private equity/PE funds
    public string? Notes { get; private set; }
    public bool IsActive { get; private set; } = true;

    // Price history entries - immutable snapshots of prices over time
    private readonly List<PriceHistory> _priceHistory = [];
    /// <summary>
    /// Callers get a read-only view; entries are added only through UpdatePrice with recordHistory
    /// left true.
    /// </summary>
    public IReadOnlyList<PriceHistory> PriceHistoryEntries => _priceHistory.AsReadOnly();

    // Convenience properties for UI display
    /// <summary>
    /// Daily price change (current price - previous close)
    /// </summary>
    public Money? PriceChange
    {
        get
        {
            if (LastPrice == null || PreviousClosePrice == null)
                return null;
            // Null until both a current price and a previous close exist, so a freshly created
            // security shows no daily change.
            return LastPrice - PreviousClosePrice;
        }
    }

    /// <summary>
    /// Daily price change percentage
    /// </summary>
    public decimal? PriceChangePercent
    {
        get
        {
            // Zero previous close returns null to avoid division by zero. Example: last 105,
            // previous 100 gives (5 / 100) * 100 = 5.
            if (LastPrice == null || PreviousClosePrice == null || PreviousClosePrice.IsZero)
                return null;
            return ((LastPrice.Amount - PreviousClosePrice.Amount) / PreviousClosePrice.Amount) * 100;
        }
    }

    /// <summary>
    /// Symbol with name for display purposes
    /// </summary>
    public string DisplayName => $"{Symbol} - {Name}";

    /// <summary>
    /// Description including exchange for UI dropdowns
    /// </summary>
    public string Description => Exchange != null
        ? $"{Name} ({Type.GetDisplayName()}) - {Exchange}"
        : $"{Name} ({Type.GetDisplayName()})";

    /// <summary>
    /// Parameterless constructor bypasses the symbol and name guards and raises no created event.
    /// </summary>
    private Security() { }

    private Security(
        SecurityId id,
        string symbol,
        string name,
        SecurityType type) : base(id)
    {
        Guard.NotNullOrWhiteSpace(symbol, nameof(symbol));
        Guard.MaxLength(symbol, 20, nameof(symbol));
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        // Length limits are checked before trimming, so a padded symbol of 21 characters fails
        // even if it trims to 20.
        Symbol = symbol.Trim().ToUpperInvariant();
        Name = name.Trim();
        Type = type;
        // The type supplies the default precision; Create may override it afterwards through
        // SetDecimalPlaces.
        DecimalPlaces = type.GetDefaultDecimalPlaces();

        // Raised once on construction, so every factory emits exactly one created event.
        AddDomainEvent(new SecurityCreatedEvent(Id, Symbol, Name, Type));
    }

    /// <summary>
    /// Creates a new Security with an optional exchange and decimal places.
    /// </summary>
    public static Security Create(
        string symbol,
        string name,
        SecurityType type,
        string? exchange = null,
        int? decimalPlaces = null)
    {
        var security = new Security(SecurityId.New(), symbol, name, type);

        // Blank exchange is skipped, leaving Exchange null rather than calling SetExchange.
        if (!string.IsNullOrWhiteSpace(exchange))
            security.SetExchange(exchange);

        // SetExchange and SetDecimalPlaces increment the version, so a newly created security can
        // already carry a bumped version.
        if (decimalPlaces.HasValue)
            security.SetDecimalPlaces(decimalPlaces.Value);

        return security;
    }

    /// <summary>
    /// Creates a security with predefined type settings
    /// </summary>
    public static Security CreateStock(string symbol, string name, string? exchange = null)
        => Create(symbol, name, SecurityType.Equity, exchange);

    public static Security CreateETF(string symbol, string name, string? exchange = null)
        => Create(symbol, name, SecurityType.Etf, exchange);

    public static Security CreateMutualFund(string symbol, string name)
        => Create(symbol, name, SecurityType.MutualFund, null);

    public static Security CreateCrypto(string symbol, string name)
        => Create(symbol, name, SecurityType.Crypto, null, 8);

    /// <summary>
    /// Creates a security from Plaid investment data.
    /// </summary>
    public static Security CreateFromPlaid(
        string plaidSecurityId,
        string name,
        string? ticker,
        SecurityType type,
        string? isin = null,
        string? cusip = null,
        string? sedol = null,
        decimal closePrice = 0,
        string currencyCode = "USD")
    {
        Guard.NotNullOrWhiteSpace(plaidSecurityId, nameof(plaidSecurityId));
        Guard.NotNullOrWhiteSpace(name, nameof(name));

        // Use ticker if available, otherwise generate one from Plaid ID
        // This handles private funds that don't have traditional tickers
        var symbol = !string.IsNullOrWhiteSpace(ticker)
            ? ticker.Trim().ToUpperInvariant()
            : $"PLAID:{plaidSecurityId.Substring(0, Math.Min(8, plaidSecurityId.Length))}";

        // Determine if it's a private fund (no ticker)
        var isPrivateFund = string.IsNullOrWhiteSpace(ticker);

        // Ticker was already trimmed and uppercased; the constructor repeats it, and the name is
        // trimmed before the 200-character check.
        var security = new Security(SecurityId.New(), symbol, name.Trim(), type);
        security.PlaidSecurityId = plaidSecurityId;
        security.IsPrivateFund = isPrivateFund;

        if (!string.IsNullOrWhiteSpace(isin))
            security.Isin = isin.Trim().ToUpperInvariant();

        if (!string.IsNullOrWhiteSpace(cusip))
            security.Cusip = cusip.Trim().ToUpperInvariant();

        if (!string.IsNullOrWhiteSpace(sedol))
            security.Sedol = sedol.Trim().ToUpperInvariant();

        // A zero or default price leaves LastPrice null, so GetValue returns null rather than
        // zero.
        if (closePrice > 0)
        {
            security.LastPrice = Money.FromCode(closePrice, currencyCode);
            // Price date comes from the clock at import, not from the provider.
            security.LastPriceDate = DateTime.UtcNow;
        }

        return security;
    }

    /// <summary>
    /// Creates a private fund (PE, fintech) without a ticker symbol.
    /// </summary>
    public static Security CreatePrivateFund(string name, string? plaidSecurityId = null)
    {
        // Symbol becomes "PRIV:" plus 8 characters, 13 in total, which stays under the
        // 20-character symbol limit.
        Guard.NotNullOrWhiteSpace(name, nameof(name));

        // Generate a unique symbol for the private fund
        var symbol = plaidSecurityId != null
            ? $"PRIV:{plaidSecurityId.Substring(0, Math.Min(8, plaidSecurityId.Length))}"
            : $"PRIV:{Guid.NewGuid().ToString().Substring(0, 8)}";

        var security = new Security(SecurityId.New(), symbol, name.Trim(), SecurityType.PrivateFund);
        security.IsPrivateFund = true;
        // Set directly, bypassing SetDecimalPlaces, so the version is not incremented.
        security.DecimalPlaces = 4;  // Private funds often use fractional shares

        if (!string.IsNullOrWhiteSpace(plaidSecurityId))
            security.PlaidSecurityId = plaidSecurityId;

        return security;
    }

    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.MaxLength(name, 200, nameof(name));

        var trimmedName = name.Trim();
        // Comparing trimmed values keeps whitespace-only edits from bumping the version or raising
        // an event.
        if (Name == trimmedName) return;

        Name = trimmedName;
        IncrementVersion();
        AddDomainEvent(new SecurityUpdatedEvent(Id, nameof(Name)));
    }

    public void SetExchange(string? exchange)
    {
        var trimmedExchange = exchange?.Trim();
        if (string.IsNullOrWhiteSpace(trimmedExchange))
            trimmedExchange = null;
        else
            Guard.MaxLength(trimmedExchange, 50, nameof(trimmedExchange));

        // Blank input clears the exchange to null; only a real change increments the version.
        if (Exchange == trimmedExchange) return;

        Exchange = trimmedExchange;
        IncrementVersion();
    }

    public void SetDecimalPlaces(int decimalPlaces)
    {
        // 0 to 8 inclusive; anything outside this range throws via Guard.Require.
        Guard.Require(decimalPlaces >= 0 && decimalPlaces <= 8,
            "Decimal places must be between 0 and 8.");

        if (DecimalPlaces == decimalPlaces) return;

        DecimalPlaces = decimalPlaces;
        IncrementVersion();
    }

    public void SetCusip(string? cusip)
    {
        var trimmedCusip = cusip?.Trim()?.ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(trimmedCusip))
            trimmedCusip = null;
        else
            Guard.MaxLength(trimmedCusip, 9, nameof(trimmedCusip));

        if (Cusip == trimmedCusip) return;

        Cusip = trimmedCusip;
        IncrementVersion();
    }

    public void SetIsin(string? isin)
    {
        var trimmedIsin = isin?.Trim()?.ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(trimmedIsin))
            trimmedIsin = null;
        else
            Guard.MaxLength(trimmedIsin, 12, nameof(trimmedIsin));

        if (Isin == trimmedIsin) return;

        Isin = trimmedIsin;
        IncrementVersion();
    }

    public void SetSedol(string? sedol)
    {
        var trimmedSedol = sedol?.Trim()?.ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(trimmedSedol))
            trimmedSedol = null;
        else
            Guard.MaxLength(trimmedSedol, 7, nameof(trimmedSedol));

        if (Sedol == trimmedSedol) return;

        Sedol = trimmedSedol;
        IncrementVersion();
    }

    public void SetPlaidSecurityId(string? plaidSecurityId)
    {
        var trimmedId = plaidSecurityId?.Trim();
        if (string.IsNullOrWhiteSpace(trimmedId))
            trimmedId = null;

        if (PlaidSecurityId == trimmedId) return;

        PlaidSecurityId = trimmedId;
        IncrementVersion();
    }

    /// <summary>
    /// Each identifier is replaced independently, so passing null clears it; a call can bump the
    /// version up to four times.
    /// </summary>
    public void SetIdentifiers(string? plaidSecurityId, string? isin, string? cusip, string? sedol = null)
    {
        SetPlaidSecurityId(plaidSecurityId);
        SetIsin(isin);
        SetCusip(cusip);
        SetSedol(sedol);
    }

    public void UpdateNotes(string? notes)
    {
        var trimmedNotes = notes?.Trim();
        if (string.IsNullOrWhiteSpace(trimmedNotes))
            trimmedNotes = null;
        else
            Guard.MaxLength(trimmedNotes, 2000, nameof(trimmedNotes));

        if (Notes == trimmedNotes) return;

        Notes = trimmedNotes;
        IncrementVersion();
    }

    public void UpdatePrice(Money price, DateTime priceDate, bool recordHistory = true)
    {
        Guard.NotNull(price, nameof(price));
        Guard.Require(price.IsNonNegative, "Price cannot be negative.");

        var oldPrice = LastPrice;

        // Track previous close price for daily change calculations
        // Only update previous close if this update is for a later date
        if (LastPriceDate.HasValue)
        {
            // Comparison is by calendar day, so a second update on the same day keeps the previous
            // close from the prior day.
            if (priceDate.Date > LastPriceDate.Value.Date)
            {
                // This is a new day - save the old price as previous close
                PreviousClosePrice = LastPrice;
            }
        }

        // An earlier day only adds its history entry; LastPrice, LastPriceDate and the previous
        // close stay as they are.
        if (!LastPriceDate.HasValue || priceDate.Date >= LastPriceDate.Value.Date)
        {
            LastPrice = price;
            LastPriceDate = priceDate;
        }
        IncrementVersion();

        // Create price history entry if requested
        if (recordHistory)
        {
            // The history entry reuses this security's ID, which PriceHistory requires to be
            // non-empty.
            var historyEntry = PriceHistory.Create(Id, priceDate, price);
            _priceHistory.Add(historyEntry);
        }

        AddDomainEvent(new SecurityPriceUpdatedEvent(Id, oldPrice, price, priceDate));
    }

    public void UpdatePrice(Money price)
    {
        // Uses UTC now and records history by default.
        UpdatePrice(price, DateTime.UtcNow);
    }

    /// <summary>
    /// Sets the previous close price (typically from market data provider)
    /// </summary>
    public void SetPreviousClosePrice(Money price)
    {
        Guard.NotNull(price, nameof(price));
        Guard.Require(price.IsNonNegative, "Price cannot be negative.");

        // The equality check relies on Money's own equality; unchanged prices do not bump the
        // version.
        if (PreviousClosePrice == price) return;

        PreviousClosePrice = price;
        IncrementVersion();
    }

    public void Deactivate()
    {
        if (!IsActive) return;

        IsActive = false;
        IncrementVersion();
        AddDomainEvent(new SecurityDeactivatedEvent(Id, Symbol));
    }

    public void Reactivate()
    {
        if (IsActive) return;

        IsActive = true;
        IncrementVersion();
        AddDomainEvent(new SecurityReactivatedEvent(Id, Symbol));
    }

    /// <summary>
    /// Rounds shares to the appropriate decimal places for this security.
    /// Uses MidpointRounding.AwayFromZero for financial accuracy.
    /// </summary>
    public decimal RoundShares(decimal shares)
    {
        // Example: 2 places turns 1.005 into 1.01, where banker's rounding would give 1.00.
        return Math.Round(shares, DecimalPlaces, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Gets the current value of holding particular shares of this security.
    /// </summary>
    public Money? GetValue(decimal shares)
    {
        if (LastPrice == null)
            return null;

        // Shares are not rounded here; pass them through RoundShares first if precision matters.
        return LastPrice.Multiply(shares);
    }
}
