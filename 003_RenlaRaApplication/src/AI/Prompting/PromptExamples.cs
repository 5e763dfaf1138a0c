/*
 * Holds hard-coded sample transactions in five static lists (core, subcategory, transfer, income,
 * uncertain) and hands them out as few-shot examples. Each entry's Category is either a
 * colon-separated path such as "Food & Dining:Fast Food", a bare parent such as "Transfer", or
 * null for entries that show declining to categorize. GetAllExamples joins the lists into one new
 * list, GetMinimalExamples returns the core list alone, and GetExamplesForCategory filters the
 * joined list by a category and its parent. The static lists are built once, during static
 * initialization, and every caller shares them.
 */
using RenlaRa.Application.AI.Prompting.Models;

namespace RenlaRa.Application.AI.Prompting;

/// <summary>
/// Collection of few-shot examples for transaction categorization prompts.
/// Examples help the AI model understand the expected input/output format.
/// Each example demonstrates a specific category assignment pattern.
/// </summary>
public static class PromptExamples
{
    /// <summary>
    /// Returns all example transactions used in few-shot prompts.
    /// </summary>
    public static IReadOnlyList<CategorizationExample> GetAllExamples()
    {
        // A new list is built on every call and the five source lists are only read. The order of
        // the AddRange calls below fixes the order in which examples appear.
        var examples = new List<CategorizationExample>();
        // The core list repeats two entries that also sit in later lists: "PAYMENT THANK YOU" is
        // also in the transfer list and "UNKNOWN MERCHANT XYZ" is also in the uncertain list. The
        // joined result therefore holds 49 entries, of which 47 are distinct.
        examples.AddRange(CoreExamples);
        examples.AddRange(SubcategoryExamples);
        examples.AddRange(TransferExamples);
        examples.AddRange(IncomeExamples);
        examples.AddRange(UncertainExamples);
        return examples;
    }

    /// <summary>
    /// Returns a minimal set of examples for quick prompts.
    /// </summary>
    public static IReadOnlyList<CategorizationExample> GetMinimalExamples()
    {
        // Returns the shared CoreExamples instance itself rather than a copy. Its 7 entries
        // already cover parent:child paths, a bare "Transfer" and a null category.
        return CoreExamples;
    }

    /// <summary>
    /// Gets examples relevant to the specified category.
    /// </summary>
    public static IReadOnlyList<CategorizationExample> GetExamplesForCategory(string categoryName)
    {
        // Filtering starts from the joined list, so duplicated entries can come back twice. For
        // example, asking for "Transfer" yields 9 entries, the core copy of "PAYMENT THANK YOU"
        // included.
        var allExamples = GetAllExamples();
        // The parent is the text before the first colon, or the whole name when there is no colon:
        // "Utilities:Phone" gives "Utilities" and "Transfer" gives "Transfer". A null categoryName
        // throws a NullReferenceException here, and an empty one gives an empty parent that
        // matches nothing below.
        var parent = categoryName.Split(':')[0];
        // An entry qualifies if it equals the requested category, sits under the same parent, or
        // is the bare parent, all compared case-insensitively. Null-category entries are excluded
        // first, so uncertain examples never come back. Appending ":" before the StartsWith check
        // keeps a parent like "Pet" from matching "Pets:..." entries. For "Utilities:Phone" the
        // result is 5 entries: AT&T, Duke Energy, Verizon, Comcast and City Water.
        return allExamples.Where(e =>
            e.Category != null &&
            (e.Category.Equals(categoryName, StringComparison.OrdinalIgnoreCase) ||
             e.Category.StartsWith(parent + ":", StringComparison.OrdinalIgnoreCase) ||
             e.Category.Equals(parent, StringComparison.OrdinalIgnoreCase))
        ).ToList();
    }

    // ==================== CORE EXAMPLES ====================
    // These are the primary examples showing parent category assignments.

    public static IReadOnlyList<CategorizationExample> CoreExamples { get; } = new List<CategorizationExample>
    {
        new("WALMART STORE 1234", -64.12m, "Shopping:General Merchandise", "retail store", false, null),
        new("WENDYS 1234", -12.50m, "Food & Dining:Fast Food", "fast food restaurant", false, null),
        new("AT&T BILL PAY", -85.00m, "Utilities:Phone", "phone bill", false, null),
        new("PAYMENT THANK YOU", 500.00m, "Transfer", "card payment", true, "Checking"),
        new("UNKNOWN MERCHANT XYZ", -25.00m, null, "uncertain", false, null), // Uncertain
        new("SHELL OIL 1234567", -45.23m, "Transportation:Gas & Fuel", "gas station", false, null),
        new("NETFLIX.COM", -15.99m, "Entertainment:Subscriptions", "streaming service", false, null)
    };

    // ==================== SUBCATEGORY EXAMPLES ====================
    // These demonstrate how to assign specific subcategories.

    public static IReadOnlyList<CategorizationExample> SubcategoryExamples { get; } = new List<CategorizationExample>
    {
        // Food & Dining subcategories
        new("MCDONALDS 12345", -8.99m, "Food & Dining:Fast Food", "fast food", false, null),
        new("OLIVE GARDEN", -65.00m, "Food & Dining:Restaurants", "sit-down restaurant", false, null),
        new("STARBUCKS STORE", -6.50m, "Food & Dining:Coffee Shops", "coffee shop", false, null),
        new("KROGER 1234", -125.00m, "Food & Dining:Groceries", "grocery store", false, null),

        // Utilities subcategories
        new("DUKE ENERGY", -150.00m, "Utilities:Electric", "electric bill", false, null),
        new("VERIZON WIRELESS", -95.00m, "Utilities:Phone", "phone bill", false, null),
        new("COMCAST CABLE", -120.00m, "Utilities:Internet", "internet bill", false, null),
        new("CITY WATER DEPT", -45.00m, "Utilities:Water", "water bill", false, null),

        // Transportation subcategories
        new("UBER TRIP", -25.00m, "Transportation:Ride Share", "ride share", false, null),
        new("METRO TRANSIT", -2.50m, "Transportation:Public Transit", "public transit", false, null),
        new("ENTERPRISE RENT", -89.00m, "Transportation:Car Rental", "car rental", false, null),

        // Entertainment subcategories
        new("SPOTIFY PREMIUM", -9.99m, "Entertainment:Subscriptions", "streaming subscription", false, null),
        new("AMC THEATERS", -35.00m, "Entertainment:Movies", "movie theater", false, null),
        new("PLAYSTATION STORE", -59.99m, "Entertainment:Games", "video games", false, null),

        // Shopping subcategories
        new("AMAZON.COM", -45.00m, "Shopping:Online", "online shopping", false, null),
        new("TARGET 1234", -85.00m, "Shopping:Department Stores", "department store", false, null),
        new("HOME DEPOT", -125.00m, "Shopping:Home Improvement", "home improvement store", false, null),

        // Pets subcategories
        new("CHEWY.COM", -65.00m, "Pets:Pet Food", "pet food retailer", false, null),
        new("PETCO 1234", -35.00m, "Pets:Pet Supplies", "pet supplies store", false, null),
        new("PETSMART STORE", -48.00m, "Pets:Pet Supplies", "pet supplies store", false, null),
        new("VETERINARY CLINIC", -150.00m, "Pets:Vet & Medical", "veterinary services", false, null),

        // General merchandise / household
        new("TOYS R US", -55.00m, "Shopping:General Merchandise", "toy store", false, null),
        new("BABYS R US", -75.00m, "Shopping:General Merchandise", "baby supplies", false, null),
        new("PAPER TOWELS COSTCO", -25.00m, "Household:Supplies", "household supplies", false, null),
        new("CLEANING SUPPLIES", -18.00m, "Household:Supplies", "cleaning products", false, null)
    };

    // ==================== TRANSFER EXAMPLES ====================
    // These demonstrate internal transfer transactions.

    public static IReadOnlyList<CategorizationExample> TransferExamples { get; } = new List<CategorizationExample>
    {
        new("PAYMENT THANK YOU", 500.00m, "Transfer", "card payment", true, "Checking"),
        new("ONLINE PAYMENT", 250.00m, "Transfer", "card payment", true, "Checking"),
        new("AUTOPAY PAYMENT", 1200.00m, "Transfer", "autopay", true, "Checking"),
        new("TRANSFER FROM SAVINGS", 1000.00m, "Transfer", "internal transfer", true, "Savings"),
        new("TRANSFER TO CHECKING", -500.00m, "Transfer", "internal transfer", true, "Checking"),
        new("ACH TRANSFER", 2500.00m, "Transfer", "ACH transfer", true, "External Bank"),
        new("VENMO PAYMENT", -100.00m, "Transfer", "peer payment", true, "Venmo"),
        new("ZELLE TO JOHN DOE", -50.00m, "Transfer", "peer payment", true, "External")
    };

    // ==================== INCOME EXAMPLES ====================
    // These demonstrate income categorization.

    public static IReadOnlyList<CategorizationExample> IncomeExamples { get; } = new List<CategorizationExample>
    {
        new("PAYROLL DEPOSIT", 3500.00m, "Income:Salary", "payroll deposit", false, null),
        new("DIRECT DEPOSIT EMPLOYER", 2800.00m, "Income:Salary", "salary", false, null),
        new("IRS TAX REFUND", 1500.00m, "Income:Tax Refund", "tax refund", false, null),
        new("INTEREST PAYMENT", 12.50m, "Income:Interest", "interest earned", false, null),
        new("DIVIDEND VANGUARD", 150.00m, "Income:Dividends", "dividend payment", false, null)
    };

    // ==================== UNCERTAIN EXAMPLES ====================
    // These show when the model should decline to categorize.

    public static IReadOnlyList<CategorizationExample> UncertainExamples { get; } = new List<CategorizationExample>
    {
        new("UNKNOWN MERCHANT XYZ", -25.00m, null, "uncertain", false, null),
        new("POS PURCHASE 12345", -15.00m, null, "generic description", false, null),
        new("DEBIT CARD PURCHASE", -50.00m, null, "no merchant info", false, null),
        new("CHECK 1234", -200.00m, null, "check - purpose unclear", false, null)
    };
}
