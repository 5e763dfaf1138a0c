using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Provides default categorization rules. Categorization is driven by the
/// database CategoryRule table.
/// </summary>
public static class DefaultRulesProvider
{
	/// <summary>
	/// Returns an empty set of hardcoded rules. All rules are managed
	/// through the database.
	/// </summary>
	public static IEnumerable<ICategorizationRule> GetDefaultRules()
	{
		// An iterator with no yields returns an empty sequence rather than null, so callers can
		// enumerate it directly.
		yield break;
	}
}
