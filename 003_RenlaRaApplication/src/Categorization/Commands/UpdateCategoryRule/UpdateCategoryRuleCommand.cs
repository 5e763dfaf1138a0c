/*
 * Carries every editable field of a category rule. The match criteria may be null, such as
 * PayeePattern, the amount bounds and IsExpense, and ApplicableAccountIds defaults to null when
 * omitted.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categorization.Commands.UpdateCategoryRule;

public record UpdateCategoryRuleCommand(
    Guid RuleId,
    string Name,
    string? Description,
    int Priority,
    string? PayeePattern,
    RenlaRa.Domain.Categorization.PatternMatchType PatternMatchType,
    decimal? MinAmount,
    decimal? MaxAmount,
    bool? IsExpense,
    Guid? CategoryId,
    RenlaRa.Domain.Transactions.BusinessType? DefaultBusinessType,
    bool RequiresManualReview,
    IReadOnlyList<Guid>? ApplicableAccountIds = null
) : ICommand;
