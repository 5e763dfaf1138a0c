namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>
/// Input for the matching engine: the statement lines and the register
/// transactions to be paired up.
/// </summary>
public record ReconciliationMatchingRequest
{
    /// <summary>
    /// Positions in this list are what ReconciliationMatchPair.StatementIndex points back to, so
    /// its order must stay fixed while results are used.
    /// </summary>
    public required IReadOnlyList<MatchingStatementTransaction> StatementTransactions { get; init; }
    public required IReadOnlyList<MatchingRegisterTransaction> RegisterTransactions { get; init; }

    /// <summary>True for credit-card / loan accounts. Defaults to
    /// false (a normal bank/cash account).</summary>
    public bool IsLoanAccount { get; init; } = false;
}

/// <summary>Output of the matching engine: the matched pairs.</summary>
public record ReconciliationMatchingResult
{
    public required IReadOnlyList<ReconciliationMatchPair> Matches { get; init; }
}

/// <summary>One matched pair produced by the matching engine.</summary>
public record ReconciliationMatchPair
{
    /// <summary>Zero-based index into the source <see cref="ReconciliationMatchingRequest.StatementTransactions"/>.</summary>
    public int StatementIndex { get; init; }
    /// <summary>
    /// Refers to an entry in RegisterTransactions by Id rather than by position.
    /// </summary>
    public Guid RegisterTransactionId { get; init; }
    /// <summary>
    /// Confidence on a percent scale for the proposed pair.
    /// </summary>
    public int ConfidencePercent { get; init; }

    /// <summary>Reasons why the pair was proposed.</summary>
    public List<string> MatchReasons { get; init; } = [];
}
