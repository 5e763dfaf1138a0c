/*
 * Creates a payee unless one with the same normalized name already exists. In that case the
 * existing payee's id is returned and nothing is saved. New payees are added to the repository and
 * persisted through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.CreatePayeeMaster;

public class CreatePayeeMasterCommandHandler : IRequestHandler<CreatePayeeMasterCommand, Guid>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreatePayeeMasterCommandHandler(
        IPayeeMasterRepository payeeRepository,
        IUnitOfWork unitOfWork)
    {
        _payeeRepository = payeeRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreatePayeeMasterCommand command, CancellationToken cancellationToken)
    {
        // Check if payee already exists
        var normalizedName = PayeeMaster.NormalizeName(command.Name);
        var existing = await _payeeRepository.GetByNormalizedNameAsync(normalizedName, cancellationToken);
        // Because the lookup uses the normalized name, names that normalize alike map to one
        // payee, and the command's category and business type are ignored for an existing payee.
        if (existing != null)
        {
            return existing.Id.Value;
        }

        var defaultCategoryId = command.DefaultCategoryId.HasValue
            ? new CategoryId(command.DefaultCategoryId.Value)
            : null;

        var payee = PayeeMaster.Create(
            command.Name,
            defaultCategoryId,
            command.DefaultBusinessType,
            false
        );

        await _payeeRepository.AddAsync(payee, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return payee.Id.Value;
    }
}
