using RenlaRa.Application.Common;

namespace RenlaRa.Application.Marketplace.Commands.MatchSettlementToDeposit;

/// <summary>
/// Links a marketplace settlement to its matching bank deposit transaction.
/// </summary>
public record MatchSettlementToDepositCommand(Guid SettlementId, Guid DepositTransactionId) : ICommand;
