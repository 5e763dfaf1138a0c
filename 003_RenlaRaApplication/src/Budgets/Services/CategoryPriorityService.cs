/*
 * Maps a free-text expense category name to a priority by matching it against four static pattern
 * tables, checked in the order essential, important, savings, discretionary. GetPriority returns
 * the first match, so a name that fits patterns in two tiers lands in the earlier tier, and within
 * a table the earlier row wins. GetTier and GetPatternsForTier both build on the same tables,
 * which are shared by all instances and never modified. ContainsPattern sets how a single pattern
 * matches: a substring test for patterns longer than three characters, and a whole-word test for
 * shorter ones.
 */
using RenlaRa.Domain.Budgeting.ValueObjects;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service for categorizing expenses by priority tier (Essential, Important, Savings, Discretionary)
/// </summary>
public class CategoryPriorityService : ICategoryPriorityService
{
    // Essential expense patterns - must be paid
    private static readonly (string pattern, int priority, bool nonNegotiable)[] EssentialPatterns = new[]
    {
        // Housing
        ("rent", 1, true),
        ("mortgage", 1, true),
        ("housing", 1, true),
        ("home", 2, true),
        
        // Utilities
        ("electric", 10, true),
        ("electricity", 10, true),
        ("natural gas", 11, true),
        ("gas bill", 11, true),
        ("gas & electric", 11, true),
        ("water", 12, true),
        ("utility", 13, true),
        ("utilities", 13, true),
        ("power", 14, true),
        ("heating", 15, true),
        ("sewer", 16, true),
        ("trash", 17, true),
        ("garbage", 17, true),
        
        // Food (essential)
        ("grocery", 20, false),
        ("groceries", 20, false),
        ("supermarket", 22, false),
        
        // Insurance
        ("health insurance", 31, true),
        ("auto insurance", 32, true),
        ("home insurance", 33, true),
        ("life insurance", 34, true),
        ("renters insurance", 35, true),
        ("insurance", 30, true),
        
        // Healthcare
        ("medical", 40, false),
        ("pharmacy", 41, false),
        ("prescription", 42, false),
        ("doctor", 43, false),
        ("healthcare", 44, false),
        ("hospital", 45, false),
        ("dental", 46, false),
        ("vision", 47, false),
        
        // Childcare
        ("childcare", 50, true),
        ("daycare", 51, true),
        ("preschool", 52, true),
        ("child support", 53, true),
        
        // Debt Payments
        ("debt payment", 60, true),
        ("loan payment", 61, true),
        ("minimum payment", 62, true),
        ("credit card payment", 63, true),
        ("alimony", 64, true)
    };

    // Important expense patterns - need but flexible on timing/amount
    private static readonly (string pattern, int priority, bool nonNegotiable)[] ImportantPatterns = new[]
    {
        // Transportation
        ("transportation", 1, false),
        ("gas station", 2, false),
        ("fuel", 3, false),
        ("car maintenance", 4, false),
        ("auto repair", 5, false),
        ("mechanic", 6, false),
        ("parking", 7, false),
        ("public transit", 8, true),
        ("bus", 9, false),
        ("train", 10, false),
        ("uber", 11, false),
        ("lyft", 12, false),
        
        // Communication
        ("phone", 20, true),
        ("mobile", 21, true),
        ("cell", 22, true),
        ("cellular", 23, true),
        ("internet", 24, true),
        ("wifi", 25, true),
        ("cable", 26, true),
        ("telecom", 27, true),
        
        // Pet Care
        ("pet", 30, false),
        ("veterinary", 31, false),
        ("vet", 32, false),
        ("pet food", 33, false),
        ("pet supplies", 34, false),
        
        // Personal Debt (non-credit card)
        ("student loan", 40, true),
        ("car payment", 41, true),
        ("car loan", 42, true),
        ("auto loan", 43, true)
    };

    // Savings & investment patterns
    private static readonly (string pattern, int priority)[] SavingsPatterns = new[]
    {
        // Emergency Fund
        ("emergency fund", 1),
        ("emergency savings", 2),
        ("emergency", 3),
        
        // Investments
        ("retirement", 10),
        ("401k", 11),
        ("401(k)", 12),
        ("ira", 13),
        ("roth", 14),
        ("pension", 15),
        ("investment", 20),
        ("investing", 21),
        ("brokerage", 22),
        ("stocks", 23),
        ("bonds", 24),
        
        // College/Education
        ("college fund", 30),
        ("education savings", 31),
        ("529", 32),
        
        // General Savings
        ("savings", 40),
        ("saving", 41)
    };

    // Discretionary spending patterns
    private static readonly (string pattern, int priority)[] DiscretionaryPatterns = new[]
    {
        // Dining & Food
        ("dining", 1),
        ("restaurant", 2),
        ("fast food", 3),
        ("takeout", 4),
        ("delivery", 5),
        ("coffee", 6),
        ("cafe", 7),
        ("starbucks", 8),
        ("eating out", 9),
        
        // Entertainment
        ("entertainment", 20),
        ("movies", 21),
        ("theater", 22),
        ("concert", 23),
        ("streaming", 24),
        ("netflix", 25),
        ("hulu", 26),
        ("spotify", 27),
        ("disney", 28),
        ("hbo", 29),
        ("gaming", 30),
        ("games", 31),
        ("video games", 32),
        
        // Subscriptions & Memberships
        ("subscription", 40),
        ("membership", 41),
        ("gym", 42),
        ("fitness", 43),
        ("club", 44),
        
        // Shopping
        ("shopping", 50),
        ("clothing", 51),
        ("clothes", 52),
        ("amazon", 53),
        ("target", 54),
        ("walmart", 55),
        ("online shopping", 56),
        ("retail", 57),
        ("apparel", 58),
        
        // Hobbies & Recreation
        ("hobby", 60),
        ("hobbies", 61),
        ("recreation", 62),
        ("sports", 63),
        ("craft", 64),
        ("art supplies", 65),
        
        // Travel
        ("travel", 70),
        ("vacation", 71),
        ("hotel", 72),
        ("airbnb", 73),
        ("airline", 74),
        ("flight", 75),
        ("trip", 76),
        
        // Personal Care (some discretionary)
        ("personal care", 80),
        ("salon", 81),
        ("spa", 82),
        ("beauty", 83),
        ("haircut", 84),
        ("grooming", 85),
        ("cosmetics", 86),
        ("makeup", 87),
        
        // Gifts & Donations
        ("gift", 90),
        ("gifts", 91),
        ("donation", 92),
        ("charity", 93),
        
        // Alcohol & Entertainment
        ("alcohol", 95),
        ("bar", 96),
        ("liquor", 97),
        ("tobacco", 98)
    };

    /// <inheritdoc />
    public ExpensePriority GetPriority(string categoryName)
    {
        // Null, empty or whitespace-only names return the default result at once, without scanning
        // any table.
        if (string.IsNullOrWhiteSpace(categoryName))
        {
            return ExpensePriority.Default;
        }

        // Every pattern is lowercase, so lowering the name lets the exact "home" comparison work,
        // and trimming makes " Home " equal "home".
        var lowerName = categoryName.ToLowerInvariant().Trim();

        // Check essential patterns first (highest priority)
        foreach (var (pattern, priority, nonNegotiable) in EssentialPatterns)
        {
            // The first match in table order wins, so specific patterns such as "home insurance"
            // (33) stand before the broad "insurance" (30). "home" takes only the whole name, so
            // "home insurance" or "home decor" go on to the entries and tiers that fit them.
            if (pattern == "home" ? lowerName == pattern : ContainsPattern(lowerName, pattern))
            {
                // For example, "Car Insurance" becomes "car insurance", no earlier essential row
                // matches, and "insurance" returns Essential(30, true).
                return ExpensePriority.Essential(priority, nonNegotiable);
            }
        }

        // Check important patterns
        foreach (var (pattern, priority, nonNegotiable) in ImportantPatterns)
        {
            // Only names with no essential match reach this point. "Gas Station" matches no
            // essential row, since "gas" appears there only as "natural gas", "gas bill" and "gas
            // & electric", so it resolves here to Important(2, false).
            if (ContainsPattern(lowerName, pattern))
            {
                // The rank and non-negotiable flag come straight from the matched row, so the
                // numbers in the table are the values callers receive.
                return ExpensePriority.Important(priority, nonNegotiable);
            }
        }

        // Check savings patterns
        foreach (var (pattern, priority) in SavingsPatterns)
        {
            // Savings rows carry no non-negotiable flag, so only the rank is passed on.
            if (ContainsPattern(lowerName, pattern))
            {
                // "Roth IRA" splits into the words "roth" and "ira". The "ira" row is whole-word
                // and comes before "roth", so it returns Savings(13).
                return ExpensePriority.Savings(priority);
            }
        }

        // Check discretionary patterns
        foreach (var (pattern, priority) in DiscretionaryPatterns)
        {
            // The discretionary tier is checked last, so a name like "Dental Spa" resolves to
            // essential "dental" (46) rather than "spa".
            if (ContainsPattern(lowerName, pattern))
            {
                // For example, "Business Travel" fails the whole-word "bus" test because
                // "business" is not the word "bus". No row matches until "travel", which returns
                // Discretionary(70).
                return ExpensePriority.Discretionary(priority);
            }
        }

        // Reached when no row in any of the four tables matches the name.
        return ExpensePriority.Default;
    }

    /// <inheritdoc />
    public ExpenseTier GetTier(string categoryName)
    {
        // The tier is read from the full GetPriority result, so it always agrees with the matching
        // order above.
        return GetPriority(categoryName).Tier;
    }

    /// <inheritdoc />
    public IReadOnlyList<string> GetPatternsForTier(ExpenseTier tier)
    {
        // Each call builds a new list of pattern strings in table order, so callers cannot change
        // the static tables. Any tier value not listed here gets an empty list.
        return tier switch
        {
            ExpenseTier.Essential => EssentialPatterns.Select(p => p.pattern).ToList(),
            ExpenseTier.Important => ImportantPatterns.Select(p => p.pattern).ToList(),
            ExpenseTier.Savings => SavingsPatterns.Select(p => p.pattern).ToList(),
            ExpenseTier.Discretionary => DiscretionaryPatterns.Select(p => p.pattern).ToList(),
            _ => new List<string>()
        };
    }

    /// <summary>
    /// Check if category name contains the pattern, with word boundary awareness
    /// </summary>
    private static bool ContainsPattern(string categoryName, string pattern)
    {
        // For short patterns (<=3 chars), check for word boundaries
        if (pattern.Length <= 3)
        {
            // Splitting on space, slash, hyphen, ampersand and comma lets short patterns match
            // inside names like "Gym/Fitness" or "Pet-Vet". It also keeps them from matching
            // inside longer words, so "bar" does not hit "barber".
            var words = categoryName.Split(new[] { ' ', '/', '-', '&', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The comparison ignores case, although callers in this class already pass a
            // lowercased name.
            return words.Any(w => w.Equals(pattern, StringComparison.OrdinalIgnoreCase));
        }
        
        // Longer patterns match anywhere in the name, including inside other words. For example,
        // "Apparent Costs" contains "rent" and so resolves as essential housing.
        return categoryName.Contains(pattern, StringComparison.OrdinalIgnoreCase);
    }
}
