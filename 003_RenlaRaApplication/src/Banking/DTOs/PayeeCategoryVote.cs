/*
 * Positional record linking a category to a payee, transaction date and occurrence count.
 */
namespace RenlaRa.Application.Banking.DTOs;

public record PayeeCategoryVote(
    Guid CategoryId,
    string CategoryName,
    string PayeeName,
    DateOnly TransactionDate,
    int OccurrenceCount);
