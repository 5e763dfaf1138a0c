using RenlaRa.Application.Payees;

namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Shared utility for fuzzy payee matching across matching strategies.
/// Uses tiered similarity: shared-prefix groups siblings, containment promotes
/// substring matches, and Levenshtein handles abbreviations and typos.
/// </summary>
public static class PayeeSimilarityHelper
{
    /// <summary>
    /// Normalizes a payee name by stripping bank noise, reference numbers, and transaction type prefixes.
    /// Also resolves known aliases (e.g., CHASE CREDIT CRD AUTOPAY -> AUTOPAY).
    /// </summary>
    public static string NormalizePayee(string? payee)
    {
        // Null, empty and whitespace-only payees all normalize to an empty string, which scores 0
        // in CalculateSimilarity.
        if (string.IsNullOrWhiteSpace(payee))
        {
            return string.Empty;
        }

        // Upper-casing first lets the case-sensitive prefix checks below match regardless of input
        // case.
        var normalized = payee.ToUpperInvariant();

        // First strip bank noise and reference numbers globally
        normalized = PayeeNoisePatterns.StripBankNoise(normalized);

        // Then strip transaction type prefixes
        var prefixesToRemove = new[]
        {
            "CHECKCARD ", "CHECK CARD ", "POS DEBIT ", "POS PURCHASE ", "POS ",
            "ACH DEBIT ", "ACH CREDIT ", "ACH ", "DEBIT CARD ", "CREDIT CARD ",
            "PURCHASE ", "PAYMENT ", "ONLINE ", "RECURRING ",
            "PREAUTHORIZED ", "PRE-AUTHORIZED ", "SIG "
        };

        // Stripping is on the raw upper-cased text, so a prefix must still carry its trailing
        // space and punctuation exactly as written.
        foreach (var prefix in prefixesToRemove)
        {
            if (normalized.StartsWith(prefix))
            {
                normalized = normalized[prefix.Length..];
                // Only the first listed prefix that matches is removed, so "POS DEBIT " wins over
                // "POS " by coming earlier.
                break;  // Only remove one prefix
            }
        }

        // Remove special characters and extra spaces
        var sb = new System.Text.StringBuilder();
        foreach (var c in normalized)
        {
            // Punctuation is dropped without a space, so "AMAZON.COM" becomes "AMAZONCOM".
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
            }
            else if (char.IsWhiteSpace(c) && sb.Length > 0 && sb[^1] != ' ')
            {
                // Runs of whitespace collapse to one space and leading whitespace is skipped.
                sb.Append(' ');
            }
        }

        // Alias resolution needs the cleaned, single-spaced form, since prefixes like "WM " and
        // "TJX " depend on one space.
        normalized = sb.ToString().Trim();

        // Resolve known aliases (must run after all prefix/noise stripping)
        return PayeeAliasResolver.ResolveAliases(normalized);
    }

    /// <summary>
    /// Calculates fuzzy similarity between two payee strings.
    /// Uses tiered strategies: shared-prefix, containment, and Levenshtein fallback.
    /// </summary>
    public static double CalculateSimilarity(string? s1, string? s2)
    {
        // Empty input on either side scores 0, so two blank payees never count as similar.
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
        {
            return 0;
        }

        var str1 = s1.ToUpperInvariant();
        var str2 = s2.ToUpperInvariant();

        // Exact match
        if (str1 == str2)
        {
            return 1.0;
        }

        // 1. Shared prefix — handles POS variants where the distinct payee name
        // appears in a later field (e.g., shared "WNS*BESTBUYMKT" prefix,
        // payee in OriginalName vs DisplayName)
        var prefixLen = Math.Min(6, Math.Min(str1.Length, str2.Length));
        // Strings shorter than 3 characters skip this tier, so short codes cannot match on a
        // shared prefix alone.
        if (prefixLen >= 3)
        {
            var p1 = str1[..prefixLen];
            var p2 = str2[..prefixLen];
            if (p1 == p2)
            {
                // Any shared prefix of up to six characters scores 0.85, above the containment
                // floor of 0.8.
                return 0.85;
            }
        }

        // 2. Containment check — handles substring matches (e.g., "AMAZON" within "AMAZON.COM")
        var shorter = str1.Length <= str2.Length ? str1 : str2;
        var longer = str1.Length <= str2.Length ? str2 : str1;

        if (shorter.Length >= 3 && longer.Contains(shorter))
        {
            // Containment scores at least 0.8, e.g. "AMAZON" in "AMAZONCOM" gives max(0.8, 6/9) =
            // 0.8.
            return Math.Max(0.8, (double)shorter.Length / longer.Length);
        }

        // Special handling for 2-letter codes
        if (shorter.Length == 2 && longer.StartsWith(shorter))
        {
            // Two-character strings reach this only as a prefix of the longer one; the
            // shared-prefix tier needs 3.
            return 0.75;
        }

        // 3. Levenshtein fallback — catches abbreviations and typos
        var distance = LevenshteinDistance(str1, str2);
        var maxLength = Math.Max(str1.Length, str2.Length);
        // Levenshtein is turned into a 0..1 score, e.g. distance 2 over length 10 gives 0.8.
        return maxLength == 0 ? 1.0 : 1.0 - ((double)distance / maxLength);
    }

    /// <summary>
    /// Computes Levenshtein distance between two strings.
    /// </summary>
    public static int LevenshteinDistance(string s1, string s2)
    {
        var n = s1.Length;
        var m = s2.Length;

        if (n == 0)
        {
            return m;
        }

        if (m == 0)
        {
            return n;
        }

        // The full (n+1)×(m+1) table uses O(n·m) memory, which grows with payee length.
        var d = new int[n + 1, m + 1];

        for (var i = 0; i <= n; i++)
        {
            d[i, 0] = i;
        }

        for (var j = 0; j <= m; j++)
        {
            d[0, j] = j;
        }

        for (var i = 1; i <= n; i++)
        {
            for (var j = 1; j <= m; j++)
            {
                var cost = s1[i - 1] == s2[j - 1] ? 0 : 1;
                d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
            }
        }

        return d[n, m];
    }

    /// <summary>
    /// Finds the best fuzzy match across all payee fields of a candidate vs. an existing transaction.
    /// Returns the highest similarity score and which field pair produced it.
    /// </summary>
    public static (double BestSimilarity, string BestField) GetBestPayeeSimilarity(
        MatchCandidate candidate, ExistingTransaction existing)
    {
        // Only a strictly higher score replaces the best, so on ties the earlier field pair in
        // this order is reported.
        var bestSimilarity = 0.0;
        var bestField = "None";

        var normalizedCandidatePayee = NormalizePayee(candidate.PayeeName);
        var normalizedMemberOriginal = NormalizePayee(existing.PayeeOriginalName);
        var normalizedMemberDisplay = NormalizePayee(existing.PayeeDisplayName);
        var normalizedMemoForMember = !string.IsNullOrWhiteSpace(existing.Memo)
            ? NormalizePayee(existing.Memo) : null;
        var normalizedMemoForCandidate = !string.IsNullOrWhiteSpace(candidate.Memo)
            ? NormalizePayee(candidate.Memo) : null;

        // Candidate.PayeeName vs Member.PayeeOriginalName
        var similarity = CalculateSimilarity(normalizedCandidatePayee, normalizedMemberOriginal);
        if (similarity > bestSimilarity) { bestSimilarity = similarity; bestField = "PayeeName↔OriginalName"; }

        // Candidate.PayeeName vs Member.PayeeDisplayName
        if (!string.IsNullOrEmpty(normalizedMemberDisplay) && normalizedMemberDisplay != normalizedMemberOriginal)
        {
            similarity = CalculateSimilarity(normalizedCandidatePayee, normalizedMemberDisplay);
            if (similarity > bestSimilarity) { bestSimilarity = similarity; bestField = "PayeeName↔DisplayName"; }
        }

        // Candidate.PayeeName vs Member.Memo
        if (normalizedMemoForMember is not null)
        {
            similarity = CalculateSimilarity(normalizedCandidatePayee, normalizedMemoForMember);
            if (similarity > bestSimilarity) { bestSimilarity = similarity; bestField = "PayeeName↔Memo"; }
        }

        // Candidate.Memo vs Member.PayeeOriginalName
        if (normalizedMemoForCandidate is not null)
        {
            similarity = CalculateSimilarity(normalizedMemoForCandidate, normalizedMemberOriginal);
            if (similarity > bestSimilarity) { bestSimilarity = similarity; bestField = "Memo↔OriginalName"; }
        }

        // Candidate.Memo vs Member.PayeeDisplayName
        if (normalizedMemoForCandidate is not null && !string.IsNullOrEmpty(normalizedMemberDisplay))
        {
            similarity = CalculateSimilarity(normalizedMemoForCandidate, normalizedMemberDisplay);
            if (similarity > bestSimilarity) { bestSimilarity = similarity; bestField = "Memo↔DisplayName"; }
        }

        return (bestSimilarity, bestField);
    }

    /// <summary>
    /// Attempts a leading prefix match between the candidate's normalized payee and any
    /// member field (OriginalName, DisplayName, or Memo when member is the imported side).
    /// Returns the winning field name and matched prefix so the caller can explain the hit.
    /// </summary>
    public static (bool Matched, string MatchedField, string MatchedPrefix) TryPrefixMatchAnyField(
        string normalizedCandidatePayee, ExistingTransaction existing, int prefixLength)
    {
        // Fields are tried in this order and the first one whose prefix matches is returned.
        var memberFields = new List<(string Normalized, string FieldName)>
        {
            (NormalizePayee(existing.PayeeOriginalName), "OriginalName"),
            (NormalizePayee(existing.PayeeDisplayName), "DisplayName"),
        };

        if (!string.IsNullOrWhiteSpace(existing.Memo))
        {
            memberFields.Add((NormalizePayee(existing.Memo), "Memo"));
        }

        foreach (var (memberNormalized, fieldName) in memberFields)
        {
            // The compared length is capped by both strings, so a short member name can match on
            // its full length.
            var effectiveLength = Math.Min(Math.Min(prefixLength, normalizedCandidatePayee.Length), memberNormalized.Length);
            // Fewer than 3 comparable characters never counts as a prefix match.
            if (effectiveLength >= 3)
            {
                var candidatePrefix = normalizedCandidatePayee[..effectiveLength];
                var memberPrefix = memberNormalized[..effectiveLength];
                if (string.Equals(candidatePrefix, memberPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return (true, fieldName, candidatePrefix);
                }
            }
        }

        return (false, string.Empty, string.Empty);
    }
}
