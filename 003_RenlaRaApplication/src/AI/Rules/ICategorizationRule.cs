using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Contract for Tier 1 local categorization rules.
/// </summary>
public interface ICategorizationRule
{
	/// <summary>
	/// Rule name for logging and diagnostics.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Priority order (higher numbers evaluated first).
	/// </summary>
	int Priority { get; }

	/// <summary>
	/// Whether this rule is currently active.
	/// </summary>
	bool IsEnabled { get; }

	/// <summary>
	/// Evaluate the rule against a transaction context.
	/// </summary>
	/// <param name="context">Transaction details.</param>
	/// <param name="ct">Cancellation token.</param>
	/// <returns>Match result if rule applies, null otherwise.</returns>
	Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default);
}
