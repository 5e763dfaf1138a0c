using RenlaRa.Application.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Commands.CreateCategoryRule;

/// <summary>
/// Command to create a new category rule.
/// </summary>
public record CreateCategoryRuleCommand(
    string Name,
    RenlaRa.Domain.Categorization.CategoryRuleType RuleType,
    string? Description = null,
    int Priority = 100,
    string? PayeePattern = null,
    RenlaRa.Domain.Categorization.PatternMatchType PatternMatchType = RenlaRa.Domain.Categorization.PatternMatchType.Contains,
    decimal? MinAmount = null,
    decimal? MaxAmount = null,
    bool? IsExpense = null,
    Guid? CategoryId = null,
    BusinessType? DefaultBusinessType = null,
    bool RequiresManualReview = false,
    IReadOnlyList<Guid>? ApplicableAccountIds = null) : ICommand<Guid>;
