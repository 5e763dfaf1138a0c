using System.Text;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Represents the result of matching a QBO category path to Chart of Accounts.
/// Immutable value object that holds matching results and confidence score.
/// </summary>
public sealed record QboCategoryMatch : ValueObject
{
    /// <summary>
    /// Confidence score for exact matches (perfect match).
    /// </summary>
    public const int ExactMatchScore = 100;

    /// <summary>
    /// Confidence score for user-selected matches (100% authority).
    /// </summary>
    public const int UserSelectedScore = 100;

    /// <summary>
    /// Confidence score for parent category matches.
    /// </summary>
    public const int ParentMatchScore = 90;

    /// <summary>
    /// Confidence score for child category matches.
    /// </summary>
    public const int ChildMatchScore = 80;

    /// <summary>
    /// Confidence score for leaf name matches.
    /// </summary>
    public const int LeafMatchScore = 70;

    /// <summary>
    /// Confidence score for fuzzy matches.
    /// </summary>
    public const int FuzzyMatchScore = 50;

    /// <summary>
    /// Confidence score for no match (needs user review).
    /// </summary>
    public const int NoMatchScore = 0;

    /// <summary>
    /// The matched category ID from Chart of Accounts.
    /// Null if no match was found.
    /// </summary>
    public Guid? CategoryId { get; init; }

    /// <summary>
    /// The full path of the matched category in the hierarchy.
    /// Null if no match was found.
    /// </summary>
    public string? MatchedCategoryPath { get; init; }

    /// <summary>
    /// The original QBO category path that was matched.
    /// Always preserved for reference.
    /// </summary>
    public string? QboCategoryPath { get; init; } = string.Empty;

    /// <summary>
    /// Confidence score (0-100) indicating match quality.
    /// </summary>
    public int MatchScore { get; init; } = 0;

    /// <summary>
    /// The type of match found.
    /// </summary>
    public CategoryMatchType MatchType { get; init; } = CategoryMatchType.NoMatch;

    /// <summary>
    /// Returns true if a category was found (regardless of confidence).
    /// </summary>
    public bool IsMatched => CategoryId.HasValue;

    /// <summary>
    /// Returns true if the match has high confidence (>= 80).
    /// </summary>
    public bool IsHighConfidence => MatchScore >= ChildMatchScore;

    /// <summary>
    /// Returns true if the match requires user review (confidence < 80 or no match).
    /// </summary>
    public bool RequiresReview => MatchScore < ChildMatchScore;

    /// <summary>
    /// Returns the leaf name from the QBO category path (the last part after last ':').
    /// Returns the full path if no ':' is present.
    /// </summary>
    public string QboLeafName => GetLeafName(QboCategoryPath);

    /// <summary>
    /// Returns the parent path from the QBO category path (everything before last ':').
    /// Returns null if no ':' is present.
    /// </summary>
    public string? QboParentPath => GetParentPath(QboCategoryPath);

    /// <summary>
    /// Creates a no-match result for when no category could be found.
    /// </summary>
    public static QboCategoryMatch NoMatch(string qboCategoryPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            MatchScore = NoMatchScore,
            MatchType = CategoryMatchType.NoMatch
        };

    /// <summary>
    /// Creates an exact match result.
    /// </summary>
    public static QboCategoryMatch Exact(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = ExactMatchScore,
            MatchType = CategoryMatchType.Exact
        };

    /// <summary>
    /// Creates a parent match result.
    /// </summary>
    public static QboCategoryMatch ParentMatch(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = ParentMatchScore,
            MatchType = CategoryMatchType.Parent
        };

    /// <summary>
    /// Creates a child match result.
    /// </summary>
    public static QboCategoryMatch ChildMatch(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = ChildMatchScore,
            MatchType = CategoryMatchType.Child
        };

    /// <summary>
    /// Creates a leaf match result.
    /// </summary>
    public static QboCategoryMatch LeafMatch(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = LeafMatchScore,
            MatchType = CategoryMatchType.Leaf
        };

    /// <summary>
    /// Creates a fuzzy match result.
    /// </summary>
    public static QboCategoryMatch FuzzyMatch(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath,
        int similarityScore)
    {
        // Similarity above 50 is clamped down to FuzzyMatchScore, so a fuzzy match can never reach
        // the review threshold; a score of 92 becomes 50. Values below 50 and negatives pass
        // through unchanged.
        var score = Math.Min(similarityScore, FuzzyMatchScore);
        return new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = score,
            MatchType = CategoryMatchType.Fuzzy
        };
    }

    /// <summary>
    /// Creates a user-selected match result (100% authority).
    /// </summary>
    public static QboCategoryMatch UserSelected(
        string qboCategoryPath,
        Guid categoryId,
        string matchedPath) =>
        new()
        {
            QboCategoryPath = qboCategoryPath,
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = UserSelectedScore,
            MatchType = CategoryMatchType.UserSelected
        };

    /// <summary>
    /// Creates a copy of this match with user selection applied.
    /// </summary>
    public QboCategoryMatch WithUserSelection(Guid categoryId, string matchedPath) =>
        this with
        {
            CategoryId = categoryId,
            MatchedCategoryPath = matchedPath,
            MatchScore = UserSelectedScore,
            MatchType = CategoryMatchType.UserSelected
        };

    /// <summary>
    /// Extracts the leaf name (last part after the last ':') from a category path.
    /// </summary>
    public static string GetLeafName(string categoryPath)
    {
        // Null, empty and whitespace-only paths all yield an empty leaf rather than throwing.
        if (string.IsNullOrWhiteSpace(categoryPath))
            return string.Empty;

        // A single-level path is its own leaf, so "Expenses" returns "Expenses".
        if (!categoryPath.Contains(':'))
            return categoryPath;

        // Takes the text after the last colon without trimming, so "Expenses: Repair" gives "
        // Repair", and a trailing colon gives an empty leaf.
        return categoryPath[(categoryPath.LastIndexOf(':') + 1)..];
    }

    /// <summary>
    /// Extracts the parent path (everything before the last ':') from a category path.
    /// Returns null if no ':' is present.
    /// </summary>
    public static string? GetParentPath(string categoryPath)
    {
        // Single-level and blank paths have no parent, so null here separates "no parent" from an
        // empty parent segment.
        if (string.IsNullOrWhiteSpace(categoryPath) || !categoryPath.Contains(':'))
            return null;

        // Only the final level is cut off: "A:B:C" gives "A:B". A leading colon, as in ":B",
        // yields an empty string, not null.
        return categoryPath[..categoryPath.LastIndexOf(':')];
    }

    /// <summary>
    /// Splits a category path into its hierarchy levels.
    /// </summary>
    public static string[] SplitPath(string categoryPath)
    {
        // Blank input gives an empty array rather than a single empty level.
        if (string.IsNullOrWhiteSpace(categoryPath))
            return [];

        // Segments are trimmed and empty ones dropped, so "A::B " splits to ["A","B"]; level count
        // can differ from the colon count + 1.
        return categoryPath.Split(':')
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray();
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("QboCategoryMatch");
        sb.Append(" { ");
        // The trailing space only follows a non-empty member list, so the output reads
        // "QboCategoryMatch { ... }".
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma separator is added only if the base record printed members, so the list never
        // starts with ", ".
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("CategoryId = ");
        builder.Append(CategoryId.ToString());
        builder.Append(", MatchedCategoryPath = ");
        builder.Append(MatchedCategoryPath);
        builder.Append(", QboCategoryPath = ");
        builder.Append(QboCategoryPath);
        builder.Append(", MatchScore = ");
        builder.Append(MatchScore.ToString());
        builder.Append(", MatchType = ");
        builder.Append(MatchType.ToString());
        // Computed properties are printed as well, so the text shows the derived review state next
        // to the score that drives it.
        builder.Append(", IsMatched = ");
        builder.Append(IsMatched.ToString());
        builder.Append(", IsHighConfidence = ");
        builder.Append(IsHighConfidence.ToString());
        builder.Append(", RequiresReview = ");
        builder.Append(RequiresReview.ToString());
        builder.Append(", QboLeafName = ");
        builder.Append(QboLeafName);
        builder.Append(", QboParentPath = ");
        builder.Append(QboParentPath);
        return true;
    }
}
