/*
 * Wraps a category Id with the changes to apply to it, as a command that returns MediatR's Unit,
 * meaning no value.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Commands.UpdateCategory;

public record UpdateCategoryCommand(
    Guid Id,
    UpdateCategoryRequest Request) : ICommand<Unit>;
