// Stand-in for the Hazzik.Qif package, written from RenlaRa's callers.

namespace Hazzik.Qif.Transactions;

/// <summary>One register entry of a bank, cash, credit card, asset or liability section.</summary>
public class BasicTransaction
{
    /// <summary>D line; default when the entry has no date or the date cannot be read.</summary>
    public DateTime Date { get; set; }

    /// <summary>T line (U when T is absent).</summary>
    public decimal Amount { get; set; }

    /// <summary>C line: blank, "*" or "c" (cleared), "X" or "R" (reconciled).</summary>
    public string? ClearedStatus { get; set; }

    /// <summary>N line: check or reference number.</summary>
    public string? Number { get; set; }

    /// <summary>P line.</summary>
    public string? Payee { get; set; }

    /// <summary>M line.</summary>
    public string? Memo { get; set; }

    /// <summary>A lines, one per address line.</summary>
    public List<string> Address { get; } = new();

    /// <summary>L line: category, or [Account] for a transfer; a class follows after '/'.</summary>
    public string? Category { get; set; }

    /// <summary>S/E/$/% groups, in file order.</summary>
    public List<SplitTransaction> Splits { get; } = new();
}

/// <summary>One split of an entry.</summary>
public class SplitTransaction
{
    /// <summary>S line.</summary>
    public string? Category { get; set; }

    /// <summary>E line.</summary>
    public string? Memo { get; set; }

    /// <summary>$ line.</summary>
    public decimal Amount { get; set; }

    /// <summary>% line, when the split is given as a share of the whole.</summary>
    public decimal? Percentage { get; set; }
}
