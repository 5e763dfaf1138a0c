namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Type of loan transaction for categorization.
/// </summary>
public enum LoanMatchType
{
    /// <summary>
    /// Principal payment — credits to loan account, reduces balance.
    /// </summary>
    Payment,

    /// <summary>
    /// Interest charge — statement shows higher charge than register.
    /// Creates a change that increases loan balance (debt).
    /// </summary>
    InterestCharge,

    /// <summary>
    /// Escrow disbursement — extra charge for escrow/tax/insurance.
    /// May or may not affect loan balance.
    /// </summary>
    EscrowCharge
}

/// <summary>
/// Type of adjustment being made.
/// </summary>
public enum LoanAdjustmentType
{
    /// <summary>
    /// Standard interest adjustment.
    /// </summary>
    Interest,

    /// <summary>
    /// Escrow adjustment — extra charge for escrow disbursement.
    /// </summary>
    Escrow
}
