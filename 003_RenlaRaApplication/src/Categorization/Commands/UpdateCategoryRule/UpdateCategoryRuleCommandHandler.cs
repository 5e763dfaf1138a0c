/*
 * Replaces a category rule's settings. The handler loads the rule, refuses a name already used by
 * another rule and converts the optional category Guid to a CategoryId. It then applies every
 * field through one Update call and saves through the repository and unit of work. Both checks
 * throw InvalidOperationException before the loaded rule is changed.
 */
using MediatR;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Categorization.Commands.UpdateCategoryRule;

public class UpdateCategoryRuleCommandHandler : IRequestHandler<UpdateCategoryRuleCommand>
{
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateCategoryRuleCommandHandler(
        ICategoryRuleRepository ruleRepository,
        IUnitOfWork unitOfWork)
    {
        _ruleRepository = ruleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateCategoryRuleCommand command, CancellationToken cancellationToken)
    {
        var ruleId = CategoryRuleId.From(command.RuleId);

        var rule = await _ruleRepository.GetByIdAsync(ruleId, cancellationToken)
            ?? throw new InvalidOperationException($"Rule with ID {command.RuleId} not found.");

        // Check for name uniqueness (excluding current rule)
        var nameExists = await _ruleRepository.ExistsWithNameAsync(command.Name, ruleId, cancellationToken);
        // A name clash throws here, before rule.Update touches the loaded entity.
        if (nameExists)
        {
            throw new InvalidOperationException($"A rule with name '{command.Name}' already exists.");
        }

        // A missing Guid stays null instead of being wrapped, so a command without CategoryId
        // passes null to Update.
        CategoryId? categoryId = command.CategoryId.HasValue
            ? CategoryId.From(command.CategoryId.Value)
            : null;

        // Update takes its arguments in a different order from the command's fields, with Priority
        // and Description near the end, so keep this call aligned with Update's parameters.
        rule.Update(
            command.Name,
            command.PayeePattern,
            command.PatternMatchType,
            command.MinAmount,
            command.MaxAmount,
            command.IsExpense,
            categoryId,
            command.DefaultBusinessType,
            command.RequiresManualReview,
            command.Priority,
            command.Description,
            command.ApplicableAccountIds);

        await _ruleRepository.UpdateAsync(rule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
