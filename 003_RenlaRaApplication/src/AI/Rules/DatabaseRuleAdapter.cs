/*
 * Wraps a stored rule so the engine can evaluate it like any other rule, taking name, priority and
 * enabled state straight from it. A matching rule returns a manual-review placeholder, or a match
 * with its resolved category and a fixed confidence of 0.90. If neither applies, it yields
 * nothing.
 */
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Adapts a database CategoryRule to the ICategorizationRule interface.
/// </summary>
public class DatabaseRuleAdapter : ICategorizationRule
{
	private readonly CategoryRule _dbRule;
	/// <summary>
	/// Null when the stored rule has no category or the category could not be loaded. Evaluation
	/// then yields no match, unless the rule requires manual review, which is checked first.
	/// </summary>
	private readonly CategoryInfo? _categoryInfo;

	public DatabaseRuleAdapter(CategoryRule dbRule, CategoryInfo? categoryInfo)
	{
		_dbRule = dbRule;
		_categoryInfo = categoryInfo;
	}

	public string Name => _dbRule.Name;
	public int Priority => _dbRule.Priority;
	public bool IsEnabled => _dbRule.IsEnabled;
	public CategoryRuleId RuleId => _dbRule.Id;

	public Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default)
	{
		// Check if the rule matches
		if (!_dbRule.Matches(context.PayeeName, context.OriginalPayee, context.Amount, null))
			return Task.FromResult<RuleMatch?>(null);

		// Handle "Manual Review" rules
		if (_dbRule.RequiresManualReview)
			return Task.FromResult<RuleMatch?>(new RuleMatch
			{
				CategoryId = Guid.Empty,
				CategoryName = "[Manual Review]",
				CategoryPath = "[Manual Review]",
				BusinessType = BusinessType.Unknown,
				Confidence = 1.0m,
				Reasoning = $"Rule '{_dbRule.Name}' requires manual review",
				RuleName = _dbRule.Name
			});

		// Need a valid category
		if (_categoryInfo is null || _dbRule.CategoryId is null)
			return Task.FromResult<RuleMatch?>(null);

		// Business type falls back to Unknown when the stored rule sets none.
		return Task.FromResult<RuleMatch?>(new RuleMatch
		{
			CategoryId = _categoryInfo.Id,
			CategoryName = _categoryInfo.Name,
			CategoryPath = _categoryInfo.FullPath,
			BusinessType = _dbRule.DefaultBusinessType ?? BusinessType.Unknown,
			Confidence = 0.90m,
			Reasoning = $"Matched rule: {_dbRule.Name}",
			RuleName = _dbRule.Name
		});
	}
}
