namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Represents a transaction to be registered from an imported statement.
/// This is a lightweight DTO for the extraction → registration pipeline.
/// </summary>
public record RegisterTransaction
{
    /// <summary>
    /// Unique identifier for this transaction (generated during extraction).
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Transaction date.
    /// </summary>
    public required DateOnly Date { get; init; }

    /// <summary>
    /// Transaction amount (positive = deposit, negative = withdrawal).
    /// </summary>
    public required decimal Amount { get; init; }

    /// <summary>
    /// Payee or description (may be cleaned up during OCR correction phase).
    /// </summary>
    public string Payee { get; init; } = string.Empty;

    /// <summary>
    /// Check or reference number, if present.
    /// </summary>
    public string? CheckNumber { get; init; }

    /// <summary>
    /// Whether this transaction is marked as cleared.
    /// </summary>
    public bool IsCleared { get; init; }

    /// <summary>
    /// Optional external ID for deduplication (e.g., from CSV or other import).
    /// </summary>
    public string? ImportId { get; init; }

    /// <summary>
    /// Factory method to create a transaction.
    /// </summary>
    public static RegisterTransaction Create(
        Guid id,
        DateOnly date,
        decimal amount,
        string payee,
        string? checkNumber = null,
        bool isCleared = false,
        string? importId = null)
    {
        // Builds the record with an object initializer, so the required members Id, Date and
        // Amount must all be set here. Null is never replaced: a null payee stays null despite the
        // empty-string default, and a null check or import number stays null.
        return new RegisterTransaction
        {
            Id = id,
            Date = date,
            Amount = amount,
            Payee = payee,
            CheckNumber = checkNumber,
            IsCleared = isCleared,
            ImportId = importId
        };
    }
}
