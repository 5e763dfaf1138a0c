namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>
/// One line read from a bank statement, ready to be matched against the register.
/// Amount is signed: negative for money going out, positive for money coming in.
/// </summary>
public record ParsedStatementTransaction
{
    /// <summary>Zero-based position of the line in the parsed statement.</summary>
    public int Index { get; init; }
    public DateOnly Date { get; init; }
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    /// <summary>"debit" or "credit".</summary>
    public string Type { get; init; } = string.Empty;
    /// <summary>The source text of the line; null for lines built rather than read.</summary>
    public string? RawLine { get; init; }
    public string? CheckImageBase64 { get; init; }
    public string? OcrPayee { get; init; }
    public bool IsInstallment { get; init; }
}
