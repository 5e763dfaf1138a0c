/*
 * Matches a transaction when its sign agrees with the configured expense or income direction and
 * its absolute amount lies within an optional, inclusive range. It then looks up a category by
 * keyword among the available ones. A missing bound leaves that side open, and every match carries
 * the confidence fixed at construction.
 */
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Rule that uses amount ranges to estimate categories.
/// Example: Payments over $500 are likely insurance premiums.
/// </summary>
public class AmountRangeRule : CategorizationRuleBase
{
	private readonly string _name;
	private readonly int _priority;
	private readonly decimal? _minAmount;
	private readonly decimal? _maxAmount;
	private readonly bool _isExpense;
	private readonly string _categoryKeyword;
	private readonly decimal _confidence;

	public AmountRangeRule(
		string name,
		int priority,
		decimal? minAmount,
		decimal? maxAmount,
		bool isExpense,
		string categoryKeyword,
		decimal confidence = 0.50m)
	{
		_name = name;
		_priority = priority;
		_minAmount = minAmount;
		_maxAmount = maxAmount;
		_isExpense = isExpense;
		_categoryKeyword = categoryKeyword;
		_confidence = confidence;
	}

	public override string Name => _name;
	public override int Priority => _priority;

	public override Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default)
	{
		// Zero counts as non-negative, so a zero amount can only match a rule built with isExpense
		// false.
		var absAmount = Math.Abs(context.Amount);
		var isNegative = context.Amount < 0;

		// Check expense/income
		if (_isExpense != isNegative)
			return Task.FromResult<RuleMatch?>(null);

		// Check range
		if (_minAmount.HasValue && absAmount < _minAmount.Value)
			return Task.FromResult<RuleMatch?>(null);

		// Both bounds are inclusive: with min 100 and max 500 on an expense rule, -500 passes
		// while -500.01 fails.
		if (_maxAmount.HasValue && absAmount > _maxAmount.Value)
			return Task.FromResult<RuleMatch?>(null);

		var category = FindCategoryByKeyword(context.AvailableCategories, _categoryKeyword);
		if (category is null)
			return Task.FromResult<RuleMatch?>(null);

		var businessType = InferBusinessType(context);
		// When a bound is null, the reason text shows 0.00 or decimal.MaxValue in its place.
		return Task.FromResult<RuleMatch?>(CreateMatch(
			category,
			businessType,
			_confidence,
			$"Matched amount range ${_minAmount ?? 0m:N2} - ${_maxAmount ?? decimal.MaxValue:N2}"));
	}
}
