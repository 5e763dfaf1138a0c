namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Represents a register transaction with the minimal fields needed by the loan reconciliation logic.
/// </summary>
public class LoanRegisterTransaction
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    public string? Payee { get; init; }
    public string? Memo { get; init; }
}

/// <summary>
/// Represents a parsed amortization payment breakdown.
/// </summary>
public class LoanPaymentBreakdownDto
{
    public DateOnly PaymentDate { get; init; }
    public decimal TotalPayment { get; init; }
    public decimal PrincipalPortion { get; init; }
    public decimal InterestPortion { get; init; }
    public decimal EscrowPortion { get; init; }
}

/// <summary>
/// Request for loan interest adjustment between amortization payments and register transactions.
/// </summary>
public class LoanInterestAdjustmentRequest
{
    public required List<LoanPaymentBreakdownDto> Breakdowns { get; init; }
    public required List<LoanRegisterTransaction> RegisterTransactions { get; init; }
}

/// <summary>
/// Result of loan interest adjustment with details of adjustments made.
/// </summary>
public class LoanInterestAdjustmentResult
{
    public bool AnyAdjusted { get; init; }
    public List<LoanAdjustmentDetail> Adjustments { get; init; } = new();
}

/// <summary>
/// One register amount changed by the interest adjustment, holding its amounts before and after.
/// </summary>
public class LoanAdjustmentDetail
{
    /// <summary>
    /// Old and new amounts are kept side by side so the change can be shown or checked.
    /// </summary>
    public decimal OldAmount { get; init; }
    public decimal NewAmount { get; init; }
    public LoanAdjustmentType AdjustmentType { get; init; }
    public string Summary { get; init; } = string.Empty;
}

/// <summary>
/// A transaction from a bank statement, indexed for loan matching.
/// </summary>
public class LoanStatementTransaction
{
    /// <summary>
    /// This index is the key that LoanMatchPair.StatementIndex points back to.
    /// </summary>
    public int Index { get; init; }
    public DateOnly Date { get; init; }
    public decimal Amount { get; init; }
    public string Description { get; init; } = string.Empty;
}

/// <summary>
/// Request for loan payment matching between statement transactions and register transactions.
/// </summary>
public class LoanPaymentMatchRequest
{
    public required List<LoanPaymentBreakdownDto> Breakdowns { get; init; }
    public required List<LoanStatementTransaction> StatementTransactions { get; init; }
    public required List<LoanRegisterTransaction> RegisterTransactions { get; init; }
}

/// <summary>
/// Result of loan matching with matched pairs.
/// </summary>
public class LoanMatchingResult
{
    public List<LoanMatchPair> MatchPairs { get; init; } = new();
}

/// <summary>
/// Links one statement line, by its Index, to one register transaction, by its Id.
/// </summary>
public class LoanMatchPair
{
    public int StatementIndex { get; init; }
    public Guid RegisterTransactionId { get; init; }
    /// <summary>
    /// Confidence has no fixed range here, so read it against whatever threshold the matcher uses.
    /// </summary>
    public int Confidence { get; init; }
    public LoanMatchType MatchType { get; init; }
    public List<string> Reasons { get; init; } = new();
}
