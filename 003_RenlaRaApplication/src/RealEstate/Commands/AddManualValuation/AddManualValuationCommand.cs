/*
 * Request to record a user-entered valuation for one account; handling returns the new valuation's
 * id.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Commands.AddManualValuation;

public record AddManualValuationCommand(
    Guid AccountId,
    DateOnly ValuationDate,
    decimal Value,
    ValuationMethod Method,
    string? Notes
) : ICommand<Guid>;
