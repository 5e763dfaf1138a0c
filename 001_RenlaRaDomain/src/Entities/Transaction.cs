namespace RenlaRa.Domain.Entities;

/// <summary>
/// A flat bank-feed transaction row as the rule-based tagging engine reads and marks it: ISO date
/// text, merchant and description, signed amount, a category tier (0 untouched, 1 protected, 2 and
/// up classified) and an appended audit tag trail.
/// </summary>
public class Transaction
{
    public string Date { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? Merchant { get; set; }
    public decimal Amount { get; set; }
    public bool IsTransfer { get; set; }
    public int Category { get; set; }
    public string? Tags { get; set; }
}
