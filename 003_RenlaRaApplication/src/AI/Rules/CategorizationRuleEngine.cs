using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Tier 1: Local deterministic categorization rules.
/// Runs before any AI calls, providing instant results for common patterns.
/// Rules are configurable and persist to the database.
/// </summary>
public class CategorizationRuleEngine : ICategorizationRuleEngine
{
	private readonly ILogger<CategorizationRuleEngine> _logger;
	private readonly IServiceScopeFactory? _scopeFactory;
	private readonly List<ICategorizationRule> _rules = [];
	private bool _databaseRulesLoaded;

	public CategorizationRuleEngine(
		IEnumerable<ICategorizationRule> rules,
		ILogger<CategorizationRuleEngine> logger,
		IServiceScopeFactory? scopeFactory = null,
		IDatabaseConnectionService? connectionService = null)
	{
		_logger = logger;
		_scopeFactory = scopeFactory;

		// Load hardcoded rules first (they can be overridden by DB rules)
		foreach (var rule in rules.OrderByDescending(r => r.Priority))
		{
			_rules.Add(rule);
		}

		// Clear database-backed rules when the database connection is switched
		if (connectionService is not null)
		{
			connectionService.Disconnected += (_, _) =>
			{
				_logger.LogInformation("[RuleEngine] Database disconnected — clearing cached rules");
				// Only adapter-backed rules are dropped, so constructor-injected rules survive a
				// reconnect; resetting the flag makes the next evaluation reload from the new
				// database.
				_rules.RemoveAll(r => r is DatabaseRuleAdapter);
				_databaseRulesLoaded = false;
			};
		}
	}

	/// <summary>
	/// Gets the list of registered rules (for diagnostics).
	/// </summary>
	public IReadOnlyList<ICategorizationRule> Rules => _rules.AsReadOnly();

	/// <summary>
	/// Loads rules from the database and merges them with hardcoded rules.
	/// </summary>
	public async Task LoadDatabaseRulesAsync(CancellationToken ct = default)
	{
		// A failed load leaves the flag false, so every later evaluation retries the load rather
		// than caching the failure.
		if (_databaseRulesLoaded || _scopeFactory == null)
			return;

		try
		{
			// Each load uses its own scope, so this long-lived engine reads the company file open
			// now and never keeps scoped repositories made before a file was open.
			using var scope = _scopeFactory.CreateScope();
			var dbRules = await scope.ServiceProvider.GetRequiredService<IDatabaseRuleProvider>().LoadRulesAsync(ct);

			foreach (var rule in dbRules)
			{
				// Try to replace existing rule by name, or add new one
				RegisterRule(rule);
			}

			// Set only after every rule is registered; if the provider throws partway, rules
			// already registered stay in the list and a retry replaces them by name.
			_databaseRulesLoaded = true;
			_logger.LogInformation("Loaded {Count} rules from database", dbRules.Count);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to load rules from database");
		}
	}

	/// <summary>
	/// Reloads rules from the database (for hot-reload after changes).
	/// </summary>
	public async Task ReloadDatabaseRulesAsync(CancellationToken ct = default)
	{
		// Without a scope factory there is nothing to reload, and the existing list is left untouched.
		if (_scopeFactory == null)
			return;

		// Remove all database-sourced rules
		_rules.RemoveAll(r => r is DatabaseRuleAdapter);
		_databaseRulesLoaded = false;

		await LoadDatabaseRulesAsync(ct);
	}

	public async Task<CategorizationSuggestionDto?> EvaluateAsync(
		TransactionContext context,
		CancellationToken ct = default)
	{
		// Ensure database rules are loaded
		await LoadDatabaseRulesAsync(ct);

		// First enabled rule in list order wins, so priority order decides ties between rules that
		// would both match.
		foreach (var rule in _rules.Where(r => r.IsEnabled))
		{
			// Cancellation is checked between rules and escapes, unlike rule exceptions, which are
			// logged and skipped so one faulty rule cannot block later ones.
			ct.ThrowIfCancellationRequested();

			try
			{
				var match = await rule.EvaluateAsync(context, ct);
				if (match != null)
				{
					_logger.LogDebug(
						"Rule '{Rule}' matched for transaction {TransactionId}: {Category}",
						rule.Name,
						context.TransactionId,
						match.CategoryPath);

					return new CategorizationSuggestionDto
					{
						SuggestedCategoryId = match.CategoryId,
						SuggestedCategoryName = match.CategoryName,
						SuggestedCategoryFullPath = match.CategoryPath,
						SuggestedBusinessType = match.BusinessType,
						Confidence = match.Confidence,
						Reasoning = match.Reasoning,
						ProviderName = "Rules Engine",
						ProviderTier = 1
					};
				}
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Rule '{Rule}' threw exception for transaction {TransactionId}",
					rule.Name, context.TransactionId);
			}
		}

		return null; // No rule matched
	}

	/// <summary>
	/// Register a rule during startup (user-defined or learned).
	/// If a rule with the same name exists, it replaces it.
	/// Otherwise, inserts in priority order (higher priority first).
	/// </summary>
	public void RegisterRule(ICategorizationRule rule)
	{
		// Remove existing rule with same name (for replacement)
		_rules.RemoveAll(r => r.Name == rule.Name);

		// Inserts before the first strictly lower priority, so a new rule goes after existing
		// rules of equal priority: with priorities 10, 5, 5, a new 5 lands at index 3.
		var idx = _rules.FindIndex(r => r.Priority < rule.Priority);
		if (idx < 0)
			_rules.Add(rule);
		else
			_rules.Insert(idx, rule);

		_logger.LogInformation("Registered rule '{Rule}' with priority {Priority}", rule.Name, rule.Priority);
	}

	public void RemoveRule(string ruleName)
	{
		// Removes every rule sharing the name, not just the first.
		var removed = _rules.RemoveAll(r => r.Name == ruleName);
		if (removed > 0)
			_logger.LogInformation("Removed rule '{Rule}'", ruleName);
	}
}
