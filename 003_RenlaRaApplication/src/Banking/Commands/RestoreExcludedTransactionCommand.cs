using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// 除外した取引を復元するコマンド
/// </summary>
public record RestoreExcludedTransactionCommand(Guid TransactionId) : ICommand<bool>;
