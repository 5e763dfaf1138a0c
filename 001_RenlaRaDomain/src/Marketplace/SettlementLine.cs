/*
 * Represents one imported settlement row, keeping its raw description, a normalized form with
 * trailing reference suffixes removed, and its signed amount. A line starts with category Unknown
 * and confidence Unmapped. ApplyMapping assigns a category, an account and an optional rule, while
 * MarkAsMarketplaceFacilitatorTax can tag tax-like rows that are still unmapped. SetAccrualDate
 * and LinkToTransaction later attach an accrual period and the posted ledger transaction.
 */
using System.Text.RegularExpressions;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// A single fee/adjustment line from a marketplace settlement.
/// </summary>
public class SettlementLine : Entity<SettlementLineId>
{
    public SettlementId SettlementId { get; private set; } = null!;
    
    public DateOnly PostingDate { get; private set; }
    public string TransactionType { get; private set; } = null!;
    public string AmountDescription { get; private set; } = null!;
    /// <summary>
    /// Derived once in Create from AmountDescription and never updated afterward.
    /// </summary>
    public string NormalizedDescription { get; private set; } = null!;
    public Money Amount { get; private set; } = null!;
    
    /// <summary>Order or shipment reference.</summary>
    public string? OrderId { get; private set; }
    public string? Sku { get; private set; }
    
    /// <summary>Marketplace or channel (e.g. "Amazon.ca", "Target.com").</summary>
    public string? Marketplace { get; private set; }
    
    // Mapping Fields
    public SettlementLineCategory LineCategory { get; private set; }
    
    /// <summary>The category this line is mapped to.</summary>
    public CategoryId? MappedCategoryId { get; private set; }
    public AccountId? MappedAccountId { get; private set; }
    
    /// <summary>The FeeMapping rule that automatically resolved this line.</summary>
    public FeeMappingId? AppliedMappingRuleId { get; private set; }
    
    /// <summary>
    /// Starts as Unmapped, and MarkAsMarketplaceFacilitatorTax checks it so that it does not
    /// override an existing mapping.
    /// </summary>
    public MappingConfidence MappingConfidence { get; private set; }
    
    /// <summary>Accrual date — paid-in-advance subscriptions allocate to the month of service.</summary>
    public DateOnly? AccrualDate { get; private set; }
    /// <summary>
    /// FiscalMonth and FiscalYear are set only together, by SetAccrualDate, from the calendar month
    /// and year of the accrual date.
    /// </summary>
    public int? FiscalMonth { get; private set; }
    public int? FiscalYear { get; private set; }
    
    /// <summary>The transaction generated when this line was posted to the ledger.</summary>
    public TransactionId? CreatedTransactionId { get; private set; }

    private SettlementLine() { }
    private SettlementLine(SettlementLineId id) : base(id) { }

    public static SettlementLine Create(
        SettlementId settlementId,
        DateOnly postingDate,
        string transactionType,
        string amountDescription,
        Money amount,
        string? orderId = null,
        string? sku = null,
        string? marketplace = null)
    {
        Guard.NotNull(settlementId);
        Guard.NotNullOrWhiteSpace(transactionType);
        Guard.NotNullOrWhiteSpace(amountDescription);
        Guard.NotNull(amount);

        return new SettlementLine(SettlementLineId.New())
        {
            SettlementId = settlementId,
            PostingDate = postingDate,
            TransactionType = transactionType,
            AmountDescription = amountDescription,
            NormalizedDescription = NormalizeDescription(amountDescription),
            Amount = amount,
            OrderId = orderId,
            Sku = sku,
            Marketplace = marketplace,
            LineCategory = SettlementLineCategory.Unknown,
            MappingConfidence = MappingConfidence.Unmapped
        };
    }

    /// <summary>Applies a resolved mapping rule to this line.</summary>
    public void ApplyMapping(
        CategoryId categoryId, 
        AccountId accountId, 
        SettlementLineCategory lineCategory, 
        MappingConfidence confidence,
        FeeMappingId? ruleId = null)
    {
        Guard.NotNull(categoryId);
        Guard.NotNull(accountId);
        
        // Overwrites any earlier mapping, including one made by MarkAsMarketplaceFacilitatorTax,
        // and a null ruleId clears AppliedMappingRuleId.
        MappedCategoryId = categoryId;
        MappedAccountId = accountId;
        LineCategory = lineCategory;
        MappingConfidence = confidence;
        AppliedMappingRuleId = ruleId;
    }
    
    public void MarkAsMarketplaceFacilitatorTax()
    {
        // A line that already has any confidence other than Unmapped is left alone, so earlier
        // mappings win over this heuristic.
        if (MappingConfidence != MappingConfidence.Unmapped) return;
        if (!IsTaxDescription()) return;

        // Only the category and confidence change here, and MappedCategoryId and MappedAccountId
        // stay null.
        LineCategory = SettlementLineCategory.Tax;
        MappingConfidence = MappingConfidence.Auto;
    }

    private bool IsTaxDescription()
    {
        var desc = AmountDescription;
        if (string.IsNullOrWhiteSpace(desc)) return false;

        // These are plain case-insensitive substring tests, so 'Shipping Tax', 'gst adjustment' or
        // any text containing one of these letter groups qualifies.
        return desc.Contains("Tax", StringComparison.OrdinalIgnoreCase)
            || desc.Contains("GST", StringComparison.OrdinalIgnoreCase)
            || desc.Contains("VAT", StringComparison.OrdinalIgnoreCase)
            || desc.Contains("HST", StringComparison.OrdinalIgnoreCase)
            || desc.Contains("PST", StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>Sets an explicit accrual date to distribute the expense cost across specific months.</summary>
    public void SetAccrualDate(DateOnly accrualDate)
    {
        AccrualDate = accrualDate;
        // For example, an accrual date in month 3 gives FiscalMonth 3 and that date's year as
        // FiscalYear.
        FiscalMonth = accrualDate.Month;
        FiscalYear = accrualDate.Year;
    }
    
    /// <summary>Associates this fee line with a ledger transaction.</summary>
    public void LinkToTransaction(TransactionId transactionId)
    {
        Guard.NotNull(transactionId);
        CreatedTransactionId = transactionId;
    }

    private static string NormalizeDescription(string description)
    {
        // Each pass strips only one trailing group: first a parenthesized suffix, then a bracketed
        // one, then a dash followed by optional letters, an optional underscore and digits.
        // 'Referral Fee - REF_123' becomes 'Referral Fee'. 'Fee [A] (B)' loses both groups, but
        // 'Fee (B) [A]' keeps '(B)' because the bracket pass runs second.
        var normalized = Regex.Replace(description, @"\s*\([^)]*\)\s*$", "");
        normalized = Regex.Replace(normalized, @"\s*\[[^\]]*\]\s*$", "");
        normalized = Regex.Replace(normalized, @"\s*-\s*[A-Z]*_?\d+\s*$", "", RegexOptions.IgnoreCase);
        return normalized.Trim();
    }
}
