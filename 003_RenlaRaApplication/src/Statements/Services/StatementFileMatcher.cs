namespace RenlaRa.Application.Statements.Services;

using System.Text.RegularExpressions;

/// <summary>
/// Pure scorer that decides how likely a candidate file in the Downloads folder
/// is the statement the user just finished downloading.
/// </summary>
public sealed class StatementFileMatcher
{
    private static readonly string[] AllowedExtensions = { ".pdf" };
    private static readonly string[] TempExtensions = { ".crdownload", ".part", ".tmp", ".download" };

    /// <summary>
    /// Order matters: each pattern rewrites the output of the ones before it, so full dates are
    /// replaced before the shorter year-month, six-digit and bare-year forms can claim parts of
    /// them.
    /// </summary>
    private static readonly Regex[] DateTokenPatterns = new[]
    {
        new Regex(@"\d{4}-\d{2}-\d{2}", RegexOptions.Compiled),
        new Regex(@"\d{8}", RegexOptions.Compiled),
        new Regex(@"\d{4}-\d{2}", RegexOptions.Compiled),
        new Regex(@"\d{6}", RegexOptions.Compiled),
        new Regex(@"(?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\d{2,4}", RegexOptions.IgnoreCase | RegexOptions.Compiled),
        new Regex(@"(?:19|20)\d{2}", RegexOptions.Compiled),
    };

    /// <summary>
    /// Scores how likely <paramref name="candidateFileName"/> is the statement file
    /// produced by the download of <paramref name="lastFileName"/>.
    /// </summary>
    public MatchResult Score(string candidateFileName, string lastFileName)
    {
        if (string.IsNullOrWhiteSpace(candidateFileName))
        {
            return MatchResult.None;
        }

        // 1. Reject temp / partial downloads outright.
        foreach (var temp in TempExtensions)
        {
            // Browsers write partial downloads under these suffixes; scoring them would pick up a
            // file that is still growing.
            if (candidateFileName.EndsWith(temp, StringComparison.OrdinalIgnoreCase))
            {
                return MatchResult.None;
            }
        }

        // 2. Must be a statement-looking file.
        var isStatementLike = AllowedExtensions.Any(e => candidateFileName.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        if (!isStatementLike)
        {
            return MatchResult.None;
        }

        // Checked after the extension tests so that temp or non-PDF candidates score zero whether
        // or not a previous name exists.
        if (string.IsNullOrWhiteSpace(lastFileName))
        {
            return MatchResult.None;
        }

        // 3. Exact match.
        if (string.Equals(candidateFileName, lastFileName, StringComparison.OrdinalIgnoreCase))
        {
            return new MatchResult(Score: 100, Reason: "exact match");
        }

        // 4. Derive a date-token glob pattern and test.
        var dateGlob = DeriveDateTokenGlob(lastFileName);
        // An unchanged glob means the name held no date token, and matching it would only repeat
        // the exact-match test.
        if (dateGlob != lastFileName && GlobMatches(dateGlob, candidateFileName))
        {
            return new MatchResult(Score: 90, Reason: "date-token glob");
        }

        // 5. Digit-run glob.
        var digitGlob = DeriveDigitRunGlob(lastFileName);
        // Catches numbers the date patterns miss, such as account suffixes, e.g.
        // "acct123_stmt7.pdf" becomes "acct*_stmt*.pdf".
        if (digitGlob != lastFileName && GlobMatches(digitGlob, candidateFileName))
        {
            return new MatchResult(Score: 80, Reason: "digit-run glob");
        }

        // 6. Non-digit prefix match.
        var prefix = DeriveNonDigitPrefix(lastFileName);
        if (!string.IsNullOrEmpty(prefix) && candidateFileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return new MatchResult(Score: 60, Reason: "prefix match");
        }

        // 7. Fallback — plausible-by-extension-only, but accept.
        return new MatchResult(Score: 40, Reason: "extension + time");
    }

    /// <summary>
    /// Replaces all date-token substrings in <paramref name="fileName"/> with <c>*</c>
    /// and collapses consecutive wildcards.
    /// </summary>
    public static string DeriveDateTokenGlob(string fileName)
    {
        var result = fileName;
        foreach (var rx in DateTokenPatterns)
        {
            result = rx.Replace(result, "*");
        }
        // Adjacent tokens leave runs of wildcards; collapsing them gives one canonical glob, so
        // "2024-01-31_20240131" becomes "*_*".
        while (result.Contains("**"))
        {
            result = result.Replace("**", "*");
        }
        return result;
    }

    /// <summary>
    /// Replaces every run of one or more digits with <c>*</c> and collapses consecutive
    /// wildcards.
    /// </summary>
    public static string DeriveDigitRunGlob(string fileName)
    {
        var result = Regex.Replace(fileName, @"\d+", "*");
        while (result.Contains("**"))
        {
            result = result.Replace("**", "*");
        }
        return result;
    }

    /// <summary>
    /// Returns the longest head of <paramref name="fileName"/> containing no digits,
    /// trimmed of trailing <c>_-.spaces</c>, with a minimum length of 8 characters and
    /// at least one alphabetic character.
    /// </summary>
    public static string DeriveNonDigitPrefix(string fileName)
    {
        // A name starting with a digit yields no match, so no prefix rule applies.
        var match = Regex.Match(fileName, @"^[^\d]+");
        if (!match.Success)
        {
            return string.Empty;
        }

        var prefix = match.Value.TrimEnd('_', '-', '.', ' ');
        // Short or digit-free-but-symbolic heads like "Stmt_" match too many unrelated files to
        // count as evidence.
        if (prefix.Length < 8)
        {
            return string.Empty;
        }

        if (!prefix.Any(char.IsLetter))
        {
            return string.Empty;
        }

        return prefix;
    }

    private static bool GlobMatches(string glob, string candidate)
    {
        // Escaping first keeps dots and brackets in the name literal; only the escaped asterisk is
        // turned back into a regex wildcard.
        var pattern = "^" + Regex.Escape(glob).Replace(@"\*", ".*") + "$";
        return Regex.IsMatch(candidate, pattern, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Scored match result.
    /// </summary>
    public readonly record struct MatchResult(int Score, string Reason)
    {
        /// <summary>
        /// Returned when the candidate filename is missing, has a temp or non-statement
        /// extension, or when there is no last file name to compare against.
        /// </summary>
        public static readonly MatchResult None = new(Score: 0, Reason: "no match");
    }
}
