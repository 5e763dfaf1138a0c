/*
 * Sets a category rule's enabled state. The rule is loaded by its wrapped id and switched with
 * Enable or Disable according to the command's flag. It is then handed back to the repository and
 * committed through the unit of work.
 */
using MediatR;
using RenlaRa.Domain.Categorization;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Categorization.Commands.ToggleCategoryRule;

public class ToggleCategoryRuleCommandHandler : IRequestHandler<ToggleCategoryRuleCommand>
{
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ToggleCategoryRuleCommandHandler(
        ICategoryRuleRepository ruleRepository,
        IUnitOfWork unitOfWork)
    {
        _ruleRepository = ruleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ToggleCategoryRuleCommand command, CancellationToken cancellationToken)
    {
        var ruleId = CategoryRuleId.From(command.RuleId);

        // An unknown id throws InvalidOperationException with the raw Guid in the message, before
        // any state changes.
        var rule = await _ruleRepository.GetByIdAsync(ruleId, cancellationToken)
            ?? throw new InvalidOperationException($"Rule with ID {command.RuleId} not found.");

        // The flag sets the state rather than flipping it, so sending true for a rule that is
        // already enabled still calls Enable.
        if (command.IsEnabled)
        {
            rule.Enable();
        }
        else
        {
            rule.Disable();
        }

        await _ruleRepository.UpdateAsync(rule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
