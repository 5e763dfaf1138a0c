/*
 * Turns a create-rule command into a stored CategoryRule. It first rejects a name another rule
 * already uses, then checks the fields the chosen rule type needs and builds the rule through the
 * matching CategoryRule factory. Only PayeePattern and AmountRange are accepted. Every check
 * throws before the rule is added, so a rejected command reaches neither the repository nor the
 * save. A valid rule is added, saved through the unit of work, and its id value is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Commands.CreateCategoryRule;

/// <summary>
/// Handles CreateCategoryRuleCommand.
/// </summary>
public class CreateCategoryRuleCommandHandler : IRequestHandler<CreateCategoryRuleCommand, Guid>
{
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateCategoryRuleCommandHandler(
        ICategoryRuleRepository ruleRepository,
        IUnitOfWork unitOfWork)
    {
        _ruleRepository = ruleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateCategoryRuleCommand command, CancellationToken cancellationToken)
    {
        // Check if rule name already exists
        if (await _ruleRepository.ExistsWithNameAsync(command.Name, null, cancellationToken))
        {
            // Duplicate names fail as InvalidOperationException, while missing fields below fail
            // as ArgumentException, so callers can tell the two cases apart.
            throw new InvalidOperationException($"A rule with name '{command.Name}' already exists.");
        }

        CategoryRule rule;

        // Create rule based on type
        switch (command.RuleType)
        {
            case CategoryRuleType.PayeePattern:
                if (string.IsNullOrWhiteSpace(command.PayeePattern))
                {
                    throw new ArgumentException("PayeePattern is required for PayeePattern rules.");
                }

                // The manual-review factory takes no category or business type, so CategoryId and
                // DefaultBusinessType may be null on this path and are ignored.
                if (command.RequiresManualReview)
                {
                    rule = CategoryRule.CreateManualReviewRule(
                        name: command.Name,
                        pattern: command.PayeePattern,
                        matchType: command.PatternMatchType,
                        priority: command.Priority,
                        description: command.Description,
                        applicableAccountIds: command.ApplicableAccountIds);
                }
                else
                {
                    // Only the non-review path needs a category, because CreatePayeePatternRule
                    // takes a category id.
                    if (command.CategoryId is null)
                    {
                        throw new ArgumentException("CategoryId is required when RequiresManualReview is false.");
                    }

                    rule = CategoryRule.CreatePayeePatternRule(
                        name: command.Name,
                        pattern: command.PayeePattern,
                        matchType: command.PatternMatchType,
                        categoryId: CategoryId.From(command.CategoryId.Value),
                        priority: command.Priority,
                        businessType: command.DefaultBusinessType,
                        description: command.Description,
                        applicableAccountIds: command.ApplicableAccountIds);
                }
                break;

            case CategoryRuleType.AmountRange:
                if (command.CategoryId is null)
                {
                    throw new ArgumentException("CategoryId is required for AmountRange rules.");
                }

                // One open bound is allowed. For example, MinAmount 50 with no MaxAmount passes,
                // and only both bounds null fails.
                if (command.MinAmount is null && command.MaxAmount is null)
                {
                    throw new ArgumentException("At least one of MinAmount or MaxAmount is required.");
                }

                // The factory takes a plain bool, so null must be rejected here before .Value is
                // read below.
                if (command.IsExpense is null)
                {
                    throw new ArgumentException("IsExpense is required for AmountRange rules.");
                }

                rule = CategoryRule.CreateAmountRangeRule(
                    name: command.Name,
                    minAmount: command.MinAmount,
                    maxAmount: command.MaxAmount,
                    isExpense: command.IsExpense.Value,
                    categoryId: CategoryId.From(command.CategoryId.Value),
                    priority: command.Priority,
                    businessType: command.DefaultBusinessType,
                    description: command.Description,
                    applicableAccountIds: command.ApplicableAccountIds);
                break;

            // Any other CategoryRuleType value is rejected before anything is stored.
            default:
                throw new ArgumentException($"Unsupported rule type: {command.RuleType}");
        }

        // The rule is added and then committed in a single save through the unit of work, and its
        // id is read only after the save succeeds.
        await _ruleRepository.AddAsync(rule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return rule.Id.Value;
    }
}
