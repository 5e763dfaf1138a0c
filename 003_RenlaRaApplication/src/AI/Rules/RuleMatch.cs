using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Result of a successful rule evaluation.
/// </summary>
public record RuleMatch
{
	/// <summary>
	/// ID of the suggested category.
	/// </summary>
	public Guid CategoryId { get; init; }

	/// <summary>
	/// Name of the suggested category.
	/// </summary>
	public string CategoryName { get; init; } = string.Empty;

	/// <summary>
	/// Full path of the suggested category.
	/// </summary>
	public string CategoryPath { get; init; } = string.Empty;

	/// <summary>
	/// Inferred business type.
	/// </summary>
	public BusinessType BusinessType { get; init; }

	/// <summary>
	/// Confidence score (0.0 - 1.0).
	/// </summary>
	public decimal Confidence { get; init; }

	/// <summary>
	/// Explanation of why this rule matched.
	/// </summary>
	public string Reasoning { get; init; } = string.Empty;

	/// <summary>
	/// Name of the rule that produced this match.
	/// </summary>
	public string RuleName { get; init; } = string.Empty;
}
