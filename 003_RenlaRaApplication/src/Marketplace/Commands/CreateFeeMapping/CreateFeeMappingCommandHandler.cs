/*
 * Creates a user fee-mapping rule from the command. It wraps the raw category Guid as a
 * CategoryId, builds the rule through FeeMapping.CreateUserRule, adds it to the repository and
 * commits through the unit of work, then returns the new rule's Guid.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Marketplace.Commands.CreateFeeMapping;

public class CreateFeeMappingCommandHandler : IRequestHandler<CreateFeeMappingCommand, Guid>
{
    private readonly IFeeMappingRepository _feeMappingRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateFeeMappingCommandHandler(
        IFeeMappingRepository feeMappingRepository,
        IUnitOfWork unitOfWork)
    {
        _feeMappingRepository = feeMappingRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateFeeMappingCommand request, CancellationToken cancellationToken)
    {
        // The Guid is not checked against existing categories here; it is only wrapped as a typed
        // id.
        var categoryId = CategoryId.From(request.TargetCategoryId);

        var mapping = FeeMapping.CreateUserRule(
            request.MarketplaceKey,
            categoryId,
            request.LineCategory,
            request.MatchType,
            request.Platform,
            request.AutoApprove);

        await _feeMappingRepository.AddAsync(mapping, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return mapping.Id.Value;
    }
}
