/*
 * Rejects a merge command with an empty winner id, a null or empty loser list, or a winner that
 * also appears among the losers.
 */
using FluentValidation;

namespace RenlaRa.Application.Payees.Commands.MergePayees;

public class MergePayeesCommandValidator : AbstractValidator<MergePayeesCommand>
{
    public MergePayeesCommandValidator()
    {
        RuleFor(x => x.WinnerPayeeId)
            .NotEmpty()
            .WithMessage("Winner payee ID is required.");

        RuleFor(x => x.LoserPayeeIds)
            .NotNull()
            .WithMessage("Loser payee IDs must not be null.")
            .Must(ids => ids != null && ids.Count > 0)
            .WithMessage("At least one loser payee ID is required.");

        // A null list passes this rule, so the list rule above is what reports it.
        RuleFor(x => x)
            .Must(cmd => cmd.LoserPayeeIds == null || !cmd.LoserPayeeIds.Contains(cmd.WinnerPayeeId))
            .WithMessage("Winner cannot be in the loser list.");
    }
}
