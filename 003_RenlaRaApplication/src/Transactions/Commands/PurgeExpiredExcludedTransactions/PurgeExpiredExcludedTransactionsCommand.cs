/*
 * Carries a retention window in days, defaulting to 30, and expects an integer count back.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Transactions.Commands.PurgeExpiredExcludedTransactions;

public record PurgeExpiredExcludedTransactionsCommand(int RetentionDays = 30) : ICommand<int>;
