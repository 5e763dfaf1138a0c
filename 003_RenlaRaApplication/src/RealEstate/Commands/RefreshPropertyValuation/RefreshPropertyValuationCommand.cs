/*
 * Defines a command that takes an account id and yields a Guid.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.RealEstate.Commands.RefreshPropertyValuation;

public record RefreshPropertyValuationCommand(Guid AccountId) : ICommand<Guid>;
