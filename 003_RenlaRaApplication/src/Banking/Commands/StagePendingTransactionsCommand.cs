using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Stages transactions downloaded for one linked bank account as Downloaded transactions of its
/// internal account. BankReportedBalance, when given, is recorded on the linked account.
/// </summary>
public record StagePendingTransactionsCommand(
    Guid LinkedBankAccountId,
    Guid InternalAccountId,
    IReadOnlyList<StagedTransactionDto> Transactions,
    decimal? BankReportedBalance = null) : ICommand<StagePendingTransactionsResult>;
