namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Helper class for extracting and comparing significant words from payee names.
/// Used for fuzzy matching when exact pattern matching fails.
/// </summary>
public static class PayeeWordMatcher
{
    // Words to ignore when comparing (too generic to be meaningful)
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "the", "and", "inc", "llc", "ltd", "co", "corp", "corporation", "company",
        "services", "service", "store", "stores", "of", "for", "to", "in", "at", "by",
        "on", "or", "ach", "visa", "mastercard", "debit", "credit", "pos", "sig"
    };

    // Delimiters to split text on
    private static readonly char[] Delimiters = { ' ', '-', '_', '.', ',', '&', '/', '\\', '*', '#', '(', ')' };

    /// <summary>
    /// Extract significant words from a normalized payee name.
    /// </summary>
    public static HashSet<string> ExtractSignificantWords(string name)
    {
        // Stop words are checked case-insensitively before lowercasing; one-letter tokens are
        // dropped.
        return name.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries)
                   .Where(w => w.Length >= 2 && !StopWords.Contains(w))
                   .Select(w => w.ToLowerInvariant())
                   .ToHashSet();
    }

    /// <summary>
    /// Calculate match score between two word sets.
    /// Returns value between 0.0 (no match) and 1.0 (perfect match).
    /// Uses Dice coefficient (2 * intersection / (size1 + size2)).
    /// Also counts partial matches where one word is a prefix of another.
    /// </summary>
    public static decimal CalculateWordMatchScore(HashSet<string> words1, HashSet<string> words2)
    {
        // An empty side scores zero rather than dividing by zero.
        if (words1.Count == 0 || words2.Count == 0)
            return 0m;

        // Iterating the smaller set bounds matchCount by its size, keeping the score at most 1.
        var shorter = words1.Count <= words2.Count ? words1 : words2;
        var longer = words1.Count <= words2.Count ? words2 : words1;

        int matchCount = 0;
        foreach (var word in shorter)
        {
            // Exact match
            if (longer.Contains(word))
            {
                matchCount++;
            }
            // Partial match: word is prefix of another word (bank truncation)
            else if (word.Length >= 3 && longer.Any(w =>
                w.StartsWith(word, StringComparison.OrdinalIgnoreCase) ||
                (w.Length >= 3 && word.StartsWith(w, StringComparison.OrdinalIgnoreCase))))
            {
                matchCount++;
            }
        }

        // Dice coefficient: 2 * matches / (size1 + size2)
        return (2m * matchCount) / (decimal)(words1.Count + words2.Count);
    }

    /// <summary>
    /// Find the best fuzzy match from a list of candidates.
    /// Returns the pattern and match score, or (null, 0) if no good match found.
    /// </summary>
    public static (string? pattern, decimal score) FindBestMatch(
        string normalizedPayee,
        IEnumerable<string> candidates,
        decimal minThreshold = 0.55m)
    {
        var payeeWords = ExtractSignificantWords(normalizedPayee);

        // Single-word names are excluded because one shared word would score too high alone.
        if (payeeWords.Count < 2) // Need at least 2 significant words for fuzzy matching
            return (null, 0m);

        string? bestPattern = null;
        decimal bestScore = 0m;

        foreach (var candidate in candidates)
        {
            var candidateWords = ExtractSignificantWords(candidate);

            if (candidateWords.Count < 2)
                continue;

            var score = CalculateWordMatchScore(payeeWords, candidateWords);

            // Strictly greater, so on ties the earliest candidate wins.
            if (score > bestScore)
            {
                bestScore = score;
                bestPattern = candidate;
            }
        }

        // With the 0.55 default, 2 vs 3 words sharing one word scores 0.4 and is rejected.
        return bestScore >= minThreshold ? (bestPattern, bestScore) : (null, 0m);
    }
}
