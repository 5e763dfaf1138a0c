/*
 * Declares FluentValidation rules for a create-service command, each checking one field of its
 * Request. The name is required and limited to 200 characters, rate and sort order must be
 * non-negative, and the rate type must be a defined enum value. Description, unit label and code
 * have length limits.
 */
using FluentValidation;
using MediatR;

namespace RenlaRa.Application.Services.Commands.CreateService;

public class CreateServiceCommandValidator: AbstractValidator<CreateServiceCommand>
{
    public CreateServiceCommandValidator()
    {
        
        // Each check carries its own message, so an empty name reports the "required" message
        // rather than the length message.
        RuleFor(x => x.Request.Name)
                                      .NotEmpty()
                                      .WithMessage("Service name is required.")
                                      .MaximumLength(200)
                                      .WithMessage("Service name cannot exceed 200 characters.");                                                                                                        RuleFor(x => x.Request.Description)
                                      .MaximumLength(2000)
                                      .WithMessage("Description cannot exceed 2000 characters.")
                                      .When(x => !string.IsNullOrEmpty(x.Request.Description));                                                                                           
            // A rate of zero is accepted; only negative values fail.
            RuleFor(x => x.Request.Rate)
                                      .GreaterThanOrEqualTo(0)
                                      .WithMessage("Rate cannot be negative.");                                                                                                          
            // IsInEnum rejects integers cast to the enum that match no declared member.
            RuleFor(x => x.Request.RateType)
                                      .IsInEnum()
                                      .WithMessage("Invalid rate type.");                                                                                                                RuleFor(x => x.Request.UnitLabel)
                                      .MaximumLength(50)
                                      .WithMessage("Unit label cannot exceed 50 characters.")
                                      .When(x => !string.IsNullOrEmpty(x.Request.UnitLabel));
            // Optional text fields such as code and unit label skip the length check when null or
            // empty. For example, a 51-character code fails, while an empty one passes.
            RuleFor(x => x.Request.Code)
                                      .MaximumLength(50)
                                      .WithMessage("Service code cannot exceed 50 characters.")
                                      .When(x => !string.IsNullOrEmpty(x.Request.Code));
            RuleFor(x => x.Request.SortOrder)
                                      .GreaterThanOrEqualTo(0)
                                      .WithMessage("Sort order cannot be negative.");
        }}
