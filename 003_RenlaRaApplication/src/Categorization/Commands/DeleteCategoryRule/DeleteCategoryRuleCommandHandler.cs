/*
 * Deletes a category rule. The command's Guid is wrapped into a CategoryRuleId and the rule is
 * loaded. The rule is then removed through the repository and committed through the unit of work.
 */
using MediatR;
using RenlaRa.Domain.Categorization;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Categorization.Commands.DeleteCategoryRule;

public class DeleteCategoryRuleCommandHandler : IRequestHandler<DeleteCategoryRuleCommand>
{
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteCategoryRuleCommandHandler(
        ICategoryRuleRepository ruleRepository,
        IUnitOfWork unitOfWork)
    {
        _ruleRepository = ruleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteCategoryRuleCommand command, CancellationToken cancellationToken)
    {
        var ruleId = CategoryRuleId.From(command.RuleId);

        // A missing rule throws InvalidOperationException before any delete or save call is made.
        var rule = await _ruleRepository.GetByIdAsync(ruleId, cancellationToken)
            ?? throw new InvalidOperationException($"Rule with ID {command.RuleId} not found.");

        await _ruleRepository.DeleteAsync(rule, cancellationToken);
        // Saving comes after DeleteAsync, so the commit follows the removal.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
