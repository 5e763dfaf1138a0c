/*
 * Request to remove one property valuation by its id.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.RealEstate.Commands.DeletePropertyValuation;

public record DeletePropertyValuationCommand(Guid ValuationId) : ICommand<bool>;
