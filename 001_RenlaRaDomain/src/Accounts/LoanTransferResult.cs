using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Accounts;

// ---------------------------------------------------------------------
// Loan Payment & Transfer Models
// ---------------------------------------------------------------------

/// <summary>
/// Result object for loan payment/transfer operations.
/// </summary>
public record LoanTransferResult(
    bool IsLoanPayment,                              // targetAccount is a loan account
    TransactionId? PaymentTransactionId = null,      // Principal payment
    TransactionId? InterestTransactionId = null,     // Interest expense
    TransactionId? EscrowTransactionId = null        // Escrow/taxes/insurance (optional)
);
