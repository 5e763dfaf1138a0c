/*
 * Request to map one settlement line to a category, optionally naming the target account.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Marketplace.Commands.ApplyFeeMapping;

public record ApplyFeeMappingCommand(
    Guid SettlementLineId,
    Guid CategoryId,
    Guid? AccountId = null
) : ICommand;
