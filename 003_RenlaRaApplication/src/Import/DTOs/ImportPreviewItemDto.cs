/*
 * Immutable record carrying one parsed import row for preview: its date, amount and text fields,
 * plus duplicate-match, saved-resolution, suggestion, transfer and categorization data. Properties
 * are init-only, so values are set at construction or copied with a with-expression.
 */
using System;

namespace RenlaRa.Application.Import.DTOs;

public record ImportPreviewItemDto
{
    public int RowNumber { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    public string? Payee { get; init; }
    public string? Memo { get; init; }
    public string? CheckNumber { get; init; }
    public bool IsDuplicate { get; init; }
    public string? DuplicateReason { get; init; }
    /// <summary>
    /// Nullable, so a row with no matched transaction id can be told apart from any real Guid.
    /// </summary>
    public Guid? MatchedTransactionId { get; init; }
    public bool HasSavedResolution { get; init; }
    public string? SavedResolutionType { get; init; }
    public string? SavedResolutionNote { get; init; }
    /// <summary>
    /// Defaults to true, so a row built without setting this counts as selected.
    /// </summary>
    public bool IsSelected { get; init; } = true;

    /// <summary>
    /// Import session/batch identifier.
    /// </summary>
    public string? ImportId { get; init; }

    // Merchant memory suggestions
    public Guid? SuggestedCategoryId { get; init; }
    public string? SuggestedCategoryName { get; init; }
    public string? SuggestedPayeeName { get; init; }
    public Guid? PayeeMasterId { get; init; }

    // Transfer tracking
    public bool IsTransfer { get; init; }
    public string? TransferAccountName { get; init; }
    public string? TransactionType { get; init; }

    // Categorization metadata
    public decimal CategorizationConfidence { get; init; }
    public string? CategorizationProvider { get; init; }
    public int CategorizationTier { get; init; }
    public string? CategorizationReasoning { get; init; }
    public bool IsNewCategorySuggestion { get; init; }
    public string? SuggestedParentCategoryName { get; init; }
}
