/*
 * The constructor collects the allowed table names from the schema text once. Validate then works
 * in a fixed order: it strips comments and trailing semicolons, masks string literals, runs the
 * statement, keyword and system-table checks on the masked text, checks every table reference, and
 * finally appends the default LIMIT. Masking keeps the text's length, so positions matched in the
 * masked copy can be read back from the unmasked one to get the names as written.
 */
using System.Text.RegularExpressions;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Lets through only a single read-only SELECT (or WITH ... SELECT) over the tables the schema
/// shown to the model lists. Comments are stripped, a trailing semicolon is dropped, and a
/// LIMIT of 100 is added when the query has none, matching what the SQL prompt asks for.
/// </summary>
public class SqlQueryValidator : ISqlQueryValidator
{
    private const int DefaultLimit = 100;

    /// <summary>
    /// These are matched as whole words, so a column such as updated_at passes, while SELECT ...
    /// INTO is refused.
    /// </summary>
    private static readonly string[] ForbiddenKeywords =
    [
        "INSERT", "UPDATE", "DELETE", "UPSERT", "MERGE", "DROP", "CREATE", "ALTER",
        "TRUNCATE", "ATTACH", "DETACH", "PRAGMA", "VACUUM", "REINDEX", "ANALYZE", "GRANT", "REVOKE",
        "EXEC", "EXECUTE", "CALL", "COPY", "INTO", "BEGIN", "COMMIT", "ROLLBACK", "SAVEPOINT",
        "RELEASE", "LOAD_EXTENSION", "READFILE", "WRITEFILE"
    ];

    private static readonly Regex TableInSchema = new(@"CREATE\s+TABLE\s+(\w+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// A table name may be double-quoted, bracketed, backticked, single-quoted or bare, and a bare
    /// name keeps any dots in it.
    /// </summary>
    private const string TableNamePattern = @"(""[^""]*""|\[[^\]]*\]|`[^`]*`|'[^']*'|[A-Za-z_][\w.]*)";
    private static readonly Regex TableReference = new(@"\b(?:FROM|JOIN)\s+(?!\()" + TableNamePattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex ListedTable = new(@"\G\s*" + TableNamePattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex FromKeyword = new(@"\bFROM\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex FromClauseEnd = new(@"\G\b(?:WHERE|GROUP|HAVING|ORDER|LIMIT|WINDOW|UNION|INTERSECT|EXCEPT)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Names after WITH, WITH RECURSIVE or a comma that are followed by an optional column list and
    /// AS ( are taken as CTEs: "WITH monthly(m, t) AS (" yields monthly.
    /// </summary>
    private static readonly Regex CteName = new(@"(?:\bWITH(?:\s+RECURSIVE)?|,)\s*([A-Za-z_]\w*)\s*(?:\([^)]*\))?\s+AS\s*\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// This is anchored at the end of the text, so a LIMIT inside a subquery leaves the outer query
    /// without one and LIMIT 100 is still appended. Both "LIMIT 10, 5" and "LIMIT 10 OFFSET 5"
    /// count.
    /// </summary>
    private static readonly Regex TopLevelLimit = new(@"\bLIMIT\s+\d+(\s*(,|OFFSET)\s*\d+)?\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private readonly HashSet<string> _allowedTables;

    public SqlQueryValidator(IDatabaseSchemaProvider schemaProvider)
    {
        _allowedTables = TableInSchema.Matches(schemaProvider.GetSimplifiedSchema())
            .Select(m => m.Groups[1].Value)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public SqlValidationResult Validate(string sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
            return Invalid("The query is empty.");

        var cleaned = StripComments(sql).Trim();
        while (cleaned.EndsWith(';'))
            cleaned = cleaned[..^1].TrimEnd();

        if (cleaned.Length == 0)
            return Invalid("The query is empty.");

        // Keywords and statement separators are looked for outside string literals only, so a
        // payee such as 'DELETE ME LLC' in a LIKE pattern does not block the query.
        var code = MaskStringLiterals(cleaned);
        if (code is null)
            return Invalid("The query has an unterminated string literal.");

        // Trailing semicolons are already gone at this point, so any semicolon left outside
        // literals starts a second statement.
        if (code.Contains(';'))
            return Invalid("Only a single statement is allowed.");

        if (!Regex.IsMatch(code, @"^\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase))
            return Invalid("Only SELECT queries are allowed.");

        foreach (var keyword in ForbiddenKeywords)
        {
            if (Regex.IsMatch(code, $@"\b{keyword}\b", RegexOptions.IgnoreCase))
                return Invalid($"The query contains a forbidden keyword ({keyword}).");
        }

        // This covers any identifier starting with sqlite_, tables and functions alike.
        if (Regex.IsMatch(code, @"\bsqlite_\w*", RegexOptions.IgnoreCase))
            return Invalid("System tables cannot be queried.");

        var cteNames = CteName.Matches(code).Select(m => m.Groups[1].Value).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // References come from FROM and JOIN directly, plus the comma-listed names after each
        // FROM. Names are read from cleaned, so a single-quoted table name is not taken from its
        // blanked copy.
        var references = TableReference.Matches(code).Select(m => m.Groups[1])
            .Concat(FromKeyword.Matches(code).SelectMany(m => CommaListedTables(code, m.Index + m.Length)));
        foreach (var reference in references)
        {
            var table = TableNameAt(cleaned, reference);
            if (!_allowedTables.Contains(table) && !cteNames.Contains(table))
                return Invalid($"The table '{table}' is not available to queries.");
        }

        // The appended LIMIT goes on its own line after the cleaned text, which by now has no
        // comments and no trailing semicolons.
        var sanitized = TopLevelLimit.IsMatch(code) ? cleaned : $"{cleaned}\nLIMIT {DefaultLimit}";
        return new SqlValidationResult(true, null, sanitized);
    }

    private static SqlValidationResult Invalid(string error) => new(false, error, null);

    /// <summary>
    /// Quoting characters are trimmed from both ends, so [Accounts] becomes Accounts.
    /// </summary>
    private static string TableNameAt(string cleaned, Group name) =>
        cleaned.Substring(name.Index, name.Length).Trim('"', '[', ']', '`', '\'');

    /// <summary>
    /// The table names that follow top-level commas of the FROM clause starting at <paramref name="start"/>.
    /// </summary>
    private static IEnumerable<Group> CommaListedTables(string code, int start)
    {
        // Parenthesis depth is tracked so that commas inside calls or subqueries are ignored. In
        // "FROM Accounts a, Payees p WHERE ..." Payees is yielded, and the walk stops at WHERE, or
        // at a ')' that closes an enclosing subquery.
        var depth = 0;
        for (var i = start; i < code.Length; i++)
        {
            if (code[i] == '(') depth++;
            else if (code[i] == ')') { if (--depth < 0) yield break; }
            else if (depth == 0 && code[i] == ',') { var listed = ListedTable.Match(code, i + 1); if (listed.Success) yield return listed.Groups[1]; }
            else if (depth == 0 && FromClauseEnd.IsMatch(code, i)) yield break;
        }
    }

    private static string StripComments(string sql)
    {
        var withoutBlocks = Regex.Replace(sql, @"/\*.*?\*/", " ", RegexOptions.Singleline);
        return Regex.Replace(withoutBlocks, @"--[^\r\n]*", " ");
    }

    /// <summary>
    /// The SQL with the contents of every '...' literal blanked out ('' escapes included); null
    /// when a literal is never closed.
    /// </summary>
    private static string? MaskStringLiterals(string sql)
    {
        // Each character inside a literal becomes a space while the quotes stay, so 'O''Brien'
        // becomes a quote, eight spaces and a quote, and every offset is kept.
        var chars = sql.ToCharArray();
        var inString = false;
        for (var i = 0; i < chars.Length; i++)
        {
            if (chars[i] != '\'')
            {
                if (inString) chars[i] = ' ';
                continue;
            }

            if (inString && i + 1 < chars.Length && chars[i + 1] == '\'')
            {
                chars[i] = chars[i + 1] = ' ';
                i++;
                continue;
            }

            inString = !inString;
        }

        return inString ? null : new string(chars);
    }
}
