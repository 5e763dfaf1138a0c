/*
 * Carries the raw Guid of the category rule to delete.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categorization.Commands.DeleteCategoryRule;

public record DeleteCategoryRuleCommand(Guid RuleId) : ICommand;
