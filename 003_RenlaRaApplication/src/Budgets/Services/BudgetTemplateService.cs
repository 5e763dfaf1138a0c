/*
 * Holds three fixed budget templates and turns a chosen template plus a monthly income into a list
 * of per-category amounts. The templates are built once in the constructor and kept in a list that
 * every call reads and none changes. ApplyTemplateAsync finds the template by id and loads the
 * user's visible category hierarchy from the repository. For every allocation it then computes
 * that allocation's share of income from PercentageOfIncome and asks FindMatchingCategory for one
 * of the user's categories. FindMatchingCategory tries the primary pattern and then each
 * alternative in order, using exact, substring or whole-word, and token comparisons, all ignoring
 * case.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service providing predefined budget templates.
/// </summary>
public class BudgetTemplateService : IBudgetTemplateService
{
    /// <summary>
    /// Supplies the user's categories. It is read only in ApplyTemplateAsync, once per call.
    /// </summary>
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Built once in the constructor and never modified afterwards; its order (50/30/20, essential
    /// first, zero-based) is the order GetTemplates returns.
    /// </summary>
    private readonly List<BudgetTemplateDto> _templates;

    /// <summary>
    /// Building the templates needs no data access, so the repository is only stored here and is
    /// not called until a template is applied.
    /// </summary>
    public BudgetTemplateService(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;
        _templates = InitializeTemplates();
    }

    /// <inheritdoc />
    public IReadOnlyList<BudgetTemplateDto> GetTemplates()
    {
        // Returns the shared list itself behind a read-only interface, not a copy, so every caller
        // sees the same template objects.
        return _templates;
    }

    /// <inheritdoc />
    public BudgetTemplateDto? GetTemplate(string templateId)
    {
        // String == compares ordinally and case-sensitively, so "50-30-20" finds the first
        // template but "Zero-Based" returns null. A null id also returns null, because every
        // stored id is non-null.
        return _templates.FirstOrDefault(t => t.Id == templateId);
    }

    /// <inheritdoc />
    public async Task<TemplateApplicationResultDto> ApplyTemplateAsync(
        string templateId,
        decimal monthlyIncome,
        CancellationToken cancellationToken = default)
    {
        // An unknown id throws instead of producing an empty result, so input ids should be
        // checked against GetTemplate first. The throw happens before the repository is called.
        var template = GetTemplate(templateId)
            ?? throw new ArgumentException($"Template '{templateId}' not found.", nameof(templateId));

        // Get user's actual categories
        var userCategories = (await _categoryRepository.GetHierarchyAsync(
            includeHidden: false,
            cancellationToken)).ToList();

        // The categories were loaded with includeHidden false, so hidden categories can never be
        // matched. The list is materialized once and reused for every allocation below.
        var calculatedItems = new List<CalculatedBudgetItemDto>();

        // Items come out in group order and then allocation order, one per allocation, whether or
        // not a category matched. A template with 12 allocations always yields 12 items.
        foreach (var group in template.Groups)
        {
            foreach (var allocation in group.Allocations)
            {
                // Math.Round on a decimal rounds midpoints to even. With income 1234.50 and 9
                // percent, 1234.50 * 9 / 100 = 111.105, which becomes 111.10, not 111.11. With
                // income 3000 and 7.5 percent the result is exactly 225.00. A negative income is
                // not rejected and gives negative amounts; zero gives all zeros.
                var calculatedAmount = Math.Round(monthlyIncome * allocation.PercentageOfIncome / 100, 2);

                // Find matching user category
                var matchedCategory = FindMatchingCategory(userCategories, allocation);

                // MatchedCategoryId and MatchedCategoryName stay null when nothing matched, and
                // AdjustedAmount starts equal to Amount. Several allocations may get the same
                // category. In the 50/30/20 template, a user whose only relevant category is "Gas"
                // gets it for both Utilities and Transportation, because both list "Gas" as an
                // alternative.
                calculatedItems.Add(new CalculatedBudgetItemDto
                {
                    CategoryPattern = allocation.CategoryPattern,
                    MatchedCategoryId = matchedCategory?.Id.Value,
                    MatchedCategoryName = matchedCategory?.Name,
                    GroupName = group.Name,
                    Amount = calculatedAmount,
                    PercentageOfIncome = allocation.PercentageOfIncome,
                    AdjustedAmount = calculatedAmount
                });
            }
        }

        // Sums the rounded amounts, not the raw products. In each template the PercentageOfIncome
        // values add to exactly 100, so Remaining holds only the leftover from per-item rounding.
        // At an income of 3000 every share in all three templates is exact, so Remaining is 0.
        var totalBudgeted = calculatedItems.Sum(i => i.Amount);

        return new TemplateApplicationResultDto
        {
            Template = template,
            MonthlyIncome = monthlyIncome,
            Items = calculatedItems,
            TotalBudgeted = totalBudgeted,
            Remaining = monthlyIncome - totalBudgeted
        };
    }

    /// <summary>
    /// Trying patterns in order, returns the first category that matches the earliest pattern. For
    /// each pattern all three passes run over the whole list before the next pattern is tried, so a
    /// loose hit on an earlier pattern beats an exact hit on a later one. Within a pass, the first
    /// category in repository order wins. Returns null when no pattern hits, including when the
    /// list is empty.
    /// </summary>
    private static Category? FindMatchingCategory(List<Category> categories, TemplateAllocationDto allocation)
    {
        var patterns = new List<string> { allocation.CategoryPattern };
        // The primary pattern goes first so it is always tried before any alternative.
        patterns.AddRange(allocation.AlternativePatterns);

        foreach (var pattern in patterns)
        {
            // Exact match
            var exact = categories.FirstOrDefault(c =>
                c.Name.Equals(pattern, StringComparison.OrdinalIgnoreCase));
            // Compares the whole name ignoring case, so a category "housing" matches the pattern
            // "Housing".
            if (exact != null) return exact;

            // Contains match
            var contains = categories.FirstOrDefault(c =>
                c.Name.Contains(pattern, StringComparison.OrdinalIgnoreCase) ||
                ContainsWholeWords(pattern, c.Name));
            // The pass above accepts either direction. One is a substring of the name, so "Car"
            // also hits "Credit Card". The other is the name appearing as whole words inside the
            // pattern, so a category "Gas" hits the pattern "Gas/Fuel".
            if (contains != null) return contains;

            // Word match
            var word = categories.FirstOrDefault(c =>
                ContainsWord(c.Name, pattern));
            // The last pass splits the category name into tokens and accepts a token equal to the
            // pattern, so "Bills: Water" yields the token "Water".
            if (word != null) return word;
        }

        return null;
    }

    /// <summary>
    /// Splits only on space, hyphen, colon and underscore, so "Gas/Fuel" stays one token. Empty
    /// tokens from repeated separators never equal a non-empty word. The comparison ignores case.
    /// </summary>
    private static bool ContainsWord(string text, string word)
    {
        return text.Split(' ', '-', ':', '_')
            .Any(w => w.Equals(word, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// True when phrase occurs in text with no letter or digit directly before or after it. For
    /// text "Auto Insurance" and phrase "Auto", the match is at index 0 with end 4, and text[4] is
    /// a space, so the result is true. For "Automobile", the 'm' blocks the match and the next
    /// search finds nothing, so the result is false.
    /// </summary>
    private static bool ContainsWholeWords(string text, string phrase)
    {
        var index = text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);
        while (index >= 0)
        {
            var end = index + phrase.Length;
            // The start and end of the text count as boundaries. Punctuation such as '/' or ':'
            // also counts, since only letters and digits block a match.
            if ((index == 0 || !char.IsLetterOrDigit(text[index - 1])) &&
                (end == text.Length || !char.IsLetterOrDigit(text[end])))
                return true;
            // Searches again one character after the rejected hit rather than after its end, so
            // overlapping occurrences are still tested. The loop stops when IndexOf returns -1.
            index = text.IndexOf(phrase, index + 1, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    /// <summary>
    /// Called once from the constructor; this order fixes the order GetTemplates returns.
    /// </summary>
    private static List<BudgetTemplateDto> InitializeTemplates()
    {
        return
        [
            Create503020Template(),
            CreateEssentialFirstTemplate(),
            CreateZeroBasedTemplate()
        ];
    }

    /// <summary>
    /// Only PercentageOfIncome feeds the amounts in ApplyTemplateAsync. Group Percentage,
    /// PercentageOfGroup and IsRequired are passed through on the DTO for callers. Here the income
    /// shares add to 50, 30 and 20, matching the three group percentages.
    /// </summary>
    private static BudgetTemplateDto Create503020Template()
    {
        // 50/30/20 Rule: 50% needs, 30% wants, 20% savings
        return new BudgetTemplateDto
        {
            Id = "50-30-20",
            Name = "50/30/20 Rule",
            Description = "Allocate 50% to needs, 30% to wants, and 20% to savings and debt repayment.",
            Groups =
            [
                new TemplateAllocationGroupDto
                {
                    // The group name, including its percentage text, is copied onto each
                    // calculated item as GroupName.
                    Name = "Needs (50%)",
                    Percentage = 50,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // At 25 percent of income, Housing is the largest share here. It is
                            // half of the needs group and one of the two allocations in this
                            // template marked required.
                            CategoryPattern = "Housing",
                            AlternativePatterns = ["Rent", "Mortgage", "Home"],
                            PercentageOfGroup = 50,
                            PercentageOfIncome = 25,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Utilities",
                            AlternativePatterns = ["Electric", "Gas", "Water", "Internet", "Phone"],
                            PercentageOfGroup = 16, // 8% of 50%
                            PercentageOfIncome = 8,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Groceries",
                            AlternativePatterns = ["Food", "Grocery"],
                            PercentageOfGroup = 20, // 10% of 50%
                            PercentageOfIncome = 10,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Transportation",
                            AlternativePatterns = ["Auto", "Car", "Gas", "Transit", "Fuel"],
                            PercentageOfGroup = 10, // 5% of 50%
                            PercentageOfIncome = 5,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Insurance",
                            AlternativePatterns = ["Health Insurance", "Auto Insurance"],
                            PercentageOfGroup = 4, // 2% of 50%
                            PercentageOfIncome = 2,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Wants (30%)",
                    Percentage = 30,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // The wants shares are 9, 7.5, 7.5 and 6 percent of income, adding to
                            // 30. The 7.5 values carry the m suffix because the percentages are
                            // decimals; at an income of 2000 each yields 150.00.
                            CategoryPattern = "Dining Out",
                            AlternativePatterns = ["Restaurants", "Dining", "Eating Out", "Fast Food"],
                            PercentageOfGroup = 30, // 9% of 30%
                            PercentageOfIncome = 9,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Entertainment",
                            AlternativePatterns = ["Movies", "Games", "Hobbies", "Recreation"],
                            PercentageOfGroup = 25, // 7.5% of 30%
                            PercentageOfIncome = 7.5m,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Shopping",
                            AlternativePatterns = ["Clothing", "Personal", "Retail"],
                            PercentageOfGroup = 25, // 7.5% of 30%
                            PercentageOfIncome = 7.5m,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Subscriptions",
                            AlternativePatterns = ["Streaming", "Membership", "Netflix", "Spotify"],
                            PercentageOfGroup = 20, // 6% of 30%
                            PercentageOfIncome = 6,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Savings & Debt (20%)",
                    Percentage = 20,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // The savings and debt shares of 10, 6 and 4 percent add to 20.
                            // "Emergency Fund" is tried before the "Savings" alternative, so a
                            // category with that exact name wins over a plain "Savings" category.
                            CategoryPattern = "Emergency Fund",
                            AlternativePatterns = ["Savings", "Emergency"],
                            PercentageOfGroup = 50, // 10% of 20%
                            PercentageOfIncome = 10,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Debt Payment",
                            AlternativePatterns = ["Credit Card", "Loan Payment", "Student Loan"],
                            PercentageOfGroup = 30, // 6% of 20%
                            PercentageOfIncome = 6,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Retirement",
                            AlternativePatterns = ["401k", "IRA", "Investments"],
                            PercentageOfGroup = 20, // 4% of 20%
                            PercentageOfIncome = 4,
                            IsRequired = false
                        }
                    ]
                }
            ]
        };
    }

    /// <summary>
    /// Seven groups whose income shares are 30, 15, 15, 10, 10, 10 and 10, totaling 100. Here
    /// PercentageOfGroup is the income share divided by the group percentage, so 24 of 30 is stored
    /// as 80.
    /// </summary>
    private static BudgetTemplateDto CreateEssentialFirstTemplate()
    {
        // Essential First: Covers necessities, then flexible for discretionary
        return new BudgetTemplateDto
        {
            Id = "essential-first",
            Name = "Essential First",
            Description = "Prioritize essential expenses first, then allocate remaining to discretionary spending.",
            Groups =
            [
                new TemplateAllocationGroupDto
                {
                    // The two housing allocations split the 30 percent as 24 and 6.
                    Name = "Housing (30%)",
                    Percentage = 30,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Housing is tried with Rent, Mortgage and Home, so a category such as
                            // "Home Repairs" can match here before the Home Maintenance allocation
                            // below sees it.
                            CategoryPattern = "Housing",
                            AlternativePatterns = ["Rent", "Mortgage", "Home"],
                            PercentageOfGroup = 80,
                            PercentageOfIncome = 24,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Home Maintenance",
                            AlternativePatterns = ["Repairs", "Maintenance"],
                            PercentageOfGroup = 20,
                            PercentageOfIncome = 6,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Transportation (15%)",
                    Percentage = 15,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // The Fuel allocation below and Utilities further down both list
                            // "Gas", so a single category named "Gas" is returned for both.
                            CategoryPattern = "Transportation",
                            AlternativePatterns = ["Auto", "Car", "Transit"],
                            PercentageOfGroup = 60,
                            PercentageOfIncome = 9,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Fuel",
                            AlternativePatterns = ["Gas", "Gasoline"],
                            PercentageOfGroup = 40,
                            PercentageOfIncome = 6,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Food (15%)",
                    Percentage = 15,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Groceries at 12 and Dining Out at 3 make up the 15 percent food
                            // group.
                            CategoryPattern = "Groceries",
                            AlternativePatterns = ["Food", "Grocery"],
                            PercentageOfGroup = 80,
                            PercentageOfIncome = 12,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Dining Out",
                            AlternativePatterns = ["Restaurants", "Dining"],
                            PercentageOfGroup = 20,
                            PercentageOfIncome = 3,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Utilities (10%)",
                    Percentage = 10,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Utilities at 6 and Communications at 4 make up the 10 percent group.
                            CategoryPattern = "Utilities",
                            AlternativePatterns = ["Electric", "Gas", "Water"],
                            PercentageOfGroup = 60,
                            PercentageOfIncome = 6,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Communications",
                            AlternativePatterns = ["Phone", "Internet", "Cell"],
                            PercentageOfGroup = 40,
                            PercentageOfIncome = 4,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Insurance (10%)",
                    Percentage = 10,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // A single allocation covering the whole group. When no name contains
                            // "Insurance", the whole-word check lets a category named just
                            // "Health" match through the "Health Insurance" alternative.
                            CategoryPattern = "Insurance",
                            AlternativePatterns = ["Health Insurance", "Auto Insurance", "Life Insurance"],
                            PercentageOfGroup = 100,
                            PercentageOfIncome = 10,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Savings (10%)",
                    Percentage = 10,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Also the whole group. "Savings" as a substring also matches a
                            // category such as "Savings Account" or "Other Savings".
                            CategoryPattern = "Savings",
                            AlternativePatterns = ["Emergency Fund", "Savings Account"],
                            PercentageOfGroup = 100,
                            PercentageOfIncome = 10,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Discretionary (10%)",
                    Percentage = 10,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Entertainment and Personal take 5 percent each. The primary
                            // "Personal" also substring-matches a category named "Personal Care".
                            CategoryPattern = "Entertainment",
                            AlternativePatterns = ["Fun", "Recreation", "Hobbies"],
                            PercentageOfGroup = 50,
                            PercentageOfIncome = 5,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Personal",
                            AlternativePatterns = ["Shopping", "Clothing", "Personal Care"],
                            PercentageOfGroup = 50,
                            PercentageOfIncome = 5,
                            IsRequired = false
                        }
                    ]
                }
            ]
        };
    }

    /// <summary>
    /// Three groups at 60, 25 and 15 percent, with income shares that add to exactly 100. At an
    /// income of 4000 the items sum to 4000.00 and Remaining is 0. PercentageOfGroup values here
    /// are rounded whole numbers, so 25 of 60 is stored as 42.
    /// </summary>
    private static BudgetTemplateDto CreateZeroBasedTemplate()
    {
        // Zero-Based: Every dollar is allocated (total = 100%)
        return new BudgetTemplateDto
        {
            Id = "zero-based",
            Name = "Zero-Based Budget",
            Description = "Allocate every dollar of income to a specific purpose. Income minus expenses equals zero.",
            Groups =
            [
                new TemplateAllocationGroupDto
                {
                    // Fixed expenses total 25, 8, 7, 10 and 10 percent of income, which makes 60.
                    Name = "Fixed Expenses (60%)",
                    Percentage = 60,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // Housing is the only allocation in this template marked required
                            // besides Groceries.
                            CategoryPattern = "Housing",
                            AlternativePatterns = ["Rent", "Mortgage"],
                            PercentageOfGroup = 42, // 25% of 60%
                            PercentageOfIncome = 25,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Utilities",
                            AlternativePatterns = ["Electric", "Gas", "Water", "Internet"],
                            PercentageOfGroup = 13, // 8% of 60%
                            PercentageOfIncome = 8,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Insurance",
                            AlternativePatterns = ["Health", "Auto", "Life"],
                            PercentageOfGroup = 12, // 7% of 60%
                            PercentageOfIncome = 7,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Transportation",
                            AlternativePatterns = ["Car Payment", "Auto", "Transit"],
                            PercentageOfGroup = 17, // 10% of 60%
                            PercentageOfIncome = 10,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Debt Payments",
                            AlternativePatterns = ["Credit Card", "Loan", "Student Loan"],
                            PercentageOfGroup = 17, // 10% of 60%
                            PercentageOfIncome = 10,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Variable Expenses (25%)",
                    Percentage = 25,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // The "Gas/Fuel" pattern below contains a slash, which ContainsWord
                            // does not split on. The whole-word check still lets categories named
                            // "Gas" or "Fuel" match it.
                            CategoryPattern = "Groceries",
                            AlternativePatterns = ["Food", "Grocery"],
                            PercentageOfGroup = 48, // 12% of 25%
                            PercentageOfIncome = 12,
                            IsRequired = true
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Gas/Fuel",
                            AlternativePatterns = ["Fuel", "Gasoline"],
                            PercentageOfGroup = 20, // 5% of 25%
                            PercentageOfIncome = 5,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Personal Care",
                            AlternativePatterns = ["Health", "Medical", "Pharmacy"],
                            PercentageOfGroup = 16, // 4% of 25%
                            PercentageOfIncome = 4,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Miscellaneous",
                            AlternativePatterns = ["Other", "Misc"],
                            PercentageOfGroup = 16, // 4% of 25%
                            PercentageOfIncome = 4,
                            IsRequired = false
                        }
                    ]
                },
                new TemplateAllocationGroupDto
                {
                    Name = "Financial Goals (15%)",
                    Percentage = 15,
                    Allocations =
                    [
                        new TemplateAllocationDto
                        {
                            // A category named "Savings" can match Emergency Fund through its
                            // alternative. It can also match Other Savings through the whole-word
                            // check, so both items may carry the same category id.
                            CategoryPattern = "Emergency Fund",
                            AlternativePatterns = ["Savings", "Emergency"],
                            PercentageOfGroup = 40, // 6% of 15%
                            PercentageOfIncome = 6,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Retirement",
                            AlternativePatterns = ["401k", "IRA", "Investments"],
                            PercentageOfGroup = 33, // 5% of 15%
                            PercentageOfIncome = 5,
                            IsRequired = false
                        },
                        new TemplateAllocationDto
                        {
                            CategoryPattern = "Other Savings",
                            AlternativePatterns = ["Vacation", "Goals"],
                            PercentageOfGroup = 27, // 4% of 15%
                            PercentageOfIncome = 4,
                            IsRequired = false
                        }
                    ]
                }
            ]
        };
    }
}
