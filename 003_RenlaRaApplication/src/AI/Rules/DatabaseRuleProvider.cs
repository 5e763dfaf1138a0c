using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Loads categorization rules from the database and adapts them to the rule engine.
/// </summary>
public class DatabaseRuleProvider : IDatabaseRuleProvider
{
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DatabaseRuleProvider(
        ICategoryRuleRepository ruleRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _ruleRepository = ruleRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Loads all enabled rules from the database and converts them to ICategorizationRule implementations.
    /// </summary>
    public async Task<IReadOnlyList<ICategorizationRule>> LoadRulesAsync(CancellationToken cancellationToken = default)
    {
        // Only enabled rules are loaded, so a rule disabled later stays out until the engine
        // reloads.
        var dbRules = await _ruleRepository.GetEnabledRulesAsync(cancellationToken);
        var adaptedRules = new List<ICategorizationRule>();

        foreach (var dbRule in dbRules)
        {
            // Load the category info if the rule has a category
            CategoryInfo? categoryInfo = null;
            if (dbRule.CategoryId is not null)
            {
                // One category lookup per rule that has a category; a missing category leaves
                // categoryInfo null, and the adapter then can never produce a category match.
                var category = await _categoryRepository.GetByIdAsync(dbRule.CategoryId, cancellationToken);
                if (category is not null)
                {
                    categoryInfo = new CategoryInfo
                    {
                        Id = category.Id.Value,
                        Name = category.Name,
                        FullPath = category.GetFullPath(),
                        Type = category.Type
                    };
                }
            }

            adaptedRules.Add(new DatabaseRuleAdapter(dbRule, categoryInfo));
        }

        return adaptedRules;
    }

    /// <summary>
    /// Records that a rule was applied (for statistics).
    /// </summary>
    public async Task RecordRuleApplicationAsync(string ruleName, CancellationToken cancellationToken = default)
    {
        // Looks up by name over all rules, including disabled ones, and picks the first in
        // priority order if names repeat. An unknown name is silently ignored and nothing is
        // saved.
        var dbRule = (await _ruleRepository.GetAllOrderedByPriorityAsync(cancellationToken))
            .FirstOrDefault(r => r.Name == ruleName);

        if (dbRule is not null)
        {
            dbRule.RecordApplication();
            await _ruleRepository.UpdateAsync(dbRule, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }
    }
}
