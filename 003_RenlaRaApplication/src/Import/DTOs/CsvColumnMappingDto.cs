namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Defines column mappings for CSV import.
/// Indicates which columns contain which data fields.
/// </summary>
public record CsvColumnMappingDto
{
    /// <summary>Zero-based column index for date (required).</summary>
    public int DateColumn { get; init; }
    
    /// <summary>Zero-based column index for amount/value (required).</summary>
    public int AmountColumn { get; init; }
    
    /// <summary>Zero-based column index for payee/description (required).</summary>
    public int PayeeColumn { get; init; }
    
    /// <summary>Zero-based column index for memo (optional).</summary>
    public int? MemoColumn { get; init; }
    
    /// <summary>Zero-based column index for check/transaction number (optional).</summary>
    public int? CheckNumberColumn { get; init; }
    
    /// <summary>Whether the CSV has a header row to skip.</summary>
    public bool HasHeaderRow { get; init; } = true;
    
    /// <summary>Whether debit amounts are read from a separate column (see <see cref="DebitColumn"/>).</summary>
    public bool SeparateDebitCredit { get; init; }
    
    /// <summary>For separate debit/credit mode: zero-based column index for debit amounts.</summary>
    public int? DebitColumn { get; init; }
    
    /// <summary>Zero-based column index for category (e.g. Personal Capital).</summary>
    public int? CategoryColumn { get; init; }

    /// <summary>Zero-based column index for tags (e.g. Rocket Money).</summary>
    public int? TagsColumn { get; init; }

    /// <summary>Zero-based column index for the business/tax "type" (e.g. Earthly Affairs).</summary>
    public int? BusinessTypeColumn { get; init; }

    /// <summary>Zero-based column index for the business/tax "portion" (e.g. Earthly Affairs).</summary>
    public int? BusinessPortionColumn { get; init; }
}
