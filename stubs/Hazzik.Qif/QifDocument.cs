// Stand-in for the Hazzik.Qif package, written from RenlaRa's callers. Reads and writes the QIF
// format: "!Type:" headers open a section, each entry is a run of lines whose first character says
// what the line holds, and "^" ends the entry.

using System.Globalization;
using System.Text;
using Hazzik.Qif.Transactions;

namespace Hazzik.Qif;

/// <summary>The register sections of one QIF file.</summary>
public class QifDocument
{
    public List<BasicTransaction> BankTransactions { get; } = new();
    public List<BasicTransaction> CashTransactions { get; } = new();
    public List<BasicTransaction> CreditCardTransactions { get; } = new();
    public List<BasicTransaction> AssetTransactions { get; } = new();
    public List<BasicTransaction> LiabilityTransactions { get; } = new();

    private const string BankHeader = "!Type:Bank";
    private const string CashHeader = "!Type:Cash";
    private const string CreditCardHeader = "!Type:CCard";
    private const string AssetHeader = "!Type:Oth A";
    private const string LiabilityHeader = "!Type:Oth L";

    /// <summary>
    /// Reads a whole QIF file. Entries under headers other than the five registers (!Account,
    /// !Type:Invst, !Type:Cat, !Type:Class, !Type:Memorized, ...) are read past; !Option and !Clear
    /// lines are ignored. A bad amount throws FormatException naming the line; a date that cannot
    /// be read leaves Date at its default.
    /// </summary>
    public static QifDocument Load(TextReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);
        var document = new QifDocument();
        List<BasicTransaction>? target = null;
        var current = new List<(char Code, string Value, int LineNumber)>();
        var lineNumber = 0;

        void Flush()
        {
            if (current.Count > 0 && target != null)
                target.Add(ReadEntry(current));
            current.Clear();
        }

        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            lineNumber++;
            var trimmed = line.TrimEnd();
            if (trimmed.Length == 0) continue;

            if (trimmed[0] == '!')
            {
                // A header ends any entry left without its "^".
                Flush();
                if (trimmed.StartsWith("!Option:", StringComparison.OrdinalIgnoreCase)
                    || trimmed.StartsWith("!Clear:", StringComparison.OrdinalIgnoreCase))
                    continue;
                target = document.SectionFor(trimmed);
                continue;
            }

            if (trimmed[0] == '^')
            {
                Flush();
                continue;
            }

            current.Add((trimmed[0], trimmed[1..], lineNumber));
        }
        Flush();
        return document;
    }

    /// <summary>Writes every non-empty register as its own "!Type:" section.</summary>
    public void Save(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);
        WriteSection(writer, BankHeader, BankTransactions);
        WriteSection(writer, CashHeader, CashTransactions);
        WriteSection(writer, CreditCardHeader, CreditCardTransactions);
        WriteSection(writer, AssetHeader, AssetTransactions);
        WriteSection(writer, LiabilityHeader, LiabilityTransactions);
        writer.Flush();
    }

    private List<BasicTransaction>? SectionFor(string header)
    {
        // Headers are matched without case and with runs of spaces folded, so "!type:oth  a" is
        // the asset register too.
        var normalized = string.Join(' ', header.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        if (normalized.Equals(BankHeader, StringComparison.OrdinalIgnoreCase)) return BankTransactions;
        if (normalized.Equals(CashHeader, StringComparison.OrdinalIgnoreCase)) return CashTransactions;
        if (normalized.Equals(CreditCardHeader, StringComparison.OrdinalIgnoreCase)) return CreditCardTransactions;
        if (normalized.Equals(AssetHeader, StringComparison.OrdinalIgnoreCase)) return AssetTransactions;
        if (normalized.Equals(LiabilityHeader, StringComparison.OrdinalIgnoreCase)) return LiabilityTransactions;
        return null;
    }

    private static BasicTransaction ReadEntry(List<(char Code, string Value, int LineNumber)> lines)
    {
        var tx = new BasicTransaction();
        decimal? total = null, totalU = null;
        SplitTransaction? split = null;

        SplitTransaction CurrentSplit()
        {
            if (split == null)
            {
                split = new SplitTransaction();
                tx.Splits.Add(split);
            }
            return split;
        }

        foreach (var (code, raw, lineNumber) in lines)
        {
            var value = raw.Trim();
            switch (char.ToUpperInvariant(code))
            {
                case 'D':
                    tx.Date = ParseDate(value) ?? default;
                    break;
                case 'T':
                    total = ParseAmount(value, lineNumber);
                    break;
                case 'U':
                    totalU = ParseAmount(value, lineNumber);
                    break;
                case 'C':
                    tx.ClearedStatus = value;
                    break;
                case 'N':
                    tx.Number = value;
                    break;
                case 'P':
                    tx.Payee = value;
                    break;
                case 'M':
                    tx.Memo = value;
                    break;
                case 'A':
                    tx.Address.Add(value);
                    break;
                case 'L':
                    tx.Category = value;
                    break;
                case 'S':
                    // Each S line opens a new split.
                    split = new SplitTransaction { Category = value };
                    tx.Splits.Add(split);
                    break;
                case 'E':
                    if (split?.Memo != null) split = null; // an E after a finished split starts the next one
                    CurrentSplit().Memo = value;
                    break;
                case '$':
                    CurrentSplit().Amount = ParseAmount(value, lineNumber);
                    split = null; // the amount closes the split
                    break;
                case '%':
                    var percent = value.TrimEnd('%');
                    if (decimal.TryParse(percent, NumberStyles.Number, CultureInfo.InvariantCulture, out var p))
                        (tx.Splits.Count > 0 ? tx.Splits[^1] : CurrentSplit()).Percentage = p;
                    break;
                // Other codes (F reimbursable flag, investment fields, ...) carry nothing this model keeps.
            }
        }

        tx.Amount = total ?? totalU ?? 0m;
        return tx;
    }

    /// <summary>
    /// Reads the date forms QIF writers use: M/D/YY, M/D/YYYY, M/D'YY (Quicken's mark for years
    /// from 2000), M-D-YYYY, D.M.YYYY and YYYY-MM-DD. Spaces inside ("1/ 5/98") are ignored. When
    /// the first part cannot be a month but the second can, day and month are taken as swapped.
    /// </summary>
    internal static DateTime? ParseDate(string value)
    {
        var text = value.Replace(" ", string.Empty);
        if (text.Length == 0) return null;

        bool apostrophe = text.Contains('\'');
        bool dayFirst = text.Contains('.');
        var parts = text.Split(new[] { '/', '-', '.', '\'' }, StringSplitOptions.None);
        if (parts.Length != 3 || parts.Any(p => p.Length == 0 || !p.All(char.IsAsciiDigit)))
            return null;

        int a = int.Parse(parts[0], CultureInfo.InvariantCulture);
        int b = int.Parse(parts[1], CultureInfo.InvariantCulture);
        int c = int.Parse(parts[2], CultureInfo.InvariantCulture);

        int year, month, day;
        if (parts[0].Length == 4)
        {
            (year, month, day) = (a, b, c);
        }
        else
        {
            (month, day) = dayFirst ? (b, a) : (a, b);
            if (month > 12 && day <= 12) (month, day) = (day, month);
            year = c;
            if (parts[2].Length <= 2)
                year += apostrophe ? 2000 : year < 50 ? 2000 : 1900;
        }

        if (month is < 1 or > 12 || year is < 1 or > 9999 || day < 1 || day > DateTime.DaysInMonth(year, month))
            return null;
        return new DateTime(year, month, day);
    }

    /// <summary>
    /// Reads an amount, dropping currency signs, spaces and thousands separators. When both '.' and
    /// ',' occur, the later one is the decimal mark; a lone ',' followed by one or two digits is one
    /// too ("12,50").
    /// </summary>
    internal static decimal ParseAmount(string value, int lineNumber)
    {
        var sb = new StringBuilder(value.Length);
        foreach (var ch in value)
        {
            if (char.IsAsciiDigit(ch) || ch is '-' or '+' or '.' or ',')
                sb.Append(ch);
        }
        var text = sb.ToString();

        int lastDot = text.LastIndexOf('.'), lastComma = text.LastIndexOf(',');
        if (lastDot >= 0 && lastComma >= 0)
        {
            text = lastComma > lastDot
                ? text.Replace(".", string.Empty).Replace(',', '.')
                : text.Replace(",", string.Empty);
        }
        else if (lastComma >= 0)
        {
            var digitsAfter = text.Length - lastComma - 1;
            text = text.IndexOf(',') == lastComma && digitsAfter is 1 or 2
                ? text.Replace(',', '.')
                : text.Replace(",", string.Empty);
        }

        if (!decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out var amount))
            throw new FormatException($"Invalid amount '{value}' at line {lineNumber}");
        return amount;
    }

    private static void WriteSection(TextWriter writer, string header, List<BasicTransaction> entries)
    {
        if (entries.Count == 0) return;
        writer.WriteLine(header);
        foreach (var tx in entries)
        {
            if (tx.Date != default)
                writer.WriteLine("D" + tx.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            writer.WriteLine("T" + FormatAmount(tx.Amount));
            WriteIfSet(writer, 'C', tx.ClearedStatus);
            WriteIfSet(writer, 'N', tx.Number);
            WriteIfSet(writer, 'P', tx.Payee);
            WriteIfSet(writer, 'M', tx.Memo);
            foreach (var address in tx.Address)
                writer.WriteLine("A" + address);
            WriteIfSet(writer, 'L', tx.Category);
            foreach (var split in tx.Splits)
            {
                writer.WriteLine("S" + split.Category);
                WriteIfSet(writer, 'E', split.Memo);
                if (split.Percentage.HasValue)
                    writer.WriteLine("%" + split.Percentage.Value.ToString(CultureInfo.InvariantCulture) + "%");
                writer.WriteLine("$" + FormatAmount(split.Amount));
            }
            writer.WriteLine("^");
        }
    }

    private static void WriteIfSet(TextWriter writer, char code, string? value)
    {
        if (!string.IsNullOrEmpty(value))
            writer.WriteLine(code + value);
    }

    private static string FormatAmount(decimal amount) =>
        amount.ToString("0.00", CultureInfo.InvariantCulture);
}
