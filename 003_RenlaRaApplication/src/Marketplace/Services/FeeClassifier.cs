using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Sorts fee lines into buckets by keyword match on their description; fee amounts are taken in the
/// prevailing sign of their settlement's fee lines, so refunds of fees lower a bucket.
/// </summary>
public static class FeeClassifier
{
    /// <summary>
    /// Classifies fees from settlement lines into breakdown categories.
    /// Referral fees: Referral, Commission, Transaction Fee, Final Value
    /// Fulfillment fees: FBA, Fulfillment, Shipping Label, Pick & Pack, FBT, WFS
    /// Advertising fees: Advertising, Sponsored, PPC, Promoted, Affiliate
    /// Storage fees: Storage, Warehouse, Inventory, Aged inventory
    /// </summary>
    public static FeeBreakdown ClassifyFees(
        IEnumerable<SettlementLine> feeLines,
        IEnumerable<SettlementLine> advertisingLines)
    {
        decimal referral = 0m;
        decimal fulfillment = 0m;
        decimal advertising = 0m;
        decimal storage = 0m;
        decimal other = 0m;
        decimal total = 0m;

        // Build the advertising total from dedicated ad lines first
        var adLineSum = advertisingLines.Sum(l => Math.Abs(l.Amount.Amount));
        // Fees follow the prevailing sign of each settlement's fee lines; lines of the opposite
        // sign lower a bucket.
        var feeSigns = feeLines.GroupBy(l => l.SettlementId)
            .ToDictionary(g => g.Key, g => g.Sum(l => l.Amount.Amount) < 0m ? -1m : 1m);

        foreach (var line in feeLines)
        {
            // The normalized description wins when present; the raw one is used otherwise, and a
            // null from both would throw in the matchers.
            var desc = line.NormalizedDescription ?? line.AmountDescription;
            var absAmount = line.Amount.Amount * feeSigns[line.SettlementId];

            // Order decides ties: advertising is tested first, so "affiliate commission" counts as
            // advertising, not as a referral despite containing "commission".
            if (IsAdvertisingFee(desc))
            {
                advertising += absAmount;
            }
            else if (IsReferralFee(desc))
            {
                referral += absAmount;
            }
            else if (IsFulfillmentFee(desc))
            {
                fulfillment += absAmount;
            }
            else if (IsStorageFee(desc))
            {
                storage += absAmount;
            }
            else
            {
                other += absAmount;
            }
        }

        // The total advertising cost = dedicated ad lines + any ad fees classified from other lines
        var totalAdvertising = adLineSum + advertising;
        // Total is the sum of the buckets, so a line in both inputs is counted twice.
        total = referral + fulfillment + totalAdvertising + storage + other;

        return new FeeBreakdown(
            ReferralFees: referral,
            FulfillmentFees: fulfillment,
            AdvertisingFees: totalAdvertising,
            StorageFees: storage,
            OtherFees: other,
            TotalFees: total
        );
    }

    public static bool IsReferralFee(string description)
    {
        var desc = description.ToLowerInvariant();
        return desc.Contains("referral") ||
               desc.Contains("commission") ||
               desc.Contains("transaction fee") ||
               desc.Contains("final value") ||
               desc.Contains("refund administration fee");
    }

    public static bool IsFulfillmentFee(string description)
    {
        var desc = description.ToLowerInvariant();
        // Plain substring tests: "fba" also matches any word containing those letters, and "fbt
        // fulfillment" is already covered by "fulfillment".
        return desc.Contains("fba") ||
               desc.Contains("fulfillment") ||
               desc.Contains("shipping label") ||
               desc.Contains("pick & pack") ||
               desc.Contains("fbt fulfillment") ||
               desc.Contains("fbt shipping") ||
               desc.Contains("wfs") ||
               desc.Contains("return shipping");
    }

    public static bool IsAdvertisingFee(string description)
    {
        var desc = description.ToLowerInvariant();
        return desc.Contains("advertising") ||
               desc.Contains("sponsored") ||
               desc.Contains("ppc") ||
               desc.Contains("promoted") ||
               desc.Contains("affiliate commission") ||
               desc.Contains("affiliate partner") ||
               desc.Contains("offsite ads") ||
               desc.Contains("etsy ads") ||
               desc.Contains("ad fee") ||
               desc.Contains("premium ad") ||
               desc.Contains("walmart connect");
    }

    public static bool IsStorageFee(string description)
    {
        var desc = description.ToLowerInvariant();
        // "aged inventory" is already matched by "inventory"; all matches are lower-case
        // substrings on an invariant lower-cased copy.
        return desc.Contains("storage") ||
               desc.Contains("warehouse") ||
               desc.Contains("inventory") ||
               desc.Contains("aged inventory");
    }
}

public record FeeBreakdown(
    decimal ReferralFees,
    decimal FulfillmentFees,
    decimal AdvertisingFees,
    decimal StorageFees,
    decimal OtherFees,
    decimal TotalFees
);
