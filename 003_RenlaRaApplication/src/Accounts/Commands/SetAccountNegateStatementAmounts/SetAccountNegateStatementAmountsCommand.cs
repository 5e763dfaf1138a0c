/*
 * Carries the target account Guid and the negation flag to set.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.SetAccountNegateStatementAmounts;

public record SetAccountNegateStatementAmountsCommand(Guid AccountId, bool NegateStatementAmounts) : ICommand;
