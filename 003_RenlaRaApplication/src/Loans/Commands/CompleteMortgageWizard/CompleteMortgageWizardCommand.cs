using RenlaRa.Application.Common;

namespace RenlaRa.Application.Loans.Commands.CompleteMortgageWizard;

/// <summary>
/// Optional prior-servicer payment recorded by the mortgage wizard.
/// Holds the servicer, the payment date, the total payment and its
/// principal, interest and escrow portions.
/// </summary>
public record PriorServicerPaymentData(
    string ServicerName,
    DateOnly PaymentDate,
    decimal FullPaymentAmount,
    decimal PrincipalOverpayment,
    decimal InterestAmount,
    decimal EscrowAmount);

/// <summary>
/// Command that completes the add-mortgage wizard in one request.
/// Carries the mortgage account (or an existing account via ExistingAccountId),
/// the loan details, the TILA closing costs, optional auto-reconcile data
/// (StatementDate + StatementUPB) and an optional prior-servicer payment.
/// </summary>
public record CompleteMortgageWizardCommand(
    // Account
    Guid? ExistingAccountId,
    string AccountName,
    string CurrencyCode,
    // Loan details
    decimal LoanAmount,
    decimal InterestRate,
    string InterestType,
    int TermMonths,
    decimal? MonthlyPayment,
    DateOnly ClosingDate,
    DateOnly? FirstPaymentDate,
    string? LenderName,
    string? LoanNumber,
    string? PropertyAddress,
    decimal? PurchasePrice,
    decimal? DownPayment,
    decimal? EscrowAmount,
    bool HasPmi,
    decimal? PmiAmount,
    decimal TotalFinancedAmount,
    // TILA closing costs
    IReadOnlyList<ClosingCostEntry> ClosingCosts,
    // Optional auto-reconcile
    bool HasStatement,
    DateOnly? StatementDate,
    decimal? StatementUPB,
    // Optional prior-servicer payment
    PriorServicerPaymentData? PriorServicerPayment = null) : ICommand<Guid>;
