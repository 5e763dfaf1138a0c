/*
 * Asks to set a category rule's enabled state to IsEnabled.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categorization.Commands.ToggleCategoryRule;

public record ToggleCategoryRuleCommand(
    Guid RuleId,
    bool IsEnabled
) : ICommand;
