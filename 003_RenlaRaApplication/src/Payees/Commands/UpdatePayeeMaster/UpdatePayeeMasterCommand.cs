/*
 * Applies a partial edit to one payee: it loads the payee by id and throws NotFoundException when
 * there is none. It then applies only the request fields that are non-null and saves once through
 * the unit of work. Each section is independent, so a request that sets only IsHidden leaves the
 * name and defaults untouched.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.UpdatePayeeMaster;

/// <summary>
/// Edits name / default category / defaults / hidden on a single payee.
/// </summary>
public record UpdatePayeeMasterCommand(
    Guid Id,
    UpdatePayeeMasterRequest Request
) : ICommand<Unit>;

public class UpdatePayeeMasterCommandHandler : IRequestHandler<UpdatePayeeMasterCommand, Unit>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdatePayeeMasterCommandHandler(
        IPayeeMasterRepository payeeRepository,
        IUnitOfWork unitOfWork)
    {
        _payeeRepository = payeeRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UpdatePayeeMasterCommand command, CancellationToken cancellationToken)
    {
        var payee = await _payeeRepository.GetByIdAsync(new PayeeId(command.Id), cancellationToken)
                    ?? throw new NotFoundException(nameof(PayeeMaster), command.Id);

        var request = command.Request;

        if (request.Name != null)
        {
            payee.UpdateName(request.Name);
        }

        // SetDefaults takes both values, so a field the request leaves null is filled from the
        // payee's current value. For example, sending only DefaultBusinessType keeps the existing
        // DefaultCategoryId.
        if (request.DefaultCategoryId.HasValue || request.DefaultBusinessType.HasValue)
        {
            // Guid.Empty means "clear the default category" and becomes null; any other Guid is
            // wrapped as a CategoryId.
            var categoryId = request.DefaultCategoryId.HasValue
                ? (request.DefaultCategoryId.Value == Guid.Empty
                    ? null
                    : new CategoryId(request.DefaultCategoryId.Value))
                : payee.DefaultCategoryId;
            var businessType = request.DefaultBusinessType ?? payee.DefaultBusinessType;
            payee.SetDefaults(categoryId, businessType);
        }

        if (request.IsHidden.HasValue)
        {
            if (request.IsHidden.Value) payee.Hide();
            else payee.Show();
        }

        // This runs once after all edits, so nothing is saved if any earlier step throws.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Unit.Value;
    }
}
