using System.Text.RegularExpressions;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Resolves which <see cref="FeeMapping"/> rule applies to a settlement line.
///
/// Matching logic:
///   1. Rules are evaluated in the order they are supplied; the first match wins.
///   2. A rule matches by Exact, Contains or Regex comparison against the line's amount description.
///   3. System default rules yield a lower confidence than user-defined rules.
///   4. If no rule matches, returns <see langword="null"/> (unmapped → user must assign).
/// </summary>
public class MappingEngine
{
    /// <summary>
    /// Attempt to map a settlement line to a <see cref="FeeMapping"/> rule.
    /// </summary>
    /// <param name="line">The settlement line to evaluate.</param>
    /// <param name="rules">All active mapping rules for the relevant marketplace account, ordered by priority.</param>
    /// <returns>The best matching rule, or <see langword="null"/> if no rule matches.</returns>
    public MappingResult? FindBestMatch(SettlementLine line, IEnumerable<FeeMapping> rules)
    {
        ArgumentNullException.ThrowIfNull(line);
        ArgumentNullException.ThrowIfNull(rules);

        // First match wins, so a broad Contains or Regex rule placed early shadows every later,
        // more specific rule.
        foreach (var rule in rules)
        {
            if (IsMatch(line, rule))
            {
                // User-defined rules (non-system) get higher confidence
                var confidence = rule.IsSystemDefault
                    ? MappingConfidence.Suggested
                    : MappingConfidence.Auto;

                // A system default match is reported as Suggested, a user rule as Auto,
                // regardless of how specific the match was.
                return new MappingResult(rule, confidence);
            }
        }

        return null; // No match — unmapped
    }

    /// <summary>
    /// Apply mapping rules to a collection of settlement lines in batch.
    /// </summary>
    public IReadOnlyList<(SettlementLine Line, MappingResult? Result)> ApplyMappings(
        IEnumerable<SettlementLine> lines,
        IEnumerable<FeeMapping> rules)
    {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(rules);

        // Materialised once so a lazy or single-pass rule sequence is enumerated only once, not
        // again for every line in the batch.
        var ruleList = rules.ToList();

        // Output keeps input order and has exactly one entry per line; unmatched lines carry a
        // null result rather than being dropped.
        return lines.Select(line => (line, FindBestMatch(line, ruleList))).ToList();
    }

    // ---- Private Helpers ------------------------------------------------

    private static bool IsMatch(SettlementLine line, FeeMapping rule)
    {
        var description = line.AmountDescription;
        // Blank descriptions never match any rule, including a Regex rule whose pattern would
        // match an empty string.
        if (string.IsNullOrWhiteSpace(description)) return false;

        // Matching uses the raw AmountDescription, not NormalizedDescription, so an Exact rule
        // fails when a trailing suffix such as "(123)" is present.
        return rule.MatchType switch
        {
            FeeMappingMatchType.Exact =>
                description.Equals(rule.MarketplaceKey, StringComparison.OrdinalIgnoreCase),

            FeeMappingMatchType.Contains =>
                description.Contains(rule.MarketplaceKey, StringComparison.OrdinalIgnoreCase),

            FeeMappingMatchType.Regex =>
                TryRegexMatch(description, rule.MarketplaceKey),

            _ => false
        };
    }

    private static bool TryRegexMatch(string input, string pattern)
    {
        try
        {
            // The 100 ms timeout bounds catastrophic backtracking from a user-supplied pattern; a
            // timeout counts as no match.
            return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(100));
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            // An invalid pattern throws ArgumentException; treating it as no match keeps one bad
            // rule from failing the whole batch.
            return false;
        }
    }
}

/// <summary>Result returned by <see cref="MappingEngine.FindBestMatch"/>.</summary>
/// <param name="Rule">The winning mapping rule.</param>
/// <param name="Confidence">The confidence level of the match.</param>
public record MappingResult(FeeMapping Rule, MappingConfidence Confidence);
