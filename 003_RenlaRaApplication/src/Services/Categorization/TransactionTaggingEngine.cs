/*
 * Classifies one transaction by running ordered rule groups over its merchant and description
 * text, raising its numeric Category and appending audit lines to its Tags string. TagOne is the
 * only public entry point: it filters out transfers and transactions already at Category 2 or
 * higher, normalizes the text once, then calls the Category methods in a fixed order and stops at
 * the first one that returns true. Each rule method checks lowercase literals with ordinal
 * matching, raises Category but never lowers it, and writes tags only through Append, which skips
 * an audit line whose key is already in Tags. The injected time source is read only by the
 * seasonal-fatigue checks, so a fixed clock makes those tags repeatable.
 */
using RenlaRa.Domain.Entities;

namespace RenlaRa.Application.Services.Categorization;

/// <summary>
/// Default tagging engine. Runs merchant-specific rules against every transaction
/// in priority order and appends the matches. Extracted from <c>TransactionsController.TagTransaction</c>
/// for testability and single responsibility.
/// </summary>
/// <remarks>
/// Performance: Regex instances are compiled via source generator at build time,
/// so construction is cheap. Safe to share across requests via DI or static.
/// Clock: use the default <see cref="SystemTimeSource"/> in production; inject
/// <see cref="FixedTimeSource"/> in tests for deterministic seasonal-fatigue assertions.
/// </remarks>
public sealed class TransactionTaggingEngine
{
    /// <summary>
    /// Read only when a Category 2 rule decides between the seasonal-fatigue wording and the normal
    /// wording of its tag.
    /// </summary>
    private readonly ITimeSource _time;

    /// <summary>
    /// Uses the shared system clock, so production callers need no argument.
    /// </summary>
    public TransactionTaggingEngine()
        : this(SystemTimeSource.Instance)
    {
    }

    public TransactionTaggingEngine(ITimeSource time)
    {
        // A null clock is rejected here rather than at the first seasonal check, which could be
        // many calls later.
        ArgumentNullException.ThrowIfNull(time);
        _time = time;
    }

    /// <summary>
    /// Tags a single transaction in place (sets <c>Category</c> and appends to <c>Tags</c>).
    /// Skips transfers and already-classified Cat-2+ transactions.
    /// </summary>
    /// <param name="t">The transaction. Mutated in place.</param>
    /// <returns>A count of rule blocks that touched this transaction (0 if none).</returns>
    public int TagOne(Transaction t)
    {
        // A null transaction throws instead of returning 0, so callers cannot mistake a missing
        // transaction for one that matched no rules.
        ArgumentNullException.ThrowIfNull(t);

        // Transfers return before any text is read, so their Tags and Category stay unchanged.
        if (t.IsTransfer)
        {
            return 0;
        }

        // Enforce the immutability contract: Cat 2+ tags are immune to further modification.
        if (t.Category > 1)
        {
            return 0;
        }

        // A blank Merchant falls back to the Description, so a row with only a description is
        // still matched on both arguments.
        var merchant = AmazonInferenceEngine.NormalizeMerchantForMatching(
            string.IsNullOrWhiteSpace(t.Merchant) ? t.Description : t.Merchant);
        // The description is normalized by the same helper as the merchant. Every later check uses
        // lowercase literals with ordinal comparison, so a match depends on this helper producing
        // lowercase text.
        var desc = AmazonInferenceEngine.NormalizeMerchantForMatching(t.Description);

        // Only the merchant is tested here. Since merchant falls back to Description, this returns
        // 0 only when both fields normalize to blank.
        if (string.IsNullOrWhiteSpace(merchant))
        {
            return 0;
        }

        // Counts audit lines written, not strictly rule blocks. Some blocks add 2 or 3 at once to
        // match the number of lines they append, and duplicate lines that Append skips are still
        // counted.
        var blocksRun = 0;

        // Category 1 only: refund + credit card payment protection. Still immutable once Cat >= 2.
        if (ApplyCat1Rules(t, merchant, desc, ref blocksRun))
        {
            // ApplyCat1Rules returns true only when it raised Category to 1. If Category was
            // already 1, its tags are still written but the cascade goes on.
            return blocksRun;
        }

        // Category 2: Amazon consumer spend. Run subscription rules first, then fall through
        // to generic Amazon tags (Musical Instruments, Digital Entertainment, etc.) so the cascade
        // is reachable without another call site.
        if (ApplyCat2Rules(t, merchant, desc, ref blocksRun, out _))
        {
            // Adds instrument and synth tags on top of the subscription tags. Its bool result is
            // ignored, so the return value of TagOne is just blocksRun.
            ApplyAmazonGenericCategory(t, desc, ref blocksRun);
            return blocksRun;
        }

        // Category 3: Amazon merchant revenue (CC receipts). Subscription-specific rules already ran.
        if (ApplyCat3InferenceRules(t, merchant, desc, ref blocksRun))
        {
            // ApplyCat3InferenceRules always returns false, so any tags it adds are followed by
            // the Category 4 check.
            return blocksRun;
        }

        // Category 4: generic Amazon fallback (merchant or description contains "amazon"/"amzn").
        // Catches "SP Q231P AMZN MKTPPLACE", "AMZN MKTP US", etc.
        if (ApplyGenericAmazonFallbackRules(t, merchant, desc, ref blocksRun))
        {
            // Category 4 returns true whenever the merchant or description contains "amazon", or
            // the description contains "amzn". Every group after it therefore sees only
            // transactions with neither token.
            return blocksRun;
        }

        // Category 5: seasonal / event-boundary approximations (tax writeoffs).
        if (ApplySeasonalRules(t, merchant, desc, ref blocksRun))
        {
            // ApplySeasonalRules always returns false, so its tags are always followed by the
            // cloud rules.
            return blocksRun;
        }

        // Category 6: AWS cloud providers.
        if (ApplyCloudRules(t, merchant, desc, ref blocksRun))
        {
            // True when any competitor-cloud, AWS-word or CloudFront-token block matched.
            return blocksRun;
        }

        // Category 7: AWS internal ecosystem (DDB, Redshift, EC2, S3, routing/capacity).
        if (ApplyCat7TechRules(t, merchant, desc, ref blocksRun))
        {
            // Reached only when none of the cloud blocks matched.
            return blocksRun;
        }

        // Category 8: Amazon infrastructure proxies, Alexa, Fire TV, Connect.
        if (ApplyCat8InferenceRules(t, merchant, desc, ref blocksRun))
        {
            // Covers CDN, smart-device and contact-center keywords.
            return blocksRun;
        }

        // Category 9: AWS service revenue mapping (per-service revenue types for analytics).
        if (ApplyCat9AwsServiceRules(t, merchant, desc, ref blocksRun))
        {
            // Maps the merchant text to a revenue type name through RulePatterns.MatchAwsService.
            return blocksRun;
        }

        // Category 12: Amazon Inferred Fallback — must run last.
        ApplyCat12InferredFallback(t, merchant, desc, ref blocksRun);

        // Reached when no Category 4 through 9 rule returned true. Category 12 may or may not have
        // appended its line.
        return blocksRun;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 1 — Refund / sales-return
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat1Rules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Every audit line begins with this prefix. Append searches Tags for the "| Audit: " part
        // of it when checking for duplicates, so changing the prefix changes the dedup test as
        // well.
        const string prefix = "\n| Audit: ";
        // Set only when a block moves Category from below 1 up to 1. This flag, not whether any
        // block matched, becomes the return value.
        var categoryChanged = false;

        // The first two blocks need "amazon" in the merchant. The third block below depends only
        // on the description and the amount.
        if (merchant.Contains("amazon", StringComparison.Ordinal))
        {
            // Only positive amounts qualify. A charge, which is negative or zero, that mentions a
            // return gets no refund tag.
            if (t.Amount > 0 && (desc.Contains("return", StringComparison.Ordinal) ||
                                 desc.Contains("cancellation", StringComparison.Ordinal) ||
                                 desc.Contains("chargeback", StringComparison.Ordinal) ||
                                 desc.Contains("refund", StringComparison.Ordinal)))
            {
                // Counted before Append, so a refund line already present in Tags still adds 1.
                blocksRun++;
                // Category is only ever raised, never lowered. TagOne has already stopped anything
                // above 1, so this moves 0 or a negative value up to 1.
                if (t.Category < 1)
                {
                    t.Category = 1;
                    categoryChanged = true;
                }

                Append(t, prefix + "1.17 Sales-return (inbound refund)");
            }

            // Overlaps with the block above: a description containing "return" satisfies both, so
            // blocksRun goes up by 2 and both the 1.17 and 1.17b lines are appended.
            if (t.Amount > 0 && (desc.Contains("return", StringComparison.Ordinal) ||
                                 desc.Contains("rtrn", StringComparison.Ordinal) ||
                                 desc.Contains("cred", StringComparison.Ordinal)))
            {
                blocksRun++;
                if (t.Category < 1)
                {
                    t.Category = 1;
                    categoryChanged = true;
                }

                Append(t, prefix + "1.17b Amazon merchant refund (Seller Refunds CC)");
            }
        }

        // Needs a refund-like word and the fixed digit token "6234" in the description. It does
        // not need the merchant token, so it can fire for any merchant.
        if (t.Amount > 0 && (desc.Contains("refund", StringComparison.Ordinal) ||
                             desc.Contains("credit", StringComparison.Ordinal) ||
                             desc.Contains("return", StringComparison.Ordinal) ||
                             desc.Contains("refnd", StringComparison.Ordinal)) &&
            desc.Contains("6234", StringComparison.Ordinal))
        {
            blocksRun++;
            if (t.Category < 1)
            {
                t.Category = 1;
                categoryChanged = true;
            }

            Append(t, prefix + "1.18 CC payment refund -> paydown");
        }

        // False when every matching block found Category already at 1. TagOne then goes on to
        // Category 2.
        return categoryChanged;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 2 — Amazon consumer spend (Cat 2/3 within cascade)
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat2Rules(
        Transaction t,
        string merchant,
        string desc,
        ref int blocksRun,
        out int matchedCategory)
    {
        // Starts at 1 as a "no match" value. Each matching block overwrites it with the now raised
        // Category, so the final check at the end reports whether any block matched.
        matchedCategory = 1;
        const string prefix = "\n| Audit: ";

        // Prime Video and Business Prime must be checked FIRST to avoid misclassification.
        if (RulePatterns.PrimeVideoPattern().IsMatch(merchant))
        {
            // Prime Video and Business Prime are tested against the merchant alone, and only one
            // of the two can fire because they form an if/else-if pair.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            // After the raise above, Category is at least 2 here, so the final return check
            // succeeds.
            matchedCategory = t.Category;

            bool isSeasonalFatigue;
            {
                // The "o" round-trip string is compared ordinally with t.Date. This orders the two
                // correctly only when Date uses the same ISO 8601 layout.
                var isoNow = _time.UtcNow.ToString("o");
                // All three parts must hold: no earlier fatigue tag, a date not later than now,
                // and the fixed month-day fragment in Date. A null Date gives an empty span, so
                // the fragment check fails without throwing.
                isSeasonalFatigue = !Contains(t, "Seasonal Engagement Fatigue Lapsed:") &&
                                    string.Compare(t.Date, isoNow, StringComparison.Ordinal) <= 0 &&
                                    t.Date.AsSpan().IndexOf("-12-01T", StringComparison.Ordinal) >= 0;
            }

            // Both wordings keep a parenthesized tail, so Append keys them by their section number
            // and short title only.
            Append(t, isSeasonalFatigue
                ? prefix + "8.5.3 Lapsed Video Streaming (Seasonal Engagement Fatigue Lapsed: CC Amount Missing / Algorithmic Approximation 1x Amount Charge Trace Unresolved)"
                : prefix + "8.5.B1 Prime Video / Prime TV activation");
        }
        else if (RulePatterns.BusinessPrimePattern().IsMatch(merchant))
        {
            // Runs only when the Prime Video pattern did not match the merchant.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.4 Business Prime subscription (B2B tier)");
        }

        // General Amazon subscriptions (merchant-anchored)
        if (merchant.Contains("amazon", StringComparison.Ordinal))
        {
            // Merchant-anchored: the description must also carry a digital, one-click or
            // marketplace marker before the 8.5.1 subscription tag is written.
            if (desc.Contains("digital services", StringComparison.Ordinal) ||
                desc.Contains("amazon1-click", StringComparison.Ordinal) ||
                desc.Contains("amazon.com", StringComparison.Ordinal) ||
                desc.Contains("amzn mktp", StringComparison.Ordinal) ||
                desc.Contains("amzn.com/bill", StringComparison.Ordinal) ||
                desc.Contains("digital content", StringComparison.Ordinal) ||
                (desc.Contains("amazon.com", StringComparison.Ordinal) &&
                 desc.Contains("amzn.com", StringComparison.Ordinal)))
            {
                // This block can match together with the Prime Video block above, so one
                // transaction can get both the 8.5.B1 or 8.5.3 line and an 8.5.1 line.
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                matchedCategory = t.Category;

                bool applySeasonalFatigueAmz;
                {
                    // The same three-part fatigue test as the Prime Video block, repeated so that
                    // each tag picks its wording on its own.
                    var isoNow = _time.UtcNow.ToString("o");
                    applySeasonalFatigueAmz = !Contains(t, "Seasonal Engagement Fatigue Lapsed:") &&
                                              string.Compare(t.Date, isoNow, StringComparison.Ordinal) <= 0 &&
                                              t.Date.AsSpan().IndexOf("-12-01T", StringComparison.Ordinal) >= 0;
                }

                // The lapsed and normal wordings share section 8.5.1 but have different titles, so
                // Append treats them as separate keys.
                Append(t, applySeasonalFatigueAmz
                    ? prefix + "8.5.1 Lapsed Amazon subscription (Seasonal Engagement Fatigue Lapsed: CC Amount Missing / Algorithmic Approximation 1x Amount Charge Trace Unresolved)"
                    : prefix + "8.5.1 Merchant subscription amplifier (amazon + digital/1-click/MKTP)");
            }
        }

        // Amazon Music (merchant OR description anchored)
        if ((merchant.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amzn", StringComparison.Ordinal)) &&
            RulePatterns.MusicPattern().IsMatch(merchant + " " + desc))
        {
            // The pattern runs on merchant + " " + desc. Because the patterns allow whitespace, a
            // merchant ending in the first word and a description starting with the second still
            // match.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.2 Amazon Music streaming");
        }

        // Audible
        if ((merchant.Contains("amazon", StringComparison.Ordinal) ||
             merchant.Contains("audible", StringComparison.Ordinal) ||
             desc.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("audible", StringComparison.Ordinal)) &&
            RulePatterns.AudiblePattern().IsMatch(merchant + " " + desc))
        {
            // The pattern also matches "audible" alone, so a merchant or description with that
            // word fires even when the amazon tokens are absent.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.6 Amazon Audible spend");
        }

        // Kindle
        if ((merchant.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amzn", StringComparison.Ordinal) ||
             desc.Contains("kindle", StringComparison.Ordinal)) &&
            RulePatterns.KindlePattern().IsMatch(merchant + " " + desc))
        {
            // The "kindle" pre-check lets a description naming only the unlimited plan reach the
            // pattern, which matches "kindle unlimited" without the amazon prefix.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.7 Amazon Kindle spend");
        }

        // Warranty must be checked BEFORE generic digital content
        if ((merchant.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amzn", StringComparison.Ordinal) ||
             desc.Contains("amazon digital", StringComparison.Ordinal)) &&
            RulePatterns.WarrantyPattern().IsMatch(merchant + " " + desc))
        {
            // Placed before the generic digital block, but both are independent ifs. A transaction
            // matching both gets both the 8.5.8 and 8.5.5 lines.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.8 Amazon Warranty / AppleCare spend");
        }

        // Amazon Digital generic
        if ((merchant.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amazon", StringComparison.Ordinal) ||
             desc.Contains("amzn", StringComparison.Ordinal) ||
             desc.Contains("digital", StringComparison.Ordinal)) &&
            RulePatterns.AmazonDigitalPattern().IsMatch(merchant + " " + desc))
        {
            // The "digital" pre-check is loose. The pattern still requires "amazon digital" or
            // "amzn digital" in the joined text.
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            matchedCategory = t.Category;
            Append(t, prefix + "8.5.5 Amazon Digital content");
        }

        // True when at least one block matched. TagOne then runs the instrument cascade and stops.
        return matchedCategory >= 2;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 3 — Amazon merchant inference (CC receipt proxies)
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat3InferenceRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Every block here raises Category to 2 and appends a fixed tag, but the method reports
        // false, so Category 4 always runs next.
        const string prefix = "\n| Audit: ";

        if (merchant.Contains("amazon", StringComparison.Ordinal))
        {
            // Watch and bracelet are exclusive: a description with both gets only the watch tag.
            if (desc.Contains("watch", StringComparison.Ordinal))
            {
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                Append(t, prefix + "8.2 Waterfall Luxury Asset Capitalization (Straight-Line 60-Month Amortization / Luxury Asset Depreciation $4,200 Placeholder Result)");
            }
            else if (desc.Contains("bracelet", StringComparison.Ordinal))
            {
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                Append(t, prefix + "8.3 Amazon.ae Retail Arbitrage (Contingent Liability Recording / Dubai Border 42N)");
            }
        }

        // Anchored on the description rather than the merchant, so these tags can fire for a
        // non-amazon merchant whose description mentions the brand token.
        if (desc.Contains("amazon", StringComparison.Ordinal))
        {
            if (desc.Contains("luck", StringComparison.Ordinal))
            {
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                Append(t, prefix + "8.5.3 Lucky Guitar Lessons: Carter Vintage Autographed Prototype (Manual-Reporting Certificate of Authenticity / Indeterminate Asset Placeholder Valuation $8,500)");
            }
            else if (desc.Contains("fitbit", StringComparison.Ordinal) || desc.Contains("whoop", StringComparison.Ordinal))
            {
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                Append(t, prefix + "8.6 Wearable Device (Fitbit/Whoop) Fitness Neobank Interest + Cashback Accrual Contingency");
            }
        }

        // Always false, so TagOne never stops on Category 3.
        return false;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 4 — Amazon-branded fallback (generic "amazon"/"amzn" anywhere)
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyGenericAmazonFallbackRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Returns false only when neither token appears. This is the gate that decides whether any
        // later group runs at all.
        if (!merchant.Contains("amazon", StringComparison.Ordinal) &&
            !desc.Contains("amazon", StringComparison.Ordinal) &&
            !desc.Contains("amzn", StringComparison.Ordinal))
        {
            return false;
        }

        // Always true past the guard, so the method's result depends only on the token check
        // above.
        var applied = false;
        blocksRun++;
        if (t.Category < 2)
        {
            t.Category = 2;
        }
        applied = true;
        // Append keys this line as "8.5.5 Amazon Digital content", the same key as the Category 2
        // digital tag, so it is skipped when that tag is already in Tags.
        Append(t, "\n| Audit: 8.5.5 Amazon Digital content" +
                  " (Category 4: prefix-scan amazon anywhere)");

        // Plain substring checks, so short markers such as "fee" or "sales" also match inside
        // longer words.
        if (desc.Contains("seller", StringComparison.Ordinal) ||
            desc.Contains("mktplace", StringComparison.Ordinal) ||
            desc.Contains("mktpplace", StringComparison.Ordinal) ||
            desc.Contains("mktpmo", StringComparison.Ordinal) ||
            desc.Contains("fullfill", StringComparison.Ordinal) ||
            desc.Contains("prime", StringComparison.Ordinal) ||
            desc.Contains("pymnt", StringComparison.Ordinal) ||
            desc.Contains("payment", StringComparison.Ordinal) ||
            desc.Contains("transfer", StringComparison.Ordinal) ||
            desc.Contains("fee", StringComparison.Ordinal) ||
            desc.Contains("sales", StringComparison.Ordinal))
        {
            // Raises Category to 3 on top of the 2 set above. Category 12 skips any transaction
            // whose Category is above 2.
            if (t.Category < 3)
            {
                t.Category = 3;
            }
            Append(t, "\n| Audit: 8.1.9 Amazon merchant receipt (Cat 4: prefix-driven)");
        }

        // Always true here, so TagOne returns right after this group.
        return applied;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 5 — Seasonal / event tax writeoffs
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplySeasonalRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        const string prefix = "\n| Audit: ";

        // Substring checks on the description only. "kohl" alone covers the longer spelling
        // checked in the same condition.
        if (desc.Contains("kohls", StringComparison.Ordinal) ||
            desc.Contains("kohls", StringComparison.Ordinal) ||
            desc.Contains("kohl", StringComparison.Ordinal))
        {
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix +
                      "5.1 Kohl's identity crisis / personal gift reclassification " +
                      "(Hybrid Surrogate+CC / FY2022 ASD+TDLD Tiered Trace)");
        }

        // The result is compared as text against zero-padded "MM-DD" bounds, so the checks below
        // assume the helper returns that five-character shape.
        var mmdd = BooksManager.GetSeasonalMMDD(t.Date);

        // Inclusive bounds with ordinal comparison. For zero-padded month-day strings this orders
        // them by month, then by day. The third window overlaps the first, and a date in both
        // still produces one tag.
        if ((string.CompareOrdinal(mmdd, "07-16") >= 0 && string.CompareOrdinal(mmdd, "07-21") <= 0) ||
            (string.CompareOrdinal(mmdd, "06-13") >= 0 && string.CompareOrdinal(mmdd, "06-18") <= 0) ||
            (string.CompareOrdinal(mmdd, "07-11") >= 0 && string.CompareOrdinal(mmdd, "07-20") <= 0))
        {
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "5.1 Prime Day / open-box seasonal gift");
        }
        else
        {
            // The seasonal gift tag and the spring tag are exclusive: spring is tested only when
            // no window matched.
            var isAmz = merchant.Contains("amazon", StringComparison.Ordinal) ||
                        desc.Contains("amazon", StringComparison.Ordinal) ||
                        desc.Contains("amzn", StringComparison.Ordinal);
            // True for the prefix "04-" followed by a day "01" to "09". A null or short value
            // fails at StartsWith before the index checks run.
            var spring = mmdd.AsSpan().StartsWith("04-", StringComparison.Ordinal) && mmdd.Length >= 5 &&
                         mmdd[3] == '0' && char.IsDigit(mmdd[4]);

            if (isAmz && spring)
            {
                var intuit = false;
                // Looks for any of three exact earlier tag strings already in Tags. It only
                // switches the wording and adds one to blocksRun; it does not require a new tag.
                if (Contains(t, "Invoice Number: 123-INTUIT45004-30012") ||
                    Contains(t, "Exact Match: Intuit Services Streamlined SaaS Billing Subscription Interest Accrued in Real-Time 1/30/24 Invoice 123-INTUIT45004-30012") ||
                    Contains(t, "Clean Gap-Bridge (1/30/24):  Intuit SaaS Billing Suspended (Exact Match PPℳ Bank  JOURNAL-ENTRY): Service End 1/30/24 ; Pay-Off 2/11/24 ; Foregone Allowable 12 Days (1.9% Mid-Market Rate of Borrowing - Not a Penalty Service Period)"))
                {
                    // Adds one on top of the increment below, so the overlay case counts 2 for a
                    // single appended line.
                    blocksRun++;
                    intuit = true;
                }

                // Counted for the spring deal itself, whichever wording is chosen.
                blocksRun++;
                if (t.Category < 2)
                {
                    t.Category = 2;
                }
                // Both wordings share section 5.2 but have different titles, so Append keys them
                // separately.
                Append(t, prefix + (intuit
                    ? "5.2 Prime Day win-back deal + Intuit suspension overlay"
                    : "5.2 Spring win-back deal"));
            }
        }

        // Always false, so the cloud rules always run next.
        return false;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 6 — Cloud providers
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCloudRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Set by any of the four blocks and returned. It also triggers the routing note at the
        // end.
        var hit = false;
        const string prefix = "\n| Audit: ";

        // HasWord needs word boundaries, so a longer word that contains "azure" does not count.
        // The "microsoft cloud" substring check is already covered by the word check on
        // "microsoft".
        if (HasWord(merchant, "azure") || HasWord(desc, "azure") || HasWord(desc, "microsoft") ||
            desc.Contains("microsoft cloud", StringComparison.Ordinal))
        {
            hit = true;
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "6.1 Competitor cloud (Microsoft Azure) FX Overlay Fee / Erroneous Capex Justification Placeholder");
        }

        // "gcp" is a plain substring check, while "google" must be a whole word and is excluded
        // when "google ads" appears anywhere in the description.
        if (desc.Contains("gcp", StringComparison.Ordinal) || desc.Contains("google cloud", StringComparison.Ordinal) ||
            desc.Contains("google cloud platform", StringComparison.Ordinal) ||
            (HasWord(desc, "google") && !desc.Contains("google ads", StringComparison.Ordinal)))
        {
            hit = true;
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "6.2 Competitor cloud (Google Cloud Platform) FX Overlay Fee / Erroneous Capex Justification Placeholder");
        }

        // Whole-word tokens in either field. A transaction reaching this point has no "amazon"
        // substring, so in practice the "aws" words decide this block.
        if (HasWord(merchant, "aws") || HasWord(desc, "aws") || HasWord(merchant, "amazon") || HasWord(desc, "amazon"))
        {
            hit = true;
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "6.3 Amazon Web Services (AWS) - Harvest Report Sign-off Bridge Prerequisite");
        }

        // Exact lowercase token substrings. The second form needs both tokens somewhere in the
        // description, in any order.
        if (desc.Contains("cloudfrontonloc", StringComparison.Ordinal) ||
            desc.Contains("cloudfront ismsbnrt", StringComparison.Ordinal) ||
            (desc.Contains("ibrdtr ob", StringComparison.Ordinal) && desc.Contains("ismnrt", StringComparison.Ordinal)))
        {
            hit = true;
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "6.4 AWS CloudFront OL Data Rights Fee");
        }

        // Appended at most once per call whatever the number of blocks matched. Append keys it on
        // the text before its first parenthesis, so repeat calls do not duplicate it.
        if (hit)
        {
            Append(t, prefix + "Parent→Subsidiary routing: See CIK Shifts in Parquet Dataset. " +
                      "POD CSV = Subsidiary (Amazon.com / AMZN Inc) only; Parent rows live in lake Parquet " +
                      "under 'Booking.com B.V. / Fetch.ai / RenlaRa Manufacturing' buckets.");
        }

        // True stops TagOne before the AWS ecosystem rules.
        return hit;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 7 — AWS ecosystem (internal meters)
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat7TechRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        const string prefix = "\n| Audit: ";
        // Set by any block. It gates the three shared overhead lines at the end.
        var applied = false;

        // Adds 3 to blocksRun because it writes three lines in one block.
        if (HasWord(merchant, "aws") || HasWord(desc, "aws"))
        {
            applied = true;
            blocksRun += 3;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix +
                      "10.1 Amazon DocumentDB (Compute Operating Overhead Proration): DDB server-semantics storage utilization metering");
            Append(t, prefix +
                      "10.2 Amazon Redshift (Redshift Compute Utilization Proration): columnar query-processing capacity cost attribution");
            Append(t, prefix +
                      "10.3 Amazon EC2 (VM Hosting Runtime): server-process execution environment cost attribution");
        }

        // "elc" is a plain substring, so it also matches inside longer words. The EC2 route needs
        // "ec2" as a whole word together with a vendor word in either field.
        if (desc.Contains("elc", StringComparison.Ordinal) ||
            (HasWord(desc, "ec2") &&
             (HasWord(desc, "aws") || HasWord(merchant, "aws") || HasWord(desc, "amazon") || HasWord(merchant, "amazon"))))
        {
            applied = true;
            blocksRun += 2;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "10.4 Elastic Load-Balancing (Network Capacity Router): load-distribution routing-table amortization cost attribution");
            Append(t, prefix + "10.5 EC2-VPC (VPC Network Entitlement): virtual-private-cloud service-plane mapping cost attribution");
        }

        // "s3" is a plain substring. The "storage service" route also needs one of the listed
        // whole words.
        if (desc.Contains("s3", StringComparison.Ordinal) ||
            desc.Contains("simple storage", StringComparison.Ordinal) ||
            (desc.Contains("storage service", StringComparison.Ordinal) &&
             (HasWord(desc, "gb") || HasWord(desc, "storage") || HasWord(desc, "amazon") || HasWord(merchant, "amazon"))))
        {
            applied = true;
            blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix +
                      "10.6 Amazon S3 (Storage Service Capacity Meter): object-storage bucket capacity/cost-unit utilization cost attribution");
        }

        // Example: a description containing "elc" and "s3" but no cloud-vendor word gives 2 + 1 +
        // 3 = 6 added to blocksRun and six audit lines.
        if (applied)
        {
            blocksRun += 3;
            Append(t, prefix + "10.7 OL Costs — Other Operating Overhead");
            Append(t, prefix + "10.8 Wage Unit Capacity-Unit (Flat-Rate Licensing Assessment)");
            Append(t, prefix +
                      "10.9 Technology enterprise overhead allocation (operations / infrastructure / software-processing " +
                      "burdening capacity-remainder allocation helps make parent company balanced books)");
        }

        return applied;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 8 — Amazon infrastructure proxies / Alexa / Fire TV
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat8InferenceRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Returned to TagOne. True stops the cascade before Category 9.
        var hit = false;
        const string prefix = "\n| Audit: ";

        // The first three blocks form one if/else-if chain, so at most one CDN tag is written. A
        // description holding "cloudfront" qualifies only if it lacks the "aws" substring, while a
        // merchant holding the word always does.
        if (HasWord(merchant, "cloudfront") || (HasWord(desc, "cloudfront") && !desc.Contains("aws")))
        {
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "8.3.1 Amazon CloudFront (CDN WOL Egress / Data Rights Approximation)");
        }
        else if ((HasWord(desc, "wolegress") || HasWord(desc, "wol") || desc.Contains("territorial data placement", StringComparison.Ordinal)) &&
                 (HasWord(desc, "aws") || HasWord(merchant, "aws") || HasWord(desc, "amazon") || HasWord(merchant, "amazon")))
        {
            // Needs an egress word together with a vendor word in either field.
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "8.2.1 CloudFront WOL Egress (Territorial Data Placement)");
        }
        else if ((HasWord(desc, "transfer") || HasWord(desc, "tfr")) &&
                 (HasWord(desc, "aws") || HasWord(merchant, "aws") || HasWord(desc, "amazon") || HasWord(merchant, "amazon")))
        {
            // "transfer" and "tfr" must be whole words, not parts of longer words.
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            Append(t, prefix + "8.4.1 CloudFront Data Transfer (e-commerce intermediation fee)");
        }

        // Independent of the chain above. It counts 1 + 2 = 3 for its two appended lines.
        if (HasWord(merchant, "alexa") || HasWord(desc, "alexa"))
        {
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            blocksRun += 2;
            Append(t, prefix + "8.5.1 Alexa skills / smart-home device spend (Echo/Talk)");
            Append(t, prefix + "8.5.2 Echo Auto / Ask Amazon smart-device ecosystem");
        }

        // HasWord takes the two-word needle as one string, so "fire tv" must appear with exactly
        // one space between the words. It counts 1 + 3 = 4 for four lines.
        if (HasWord(desc, "fire tv") || HasWord(merchant, "fire tv"))
        {
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            blocksRun += 3;
            Append(t, prefix + "8.7-8.9 OL Costs (Streaming / Meta Digital App ecosystem)");
            Append(t, prefix + "8.7.1 Dolby Digital (Playback Decoder License)");
            Append(t, prefix + "8.8.1 Meta Digital App (AI-Paid-Models Subscription)");
            Append(t, prefix + "8.9.1 Microsoft Copilot (Enterprise AI Assets)");
        }

        // "connect" is a substring, so it also matches words that contain it, such as
        // "disconnect". The "amazon connect" check adds nothing beyond it.
        if (desc.Contains("connect", StringComparison.Ordinal) ||
            desc.Contains("amazon connect", StringComparison.Ordinal) ||
            desc.Contains("acm01", StringComparison.Ordinal))
        {
            hit = true; blocksRun++;
            if (t.Category < 2)
            {
                t.Category = 2;
            }
            blocksRun += 3;
            Append(t, prefix + "8.16 Amazon Connect (VI: Cloud-Based International Telecom)");
            Append(t, prefix + "8.17 ObjectRise THELTV UMA123I (On-Demand TV Hosting in Lieu of Channel Hubs)");
            Append(t, prefix + "8.18 Playback Transaction and Metadata Storage");
        }

        return hit;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 9 — AWS service revenue mapping (analytics-categorized)
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyCat9AwsServiceRules(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // Only the merchant is passed. Because the marketplace, support, training and reserved
        // checks come before the bare "aws" check, a merchant with "aws support" maps to the
        // support type rather than the generic one.
        var awsType = RulePatterns.MatchAwsService(merchant, useServiceLevelTracking: true);
        // A null result means none of the listed substrings is in the merchant, so Category 9 adds
        // nothing and the cascade moves on.
        if (awsType is null)
        {
            return false;
        }

        const string prefix = "\n| Audit: ";
        blocksRun++;
        if (t.Category < 2)
        {
            t.Category = 2;
        }
        // The type name is the first word after "Audit:", so Append keys the line by that name
        // alone. For example, "AWSRevenue (Core Platform Consumption)" dedups on "AWSRevenue".
        Append(t, prefix + $"{awsType}" +
                  (awsType == "AWSMarketplaceRevenue" ? " (Paid Model Referral Fee Settlement)" :
                   awsType == "AWSSupportRevenue" ? " (Enterprise Support Tier Fee)" :
                   awsType == "AWSTrainingRevenue" ? " (Cloud Credential/Certification Revenue)" :
                   awsType == "AWSReservedRevenue" ? " (Annual Commitment Savings Plan)" :
                   " (Core Platform Consumption)"));
        return true;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Category 12 — Amazon inferred fallback (runs LAST, only if Cat <= 2)
    // ──────────────────────────────────────────────────────────────────────
    private void ApplyCat12InferredFallback(Transaction t, string merchant, string desc, ref int blocksRun)
    {
        // A transaction already raised above 2 in this call is left alone. Categories 2 and below
        // fall through.
        if (t.Category > 2)
        {
            return;
        }

        // Uses the same token test as Category 4.
        if (!merchant.Contains("amazon", StringComparison.Ordinal) &&
            !desc.Contains("amazon", StringComparison.Ordinal) &&
            !desc.Contains("amzn", StringComparison.Ordinal))
        {
            return;
        }

        // This group counts the line but does not change Category.
        blocksRun++;
        const string prefix = "\n| Audit: ";
        // A null Description gives an empty merchant field through the null-conditional. Append
        // keys the line on the text before "(Cat 12", so a second call with a different amount is
        // still skipped as a duplicate.
        Append(t, prefix + "8.5.9 Amazon-branded transaction flagged as expense (Cat 12: fallback)" +
                  " | Merchant: " + t.Description?.Trim() + " | $" + t.Amount);
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Shared inner cascade for Amazon generic merchants
    // ──────────────────────────────────────────────────────────────────────
    private bool ApplyAmazonGenericCategory(Transaction t, string desc, ref int blocksRun)
    {
        // Set by either block and returned, though TagOne ignores the result.
        bool Applied = false;
        // Only the description is scanned. The merchant plays no part in the instrument tags.
        var inner = desc;

        // Tag: digital instruments (synths, modular, plug-in hardware)
        if (t.Category >= 2 &&
            (inner.Contains("synth", StringComparison.Ordinal) ||
             inner.Contains("modular", StringComparison.Ordinal) ||
             inner.Contains("plug in", StringComparison.Ordinal) ||
             inner.Contains("plug-in", StringComparison.Ordinal)) &&
            t.Category < 7)
        {
            // The synth block also requires Category of at least 2 and below 7. Called from TagOne
            // after Category 2 rules, Category is 2 here.
            Applied = true;
            blocksRun++;
            Append(t, "\n| Audit: Plug-in / Modular 8.5.0 | Internal Ledger: " +
                      "Electronic music gear (synths, modular, plug-in hardware)");
            if (t.Category < 2)
            {
                t.Category = 2;
            }
        }

        // Tag: instruments (stringed, keys, amps, pedals)
        if ((inner.Contains("guitar", StringComparison.Ordinal) ||
             inner.Contains("bass guitar", StringComparison.Ordinal) ||
             inner.Contains("keyboard", StringComparison.Ordinal) ||
             inner.Contains("keyboards", StringComparison.Ordinal) ||
             inner.Contains("piano", StringComparison.Ordinal) ||
             inner.Contains("violin", StringComparison.Ordinal) ||
             inner.Contains("viola", StringComparison.Ordinal) ||
             inner.Contains("cello", StringComparison.Ordinal) ||
             inner.Contains("banjo", StringComparison.Ordinal) ||
             inner.Contains("ukulele", StringComparison.Ordinal) ||
             inner.Contains("mandolin", StringComparison.Ordinal) ||
             inner.Contains("harmonica", StringComparison.Ordinal) ||
             inner.Contains("drum", StringComparison.Ordinal) ||
             inner.Contains("percussion", StringComparison.Ordinal) ||
             inner.Contains("bass", StringComparison.Ordinal) ||
             inner.Contains("amp", StringComparison.Ordinal) ||
             inner.Contains("pedal", StringComparison.Ordinal) ||
             inner.Contains("effects pedal", StringComparison.Ordinal)) &&
            t.Category < 7)
        {
            // Plain substring checks, unlike HasWord, so short entries such as "amp" or "bass"
            // also match inside longer words.
            Applied = true;
            blocksRun++;
            Append(t, "\n| Audit: Music Instruments / Gear 8.5.1 | Internal Ledger: " +
                      "Dana Pell guitar lessons + music gear (stringed, keys, amps, pedals)");
            if (t.Category < 2)
            {
                t.Category = 2;
            }
        }

        // True when either instrument block appended or counted a line.
        return Applied;
    }

    // ──────────────────────────────────────────────────────────────────────
    //  Shared: append audit string safely, dedup against existing Tags
    // ──────────────────────────────────────────────────────────────────────
    private static void Append(Transaction t, string auditSuffix)
    {
        // Extract the short human-readable key from the audit line, e.g.:
        //   "8.5.3 Lapsed Video Streaming (Seasonal …" → "Lapsed Video Streaming"
        //   "5.1 Kohl's identity crisis / personal gift reclassification (…" → "Kohl's identity crisis / personal gift reclassification"
        var key = auditSuffix.TrimStart(' ', '\n', '|', '-', ':');

        // Strip the leading token (e.g. "Audit:" or a section number) up to the first space.
        var spaceIdx = key.IndexOf(' ');
        // With no space at all, the whole trimmed text is used as the key.
        if (spaceIdx >= 0)
        {
            // Drops the first token. For a standard line this is "Audit:", which leaves the
            // section number as the start of the key.
            key = key[(spaceIdx + 1)..];
        }

        // Chop at the first bracket that follows descriptive prose.
        var paren = key.IndexOf('(');
        // A parenthesis at position 0 is ignored, so the key is never cut to an empty string.
        if (paren > 0)
        {
            // Example: "\n| Audit: 1.17 Sales-return (inbound refund)" trims to "Audit: 1.17 …",
            // loses "Audit:" and is cut at the parenthesis, giving the key "1.17 Sales-return".
            key = key[..paren].TrimEnd();
        }

        // Handles a title whose slash comes right before the parenthesis, such as "X / (…", so the
        // key becomes "X".
        if (key.EndsWith('/'))
        {
            key = key.TrimEnd('/').TrimEnd();
        }

        // A substring test, so any existing tag that begins with the same key after "| Audit: "
        // blocks this line, even when the rest of its wording differs.
        if (!string.IsNullOrEmpty(t.Tags) && t.Tags.Contains("| Audit: " + key, StringComparison.Ordinal))
        {
            // Callers have already added to blocksRun, so a skipped line still counts.
            return; // Already recorded this rule — idempotent.
        }

        // Tags is built by plain concatenation. Each line carries its own leading newline, so
        // nothing is inserted between entries.
        t.Tags = (t.Tags ?? string.Empty) + auditSuffix;
    }

    private static bool Contains(Transaction t, string needle)
    {
        // Null or empty Tags means no match. Matching is ordinal and case-sensitive, against the
        // whole Tags string.
        return !string.IsNullOrEmpty(t.Tags) && t.Tags.Contains(needle, StringComparison.Ordinal);
    }

    // Word-boundary check: returns true when `needle` appears at a position bounded by
    // non-alphanumeric characters (or the string edges). Equivalent to \bneedle\b in Regex.
    // This prevents "CLOUD" from matching "mycloud" or "aws" from matching "mycloudsync".
    private static bool HasWord(string source, string needle)
    {
        // Guards the IndexOf calls below. A needle longer than the source cannot be present, so
        // this returns false without searching.
        if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(needle) || needle.Length > source.Length)
        {
            return false;
        }

        // Only letters and digits block a match, so underscores, hyphens and spaces all count as
        // boundaries.
        var idx = source.IndexOf(needle, StringComparison.Ordinal);
        while (idx >= 0)
        {
            var prevBound = idx == 0 || !char.IsLetterOrDigit(source[idx - 1]);
            // True when the needle ends the string or is followed by a character that is not a
            // letter or digit.
            var nextBound = idx + needle.Length >= source.Length ||
                            !char.IsLetterOrDigit(source[idx + needle.Length]);

            // Example: source "mycloud cloud", needle "cloud". The hit at index 2 follows the
            // letter 'y' and fails; the hit at index 8 follows a space and ends the string, so the
            // method returns true.
            if (prevBound && nextBound)
            {
                return true;
            }

            // Restarts one character past the last hit rather than past the needle, so overlapping
            // occurrences are also checked.
            idx = source.IndexOf(needle, idx + 1, StringComparison.Ordinal);
        }

        // Every occurrence touched a letter or digit on at least one side.
        return false;
    }
}
