// Part of the local AI stand-in (not a language model): answers the two prompts of RenlaRa's
// data questions (SendMessageCommandHandler's data route). The SQL prompt
// (NaturalLanguageSqlGenerator: "DATABASE SCHEMA:" ... "USER REQUEST:") gets one plain SELECT
// built from the schema it carries: the table, the grouping and the aggregate are chosen by the
// words of the question, and the prompt's own `- For "phrase" use: condition` rules are applied
// when the question holds the phrase. The follow-up prompt (InsightGenerator: `User asked:` with
// the result rows under "Data (first 10 rows):") gets a short reply quoting those rows.
using System.Text.RegularExpressions;

partial class Program
{
    private sealed record Column(string Name, string Type, string Comment);

    private sealed record Table(string Name, List<Column> Columns);

    // The SQL answer or the rows reply, or null when the prompt is neither.
    internal static string? AnswerDataQuestion(string prompt)
    {
        var sqlRequest = Regex.Match(prompt, @"DATABASE SCHEMA:(?<schema>.*?)USER REQUEST:(?<question>.*?)(?:\n\s*SQL:|$)", RegexOptions.Singleline);
        if (sqlRequest.Success)
            return BuildSql(prompt, sqlRequest.Groups["schema"].Value, sqlRequest.Groups["question"].Value.Trim());

        var asked = Regex.Match(prompt, "User asked: \"(?<question>.*)\"");
        var data = Regex.Match(prompt, @"Data \(first \d+ rows\):\n(?<rows>(?: {2}.*\n?)*)");
        if (asked.Success && data.Success)
        {
            var rows = data.Groups["rows"].Value.Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0 && !r.StartsWith("...")).ToList();
            var count = Regex.Match(prompt, @"Results: (\d+) rows") is { Success: true } m ? m.Groups[1].Value : rows.Count.ToString();
            return $"{count} row(s) answer \"{asked.Groups["question"].Value}\": {string.Join("; ", rows)}.";
        }
        return null;
    }

    private static string BuildSql(string prompt, string schemaText, string question)
    {
        var tables = Regex.Matches(schemaText, @"CREATE TABLE (\w+) \((.*?)\n\s*\);", RegexOptions.Singleline)
            .Select(t => new Table(t.Groups[1].Value, Regex.Matches(t.Groups[2].Value, @"^\s*(\w+)\s+(TEXT|REAL|INTEGER|BLOB)\b[^-\n]*(?:--(.*))?$", RegexOptions.Multiline)
                .Select(c => new Column(c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value.Trim())).ToList()))
            .ToList();
        if (tables.Count == 0)
            return "SELECT 1";

        var lowered = question.ToLowerInvariant();
        var words = Regex.Matches(lowered, "[a-z0-9]+").Select(m => m.Value).Where(w => w.Length >= 3).ToList();
        var groupWord = Regex.Match(lowered, @"\b(?:by|per|each)\s+([a-z]+)") is { Success: true } g ? g.Groups[1].Value : null;

        // The table whose name shares the most words with the question (the grouping word aside),
        // else the first one the schema lists.
        var main = tables.OrderByDescending(t => NameWords(t.Name).Count(n => words.Any(w => w != groupWord && SameStem(w, n)))).First();
        var limit = Regex.Match(prompt, @"LIMIT clause \(default: (\d+)") is { Success: true } l ? l.Groups[1].Value : "100";
        var dateColumn = main.Columns.FirstOrDefault(c => NameWords(c.Name).Contains("date"));
        var amountColumn = main.Columns.FirstOrDefault(c => c.Name == "Amount") ?? main.Columns.FirstOrDefault(c => c.Name == "Total")
            ?? main.Columns.FirstOrDefault(c => c.Type == "REAL");

        var conditions = new List<string>();
        foreach (Match rule in Regex.Matches(prompt, "^\\s*- For \"(.+?)\" use: (.+)$", RegexOptions.Multiline))
        {
            if (!lowered.Contains(rule.Groups[1].Value.ToLowerInvariant()))
                continue;
            var condition = rule.Groups[2].Value.Trim();
            if (dateColumn != null) condition = Regex.Replace(condition, @"\bDate\b", $"{main.Name}.{dateColumn.Name}");
            if (amountColumn != null) condition = Regex.Replace(condition, @"\bAmount\b", $"{main.Name}.{amountColumn.Name}");
            conditions.Add(condition);
        }

        // "Amount ... negative for expenses": spending questions sum the negative amounts, income
        // questions the positive ones.
        if (amountColumn != null && prompt.Contains("negative for expenses", StringComparison.OrdinalIgnoreCase))
        {
            if (words.Any(w => w.StartsWith("spen") || w.StartsWith("expense") || w is "cost" or "costs" or "paid"))
                conditions.Add($"{main.Name}.{amountColumn.Name} < 0");
            else if (words.Any(w => w.StartsWith("income") || w.StartsWith("earn") || w == "received"))
                conditions.Add($"{main.Name}.{amountColumn.Name} > 0");
        }

        string? aggregate = null;
        if (lowered.Contains("how many") || words.Contains("count") || lowered.Contains("number of"))
            aggregate = "COUNT(*) AS Count";
        else if (amountColumn != null && words.Any(w => w.StartsWith("average") || w == "avg"))
            aggregate = $"AVG({main.Name}.{amountColumn.Name}) AS AverageAmount";
        else if (amountColumn != null && (lowered.Contains("how much") || words.Any(w => w is "total" or "sum" || w.StartsWith("spen") || w.StartsWith("expense") || w.StartsWith("income") || w.StartsWith("earn"))))
            aggregate = $"SUM({main.Name}.{amountColumn.Name}) AS TotalAmount";

        string? groupLabel = null, join = null, groupName = null;
        if (groupWord != null)
        {
            groupName = char.ToUpperInvariant(groupWord[0]) + groupWord[1..];
            // A table named by the grouping word that the main table points at with a ...Id column.
            var target = tables.FirstOrDefault(t => t != main && NameWords(t.Name).Any(n => SameStem(groupWord, n)));
            var key = target == null ? null : main.Columns.FirstOrDefault(c => c.Name.EndsWith("Id") && c.Name.Length > 2
                && NameWords(c.Name[..^2]).All(n => NameWords(target.Name).Any(tn => SameStem(n, tn))));
            var label = target?.Columns.FirstOrDefault(c => c.Name == "Name") ?? target?.Columns.FirstOrDefault(c => c.Type == "TEXT" && !c.Name.EndsWith("Id"));
            if (target != null && key != null && label != null)
            {
                join = $"LEFT JOIN {target.Name} ON {main.Name}.{key.Name} = {target.Name}.Id";
                groupLabel = $"COALESCE({target.Name}.{label.Name}, '(no {groupWord})')";
            }
            else if (groupWord is "month" or "year" && dateColumn != null)
            {
                groupLabel = $"strftime('{(groupWord == "month" ? "%Y-%m" : "%Y")}', {main.Name}.{dateColumn.Name})";
            }
            else if (main.Columns.FirstOrDefault(c => !c.Name.EndsWith("Id") && NameWords(c.Name).Any(n => SameStem(groupWord, n))) is { } column)
            {
                groupLabel = $"{main.Name}.{column.Name}";
            }
        }

        var sql = new List<string>();
        if (groupLabel != null)
        {
            aggregate ??= amountColumn != null ? $"SUM({main.Name}.{amountColumn.Name}) AS TotalAmount" : "COUNT(*) AS Count";
            sql.Add($"SELECT {groupLabel} AS {groupName}, {aggregate}");
        }
        else if (aggregate != null)
        {
            sql.Add($"SELECT {aggregate}");
        }
        else
        {
            var shown = main.Columns.Where(c => c.Name != "Id" && !c.Name.EndsWith("Id") && c.Type != "BLOB").Select(c => $"{main.Name}.{c.Name}");
            sql.Add($"SELECT {string.Join(", ", shown)}");
        }
        sql.Add($"FROM {main.Name}");
        if (join != null) sql.Add(join);
        if (conditions.Count > 0) sql.Add("WHERE " + string.Join(" AND ", conditions));
        if (groupLabel != null)
        {
            sql.Add($"GROUP BY {groupLabel}");
            sql.Add($"ORDER BY ABS({aggregate![..aggregate!.LastIndexOf(" AS ", StringComparison.Ordinal)]}) DESC");
        }
        else if (aggregate == null && dateColumn != null)
        {
            sql.Add($"ORDER BY {main.Name}.{dateColumn.Name} DESC");
        }
        sql.Add($"LIMIT {limit}");
        return string.Join("\n", sql);
    }

    // "BillReminders" -> bill, reminders; "PayeeDisplayName" -> payee, display, name.
    private static List<string> NameWords(string name) =>
        Regex.Matches(name, "[A-Z]+(?![a-z])|[A-Z]?[a-z0-9]+").Select(m => m.Value.ToLowerInvariant()).ToList();

    // Equal, one a prefix of the other (4+ letters), or a shared stem missing at most the shorter
    // word's last letter: "category" and "categories", "invoice" and "invoices".
    private static bool SameStem(string a, string b)
    {
        if (a == b) return true;
        if (Math.Min(a.Length, b.Length) >= 4 && (a.StartsWith(b) || b.StartsWith(a))) return true;
        var common = 0;
        while (common < a.Length && common < b.Length && a[common] == b[common]) common++;
        return common >= 5 && common >= Math.Min(a.Length, b.Length) - 1;
    }
}
