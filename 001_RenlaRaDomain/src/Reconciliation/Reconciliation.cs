/*
 * Models one account's bank reconciliation session as a versioned aggregate. Start validates the
 * inputs and creates a session in the InProgress state. While the session is in progress, callers
 * can add or remove cleared transaction ids and change its balances. Complete or Cancel ends the
 * session, and Undo moves a completed session to Undone. Each change that takes effect calls
 * IncrementVersion. TransactionCount is reset from the private id list after each add or remove,
 * so it always equals the list's size.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Domain.Reconciliation;

/// <summary>
/// Represents a bank reconciliation session.
/// </summary>
public class Reconciliation : AggregateRoot<ReconciliationId>
{
    public AccountId AccountId { get; private set; } = null!;
    public DateOnly StatementDate { get; private set; }
    public Money StatementBalance { get; private set; } = null!;
    public Money OpeningBalance { get; private set; } = null!;
    public DateTime StartedAt { get; private set; }
    public DateTime? CompletedAt { get; private set; }
    public ReconciliationStatus Status { get; private set; }
    /// <summary>
    /// Returns a read-only wrapper over the private list, so callers can only change the ids
    /// through AddReconciledTransaction and RemoveReconciledTransaction.
    /// </summary>
    public IReadOnlyList<Guid> ReconciledTransactionIds => _reconciledTransactionIds.AsReadOnly();
    public int TransactionCount { get; private set; }
    public int AdjustmentCount { get; private set; }
    public string? Notes { get; private set; }

    /// <summary>
    /// Optional reference to the parsed bank statement used in this session.
    /// </summary>
    public StatementId? StatementId { get; private set; }

    /// <summary>
    /// Holds each transaction id at most once, because AddReconciledTransaction checks Contains
    /// before adding.
    /// </summary>
    private readonly List<Guid> _reconciledTransactionIds = new();

    // Parameterless constructor for EF Core
    private Reconciliation() { }

    /// <summary>
    /// Reached only through Start, so the guards there run first; it assigns a fresh id, stamps
    /// StartedAt in UTC and opens the session as InProgress.
    /// </summary>
    private Reconciliation(
        AccountId accountId,
        DateOnly statementDate,
        Money statementBalance,
        Money openingBalance)
    {
        Id = ReconciliationId.New();
        AccountId = accountId;
        StatementDate = statementDate;
        StatementBalance = statementBalance;
        OpeningBalance = openingBalance;
        StartedAt = DateTime.UtcNow;
        Status = ReconciliationStatus.InProgress;
    }

    /// <summary>
    /// Starts a new reconciliation session.
    /// </summary>
    public static Reconciliation Start(
        AccountId accountId,
        DateOnly statementDate,
        Money statementBalance,
        Money openingBalance)
    {
        Guard.NotNull(accountId);
        Guard.NotNull(statementBalance);
        Guard.NotNull(openingBalance);
        // The date is compared with the local DateTime.Today, so a statement dated today is
        // accepted and one dated tomorrow throws.
        Guard.Require(statementDate <= DateOnly.FromDateTime(DateTime.Today),
            "Statement date cannot be in the future.");

        return new Reconciliation(accountId, statementDate, statementBalance, openingBalance);
    }

    public void AddReconciledTransaction(Guid transactionId)
    {
        Guard.Require(Status == ReconciliationStatus.InProgress,
            "Cannot add transactions to a completed reconciliation.");

        // Adding an id that is already present does nothing and does not bump the version, so
        // repeated calls are harmless.
        if (!_reconciledTransactionIds.Contains(transactionId))
        {
            _reconciledTransactionIds.Add(transactionId);
            // The count is read back from the list rather than incremented, which keeps it equal
            // to the list's size.
            TransactionCount = _reconciledTransactionIds.Count;
            IncrementVersion();
        }
    }
    public void RemoveReconciledTransaction(Guid transactionId)
    {
        Guard.Require(Status == ReconciliationStatus.InProgress,
            "Cannot remove transactions from a completed reconciliation.");

        // List.Remove returns false for an id that is not present, so an unknown id leaves the
        // count and version unchanged.
        if (_reconciledTransactionIds.Remove(transactionId))
        {
            TransactionCount = _reconciledTransactionIds.Count;
            IncrementVersion();
        }
    }
    public void IncrementAdjustmentCount()
    {
        AdjustmentCount++;
        IncrementVersion();
    }
    /// <summary>
    /// Both Complete and Cancel require InProgress, and Undo requires Completed, so no method in
    /// this class moves a session out of Cancelled or Undone.
    /// </summary>
    public void Complete()
    {
        Guard.Require(Status == ReconciliationStatus.InProgress,
            "Only in-progress reconciliations can be completed.");

        Status = ReconciliationStatus.Completed;
        CompletedAt = DateTime.UtcNow;
        IncrementVersion();
    }

    public void Cancel()
    {
        Guard.Require(Status == ReconciliationStatus.InProgress,
            "Only in-progress reconciliations can be cancelled.");

        Status = ReconciliationStatus.Cancelled;
        IncrementVersion();
    }

    public void Undo()
    {
        Guard.Require(Status == ReconciliationStatus.Completed,
            "Only completed reconciliations can be undone.");

        Status = ReconciliationStatus.Undone;
        IncrementVersion();
    }

    public void SetNotes(string? notes)
    {
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Updates opening and statement balances (in-progress reconciliations only).
    /// </summary>
    public void UpdateBalances(Money statementBalance, Money openingBalance, DateOnly? statementDate = null)
    {
        Guard.NotNull(statementBalance);
        Guard.NotNull(openingBalance);
        Guard.Require(Status == ReconciliationStatus.InProgress,
            "Cannot update balances on a completed reconciliation.");

        StatementBalance = statementBalance;
        OpeningBalance = openingBalance;

        // A null statementDate keeps the existing date, so callers can change only the two
        // balances.
        if (statementDate.HasValue)
            StatementDate = statementDate.Value;

        IncrementVersion();
    }
    /// <summary>
    /// Attaches a parsed bank statement to this reconciliation session.
    /// Only one statement can be attached at a time.
    /// </summary>
    public void AttachStatement(StatementId statementId)
    {
        Guard.NotNull(statementId);
        // Assigning the id replaces any statement that was already attached.
        StatementId = statementId;
        IncrementVersion();
    }

    /// <summary>
    /// Removes the attached statement.
    /// </summary>
    public void RemoveStatement()
    {
        // The version is bumped even when no statement was attached.
        StatementId = null;
        IncrementVersion();
    }
}
