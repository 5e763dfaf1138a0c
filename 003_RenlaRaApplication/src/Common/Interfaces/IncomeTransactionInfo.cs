/*
 * Carries one income transaction's date, amount and payee, plus an optional category id and name.
 */
namespace RenlaRa.Application.Common.Interfaces;

public record IncomeTransactionInfo(
    DateOnly Date,
    decimal Amount,
    string PayeeName,
    Guid? CategoryId,
    string? CategoryName
);
