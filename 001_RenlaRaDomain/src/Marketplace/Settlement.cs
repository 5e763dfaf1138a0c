/*
 * Holds one marketplace payout statement and derives summary totals from its lines. Create fixes
 * the period, payout and currency with zeroed totals, and AddLine appends lines that start
 * uncategorized. CalculateSummary recomputes the totals from the lines' categories at the moment
 * it is called, so it must run after the lines are mapped. MatchToDeposit or MarkReconciled then
 * close the settlement, and MarkFailed records a failure reason.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// A marketplace settlement (payout statement) importing fee breakdowns
/// and reconciling deposits to underlying sales and fees.
/// </summary>
public class Settlement : AggregateRoot<SettlementId>
{
    public MarketplaceAccountId MarketplaceAccountId { get; private set; } = null!;
    
    /// <summary>Unique ID from the marketplace (e.g. Amazon's settlement report ID).</summary>
    public string ExternalSettlementId { get; private set; } = null!;
    
    /// <summary>An optional group ID when importing multiple settlements together.</summary>
    public string? ExternalGroupId { get; private set; }
    
    /// <summary>Start of the settlement reconciliation period.</summary>
    public DateOnly PeriodStart { get; private set; }
    
    /// <summary>End of the settlement reconciliation period.</summary>
    public DateOnly PeriodEnd { get; private set; }
    
    /// <summary>Date the marketplace made the funds available in the seller's account.</summary>
    public DateOnly? DepositDate { get; private set; }
    
    /// <summary>
    /// These totals start at zero in Create and are replaced by CalculateSummary, which also sets
    /// CalculatedNet.
    /// </summary>
    public Money GrossSales { get; private set; } = null!;
    public Money TotalFees { get; private set; } = null!;
    public Money TotalRefunds { get; private set; } = null!;
    public Money TotalTax { get; private set; } = null!;
    public Money NetPayout { get; private set; } = null!;
    public Money CalculatedNet { get; private set; } = null!;
    
    public SettlementStatus Status { get; private set; }
    public SettlementImportSource ImportSource { get; private set; }
    
    /// <summary>The clearing account transaction matched to this settlement.</summary>
    public TransactionId? MatchedDepositTransactionId { get; private set; }
    
    /// <summary>
    /// Set only through MatchToDeposit, and reset to null when that method is called without a
    /// variance.
    /// </summary>
    public Money? RoundingVariance { get; private set; }
    public bool IsReconciled { get; private set; }
    
    public byte[]? RawDataCompressed { get; private set; }
    public DateTime ImportedAt { get; private set; }
    public string? ImportNotes { get; private set; }
    
    private readonly List<SettlementLine> _lines = [];
    
    public IReadOnlyList<SettlementLine> Lines => _lines.AsReadOnly();

    private Settlement() { }
    private Settlement(SettlementId id) : base(id) { }

    public static Settlement Create(
        MarketplaceAccountId marketplaceAccountId,
        string externalSettlementId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Money netPayout,
        SettlementImportSource importSource,
        DateOnly? depositDate = null)
    {
        Guard.NotNull(marketplaceAccountId);
        Guard.NotNullOrWhiteSpace(externalSettlementId);
        Guard.NotNull(netPayout);
        // Equal dates pass this guard, so a single-day period is valid.
        Guard.Require(periodEnd >= periodStart, "Period end must be >= period start");

        // Status begins as Imported with IsReconciled false, and every total uses the payout's
        // currency.
        return new Settlement(SettlementId.New())
        {
            MarketplaceAccountId = marketplaceAccountId,
            ExternalSettlementId = externalSettlementId,
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            NetPayout = netPayout,
            DepositDate = depositDate,
            ImportSource = importSource,
            Status = SettlementStatus.Imported,
            IsReconciled = false,
            GrossSales = Money.Zero(netPayout.Currency),
            TotalFees = Money.Zero(netPayout.Currency),
            TotalRefunds = Money.Zero(netPayout.Currency),
            TotalTax = Money.Zero(netPayout.Currency),
            ImportedAt = DateTime.UtcNow
        };
    }

    /// <summary>Adds a new, unmapped settlement line.</summary>
    public SettlementLine AddLine(
        DateOnly postingDate,
        string transactionType,
        string amountDescription,
        Money amount,
        string? orderId = null,
        string? sku = null,
        string? marketplace = null)
    {
        // The line carries this settlement's Id and starts in category Unknown, so it adds nothing
        // to the totals until it is mapped.
        var line = SettlementLine.Create(Id, postingDate, transactionType, amountDescription, amount, orderId, sku, marketplace);
        _lines.Add(line);
        return line;
    }
    
    /// <summary>Re-calculates the Gross/Fees/Refunds summary based on the mapped categories.</summary>
    public void CalculateSummary()
    {
        // Every total takes NetPayout's currency, and line amounts are summed without checking
        // their own currency.
        var currency = NetPayout.Currency;
        
        GrossSales = new Money(_lines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount), currency);
        // Sales keep their signs, while fees, refunds and tax use absolute values, so fee lines of
        // -15 and 15 both add 15. Lines in any other category, including Unknown, are skipped.
        TotalFees = new Money(_lines.Where(l => l.LineCategory == SettlementLineCategory.Fee).Sum(l => Math.Abs(l.Amount.Amount)), currency);
        TotalRefunds = new Money(_lines.Where(l => l.LineCategory == SettlementLineCategory.Refund).Sum(l => Math.Abs(l.Amount.Amount)), currency);
        TotalTax = new Money(_lines.Where(l => l.LineCategory == SettlementLineCategory.Tax).Sum(l => Math.Abs(l.Amount.Amount)), currency);
        
        // Tax is not subtracted here. For example, sales of 100, a fee of -15 and a refund of -10
        // give GrossSales 100, TotalFees 15, TotalRefunds 10 and CalculatedNet 75.
        CalculatedNet = GrossSales.Subtract(TotalFees).Subtract(TotalRefunds);
        
        // If the explicit net payout wasn't given, use the calculated net.
        if (NetPayout.Amount == 0 && CalculatedNet.Amount != 0)
        {
            // A payout of exactly zero is treated as not supplied, so in the example above it
            // becomes 75. If both values are zero, the payout stays zero.
            NetPayout = CalculatedNet;
        }
        
        IncrementVersion();
    }
    
    /// <summary>Marks this settlement as matched to a physical bank deposit.</summary>
    public void MatchToDeposit(TransactionId depositTransactionId, Money? roundingVariance = null)
    {
        Guard.NotNull(depositTransactionId);
        // Status and IsReconciled are set together so they agree, and the variance may be null.
        MatchedDepositTransactionId = depositTransactionId;
        RoundingVariance = roundingVariance;
        Status = SettlementStatus.Reconciled;
        IsReconciled = true;
        IncrementVersion();
    }
    
    /// <summary>
    /// Reconciles without recording a deposit or variance, leaving any earlier match as it was.
    /// </summary>
    public void MarkReconciled()
    {
        IsReconciled = true;
        Status = SettlementStatus.Reconciled;
        IncrementVersion();
    }
    
    public void StoreRawData(byte[] compressedData)
    {
        Guard.NotNull(compressedData);
        // Replaces any earlier stored data.
        RawDataCompressed = compressedData;
    }
    
    public void MarkFailed(string reason)
    {
        Guard.NotNullOrWhiteSpace(reason);
        Status = SettlementStatus.Failed;
        // ImportNotes is overwritten with the reason, and IsReconciled is left unchanged.
        ImportNotes = reason;
        IncrementVersion();
    }
}
