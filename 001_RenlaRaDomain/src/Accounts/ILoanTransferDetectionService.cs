using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Service for detecting and handling loan transfers (principal paydowns and disbursements)
/// </summary>
public interface ILoanTransferDetectionService
{
    /// <summary>
    /// When a transaction lands in a loan account, determines if it is a principal paydown.
    /// If detected and matched, creates the companion loan-side transaction and updates the loan balance.
    /// </summary>
    Task<LoanTransferResult> HandleIfLoanTransferAsync(
        TransactionId sourceTransactionId,
        AccountId sourceAccountId,
        AccountId targetAccountId,
        decimal amount,
        DateOnly date,
        string payee,
        CancellationToken ct = default);
}
