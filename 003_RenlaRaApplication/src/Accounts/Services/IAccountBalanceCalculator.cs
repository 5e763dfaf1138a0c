/*
 * Result records for account balance queries: one for the current balance, and one for a balance
 * as of a given date.
 */
namespace RenlaRa.Application.Accounts.Services;

public record AccountBalanceResult(
    Guid AccountId,
    string Name,
    decimal OpeningBalance,
    decimal TransactionSum,
    decimal CalculatedBalance,
    int TransactionCount);

public record AccountBalanceAsOfDateResult(
    Guid AccountId,
    string Name,
    string AccountType,
    string FinancialClass,
    decimal OpeningBalance,
    decimal TransactionSumAsOfDate,
    decimal BalanceAsOfDate);
