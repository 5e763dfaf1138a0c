// Statement-extractor prompts for the AI stand-in, written from the prompts of
// 008_RenlaRaInfrastructureAI/src/StatementExtraction/ParserGenerationService.cs and the replies it
// reads: the first read of balances, dates and amount format (JSON), the structure analysis (JSON),
// and the parser script (Python, def extract(pdf_bytes) over pdfplumber). Each answer is built from
// the statement text the prompt quotes between "---" lines: the layout read there (date form, how
// amounts carry their sign, a running-balance column, section headings, balance labels) decides what
// the written script looks for. No language model.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

partial class Program
{
    private const string RowDate = @"\d{1,2}/\d{1,2}(?:/\d{2,4})?";
    private const string RowAmount = @"\(?-?\$?\d[\d,]*\.\d{2}\)?-?(?:\s?CR)?";

    /// <summary>The reply to a statement-extractor prompt, or null when the prompt is not one.</summary>
    internal static string? AnswerStatementExtractor(string system, string user)
    {
        var script = system.Contains("def extract(pdf_bytes");
        var firstRead = system.Contains("before a parser is built");
        var structure = system.Contains("identify the structure of a bank statement");
        var quoted = Regex.Match(user, @"^---\n(.*?)\n---\s*$", RegexOptions.Singleline | RegexOptions.Multiline);
        // Any other prompt, or one with no statement text quoted between "---" lines, gets null
        // here, where a language model would answer whatever it is asked.
        if (!(script || firstRead || structure) || !quoted.Success) return null;
        // The reply comes only from the regular expressions in Read, not from reading the
        // statement as a whole. Rows must start with a date and end with an amount. A layout those
        // patterns miss comes back with null balances, no sections and success false.
        var layout = StatementLayout.Read(quoted.Groups[1].Value);
        return script ? ParserScript(layout)
            : firstRead ? FirstRead(layout).ToJsonString(Relaxed)
            : Structure(layout).ToJsonString(Relaxed);
    }

    private static JsonObject FirstRead(StatementLayout s)
    {
        var questions = new JsonArray();
        if (s.HasBalanceColumn)
            questions.Add(new JsonObject
            {
                ["question_id"] = "q1",
                ["question_text"] = "Is the last number on each transaction line the running balance?",
                ["detected_value"] = "yes",
                ["question_type"] = "yes_no"
            });
        return new JsonObject
        {
            ["success"] = s.Rows > 0,
            ["opening_balance"] = s.Opening,
            ["closing_balance"] = s.Closing,
            ["start_date"] = s.Start,
            ["end_date"] = s.End,
            ["amount_format"] = s.SeparateColumns ? "separate_columns" : s.Signed ? "signed" : "all_positive",
            ["detected_sections"] = new JsonArray(s.Sections.Select(x => (JsonNode)x).ToArray()),
            ["date_format"] = s.DateHasYear ? "MM/DD/YYYY" : "MM/DD",
            ["has_separate_debit_credit"] = s.SeparateColumns,
            ["suggested_questions"] = questions
        };
    }

    private static JsonObject Structure(StatementLayout s)
    {
        var columns = new JsonArray("date", "description", "amount");
        if (s.HasBalanceColumn) columns.Add("balance");
        return new JsonObject
        {
            ["bank_name"] = s.Bank,
            ["account_type"] = s.AccountType,
            ["date_format"] = s.DateHasYear ? "MM/DD/YYYY" : "MM/DD",
            ["amount_format"] = s.Signed ? "single_column_signed" : s.Sections.Count > 0 ? "positive_by_section" : "single_column_positive",
            ["columns"] = columns,
            ["section_markers"] = new JsonObject { ["start"] = s.Header, ["end"] = s.ClosingLabel },
            ["balance_locations"] = new JsonObject { ["beginning"] = s.OpeningLabel, ["ending"] = s.ClosingLabel },
            ["special_notes"] = s.Signed ? "Amounts carry their sign as printed." : s.HasBalanceColumn
                ? "Amounts are printed positive; the running balance shows whether a row adds or takes away."
                : "Amounts are printed positive; the section heading above a row gives its sign."
        };
    }

    // The parser script for the layout read: rows are lines that start with a date and end with an
    // amount (and a running balance where the statement prints one); the sign comes from the printed
    // amount, else from the running balance, else from the section the row stands in.
    private static string ParserScript(StatementLayout s)
    {
        // The written script is one fixed template. Only the sign rule, the labels, the section
        // lists and the bank name change with the statement, so any layout outside these cases
        // gets the same generic parser.
        var sign = s.Signed ? "printed"
            : s.HasBalanceColumn ? "balance"
            : s.Sections.Count > 0 ? "section" : "printed";
        var py = new StringBuilder();
        py.AppendLine($"# Parser for {Py(s.Bank)} statements: dates {(s.DateHasYear ? "MM/DD/YYYY" : "MM/DD")}, sign {sign}{(s.HasBalanceColumn ? ", running balance column" : "")}.");
        py.AppendLine("def extract(pdf_bytes):");
        py.AppendLine("    amount_re = r'" + RowAmount + "'");
        py.AppendLine("    date_re = r'" + RowDate + "'");
        py.AppendLine("    row_re = re.compile(r'^(' + date_re + r')\\s+(.+?)\\s+(' + amount_re + r')(?:\\s+(' + amount_re + r'))?\\s*$')");
        py.AppendLine("    def money(text):");
        py.AppendLine("        text = text.strip()");
        py.AppendLine("        negative = text.startswith('(') or text.endswith('-') or text.endswith('CR') or text.lstrip('($').startswith('-')");
        py.AppendLine("        value = decimal.Decimal(re.sub(r'[^0-9.]', '', text))");
        py.AppendLine("        return -value if negative else value");
        py.AppendLine("    def day(text, year):");
        py.AppendLine("        parts = [int(p) for p in text.split('/')]");
        py.AppendLine("        if len(parts) == 2:");
        py.AppendLine("            return datetime.date(year, parts[0], parts[1])");
        py.AppendLine("        return datetime.date(parts[2] + 2000 if parts[2] < 100 else parts[2], parts[0], parts[1])");
        py.AppendLine("    try:");
        py.AppendLine("        lines = []");
        py.AppendLine("        with pdfplumber.open(io.BytesIO(pdf_bytes)) as pdf:");
        py.AppendLine("            for page in pdf.pages:");
        py.AppendLine("                text = page.extract_text()");
        py.AppendLine("                if not text:");
        py.AppendLine("                    continue");
        py.AppendLine("                lines.extend(line.strip() for line in text.split('\\n'))");
        py.AppendLine("        text = '\\n'.join(lines)");
        py.AppendLine($"        meta = StatementMetadata(bank_name={Py(s.Bank)}, account_type={Py(s.AccountType)})");
        if (s.OpeningLabel is not null)
        {
            py.AppendLine($"        found = re.search(re.escape({Py(s.OpeningLabel)}) + r'\\s*:?\\s*(' + amount_re + r')', text)");
            py.AppendLine("        if found:");
            py.AppendLine("            meta.beginning_balance = money(found.group(1))");
        }
        if (s.ClosingLabel is not null)
        {
            py.AppendLine($"        found = re.search(re.escape({Py(s.ClosingLabel)}) + r'\\s*:?\\s*(' + amount_re + r')', text)");
            py.AppendLine("        if found:");
            py.AppendLine("            meta.ending_balance = money(found.group(1))");
        }
        py.AppendLine("        period = re.search(r'(\\d{1,2}/\\d{1,2}/\\d{2,4})\\s*(?:-|to|through)\\s*(\\d{1,2}/\\d{1,2}/\\d{2,4})', text)");
        py.AppendLine("        if period:");
        py.AppendLine("            meta.statement_start_date = day(period.group(1), 0)");
        py.AppendLine("            meta.statement_end_date = day(period.group(2), 0)");
        py.AppendLine("        year = meta.statement_end_date.year if meta.statement_end_date else datetime.date.today().year");
        if (sign == "section")
        {
            var outgoing = s.Sections.Where(IsOutgoingSection).Select(x => x.ToLowerInvariant()).ToList();
            var all = s.Sections.Select(x => x.ToLowerInvariant()).ToList();
            py.AppendLine($"        outgoing = [{string.Join(", ", outgoing.Select(Py))}]");
            py.AppendLine($"        sections = [{string.Join(", ", all.Select(Py))}]");
            py.AppendLine("        section_sign = 1");
        }
        py.AppendLine("        previous = meta.beginning_balance");
        py.AppendLine("        transactions = []");
        py.AppendLine("        for line in lines:");
        py.AppendLine("            if not line:");
        py.AppendLine("                continue");
        if (sign == "section")
        {
            py.AppendLine("            if line.lower() in sections:");
            py.AppendLine("                section_sign = -1 if line.lower() in outgoing else 1");
            py.AppendLine("                continue");
        }
        py.AppendLine("            row = row_re.match(line)");
        py.AppendLine("            if not row:");
        py.AppendLine("                continue");
        py.AppendLine("            description = row.group(2).strip()");
        py.AppendLine("            if 'balance' in description.lower():");
        py.AppendLine("                continue");
        py.AppendLine("            amount = money(row.group(3))");
        py.AppendLine("            balance = money(row.group(4)) if row.group(4) else None");
        if (sign == "balance")
        {
            py.AppendLine("            if balance is not None and previous is not None and balance < previous:");
            py.AppendLine("                amount = -abs(amount)");
        }
        else if (sign == "section")
        {
            py.AppendLine("            amount = abs(amount) * section_sign");
        }
        py.AppendLine("            if balance is not None:");
        py.AppendLine("                previous = balance");
        py.AppendLine("            transactions.append(ExtractedTransaction(date=day(row.group(1), year), description=description, amount=amount,");
        py.AppendLine("                balance=balance, transaction_type='credit' if amount > 0 else 'debit'))");
        // The script reports a fixed confidence of 0.9 whenever it finds at least one row, and 0.0
        // otherwise, rather than a figure drawn from the statement.
        py.AppendLine($"        return ExtractionResult(success=len(transactions) > 0, extractor_used={Py(s.Bank)}, confidence=0.9 if transactions else 0.0,");
        py.AppendLine("            metadata=meta, transactions=transactions)");
        py.AppendLine("    except Exception as e:");
        py.AppendLine($"        return ExtractionResult(success=False, extractor_used={Py(s.Bank)}, confidence=0.0, error_message=str(e))");
        return py.ToString();
    }

    private static bool IsOutgoingSection(string heading) =>
        Regex.IsMatch(heading, "withdrawal|debit|check|cheque|fee|payment|purchase|charge", RegexOptions.IgnoreCase);

    // A Python string literal.
    private static string Py(string? text) =>
        text is null ? "None" : "'" + text.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

    /// <summary>What the statement text shows of its layout.</summary>
    private sealed record StatementLayout
    {
        public string Bank { get; init; } = "";
        public string AccountType { get; init; } = "unknown";
        public int Rows { get; init; }
        public bool DateHasYear { get; init; }
        public bool Signed { get; init; }
        public bool HasBalanceColumn { get; init; }
        public bool SeparateColumns { get; init; }
        public string? Header { get; init; }
        public List<string> Sections { get; init; } = [];
        public string? OpeningLabel { get; init; }
        public string? ClosingLabel { get; init; }
        public decimal? Opening { get; init; }
        public decimal? Closing { get; init; }
        public string? Start { get; init; }
        public string? End { get; init; }

        public static StatementLayout Read(string text)
        {
            var lines = text.Replace("\r", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            var rowRe = new Regex($@"^(?<date>{RowDate})\s+(?<desc>.+?)\s+(?<amount>{RowAmount})(?:\s+(?<balance>{RowAmount}))?\s*$");
            var rows = lines.Select(l => rowRe.Match(l)).Where(m => m.Success && !m.Groups["desc"].Value.Contains("balance", StringComparison.OrdinalIgnoreCase)).ToList();
            var heading = string.Join(" ", lines.TakeWhile(l => !rowRe.IsMatch(l))).ToLowerInvariant();
            var opening = Regex.Match(text, $@"(?<label>(?:Beginning|Opening|Previous|Starting) Balance)\s*:?\s*(?<v>{RowAmount})", RegexOptions.IgnoreCase);
            var closing = Regex.Match(text, $@"(?<label>(?:Ending|Closing|New) Balance)\s*:?\s*(?<v>{RowAmount})", RegexOptions.IgnoreCase);
            var period = Regex.Match(text, $@"(?<from>\d{{1,2}}/\d{{1,2}}/\d{{2,4}})\s*(?:-|to|through)\s*(?<to>\d{{1,2}}/\d{{1,2}}/\d{{2,4}})");
            var header = lines.FirstOrDefault(l => Regex.IsMatch(l, @"\bdate\b", RegexOptions.IgnoreCase) && Regex.IsMatch(l, @"\bamount\b|\bdebit\b|\bcredit\b|\bwithdrawals?\b", RegexOptions.IgnoreCase));
            return new StatementLayout
            {
                Bank = lines.FirstOrDefault(l => !l.Any(char.IsDigit)) ?? "",
                AccountType = heading.Contains("credit card") ? "credit_card"
                    : heading.Contains("checking") || heading.Contains("chequing") ? "checking"
                    : heading.Contains("savings") ? "savings"
                    : heading.Contains("mortgage") || heading.Contains("loan") ? "loan" : "unknown",
                Rows = rows.Count,
                DateHasYear = rows.Count > 0 && rows[0].Groups["date"].Value.Count(c => c == '/') == 2,
                Signed = rows.Any(r => Regex.IsMatch(r.Groups["amount"].Value, @"[-(]|CR")),
                HasBalanceColumn = rows.Count > 0 && rows.Count(r => r.Groups["balance"].Success) * 2 > rows.Count,
                SeparateColumns = header is not null && Regex.IsMatch(header, @"\bdebits?\b", RegexOptions.IgnoreCase) && Regex.IsMatch(header, @"\bcredits?\b", RegexOptions.IgnoreCase),
                Header = header,
                Sections = lines.Where(l => l.Length < 40 && !l.Any(char.IsDigit) && Regex.IsMatch(l,
                    "^(?:deposits?|credits?|withdrawals?|debits?|checks?(?: paid)?|cheques?|fees?|payments?|purchases?|charges?)(?: and \\w+)?$", RegexOptions.IgnoreCase)).Distinct().ToList(),
                OpeningLabel = opening.Success ? opening.Groups["label"].Value : null,
                ClosingLabel = closing.Success ? closing.Groups["label"].Value : null,
                Opening = opening.Success ? ParseAmount(opening.Groups["v"].Value) : null,
                Closing = closing.Success ? ParseAmount(closing.Groups["v"].Value) : null,
                Start = period.Success ? period.Groups["from"].Value : null,
                End = period.Success ? period.Groups["to"].Value : null
            };
        }

        private static decimal ParseAmount(string printed)
        {
            var negative = printed.Contains('(') || printed.TrimEnd().EndsWith('-') || printed.Contains("CR") || printed.TrimStart('(', '$').StartsWith('-');
            var value = decimal.Parse(Regex.Replace(printed, @"[^\d.]", ""), CultureInfo.InvariantCulture);
            return negative ? -value : value;
        }
    }
}
