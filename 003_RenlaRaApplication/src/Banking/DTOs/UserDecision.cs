namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// The user's choice for a flagged transaction in the smart-categorization conversation.
/// </summary>
public record UserDecision
{
    /// <summary>
    /// Identifies the flagged transaction this choice applies to; a batch holds one decision per
    /// transaction.
    /// </summary>
    public Guid TransactionId { get; init; }
    /// <summary>
    /// Null together with UseAI or Skip set means no category is applied here; the flags say where
    /// the transaction goes instead.
    /// </summary>
    public Guid? SelectedCategoryId { get; init; }    // null → user skipped / deferred
    public string? SelectedCategoryPath { get; init; } // e.g. "Expenses > Coffee" for display/audit
    /// <summary>
    /// Only meaningful when a category is selected, since the saved rule maps a payee pattern to
    /// that category.
    /// </summary>
    public bool RememberChoice { get; init; }          // save a PayeeCategoryRule for this
    /// <summary>
    /// Null or empty while RememberChoice is true leaves nothing to match later transactions
    /// against.
    /// </summary>
    public string? PayeePattern { get; init; }         // normalized pattern to save (if RememberChoice)
    public string? PayeeName { get; init; }            // original payee name for the pattern
    /// <summary>
    /// UseAI and Skip are separate flags, so nothing in this record stops both being true.
    /// </summary>
    public bool UseAI { get; init; }                   // user explicitly wants AI categorization
    public bool Skip { get; init; }                    // user explicitly wants to skip

    /// <summary>Optional business/company tag for this transaction.</summary>
    public string? BusinessType { get; init; }

    /// <summary>How the category was determined.</summary>
    public string? CategoryMethod { get; init; }

    /// <summary>Confidence score from the categorization engine.</summary>
    public decimal? CategoryConfidence { get; init; }

    /// <summary>
    /// Whether the user explicitly flagged this transaction as a transfer.
    /// </summary>
    public bool IsTransfer { get; init; }

    /// <summary>
    /// The destination account for a transfer. May be null even
    /// when <see cref="IsTransfer"/> is true.
    /// </summary>
    public Guid? TransferAccountId { get; init; }

    /// <summary>
    /// When set, this transaction is a transfer leg the user matched manually
    /// against another existing transaction.
    /// </summary>
    public Guid? TransferMatchTransactionId { get; init; }
}
