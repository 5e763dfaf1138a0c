using RenlaRa.Application.Common;

namespace RenlaRa.Application.Transactions.Commands.AcceptTransactions;

/// <summary>
/// Command to accept (mark as managed) multiple pending transactions.
/// </summary>
public record AcceptTransactionsCommand(
    IReadOnlyList<Guid> TransactionIds) : ICommand<AcceptTransactionsResult>;

/// <summary>
/// Result of accepting transactions.
/// </summary>
public record AcceptTransactionsResult(
    int AcceptedCount,
    int SkippedCount,
    IReadOnlyList<string> Errors);
