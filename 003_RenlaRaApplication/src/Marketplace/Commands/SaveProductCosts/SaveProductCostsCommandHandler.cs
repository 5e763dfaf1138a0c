/*
 * Upserts a batch of marketplace product costs keyed by SKU and platform. Each entry is looked up
 * by that pair, then updated in place if found or created if not, with every cost stored as USD.
 * The whole batch is committed by a single SaveChangesAsync after the loop.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.SaveProductCosts;

public class SaveProductCostsCommandHandler : IRequestHandler<SaveProductCostsCommand, Unit>
{
    private readonly IMarketplaceProductCostRepository _productCostRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<SaveProductCostsCommandHandler> _logger;

    public SaveProductCostsCommandHandler(
        IMarketplaceProductCostRepository productCostRepository,
        IUnitOfWork unitOfWork,
        ILogger<SaveProductCostsCommandHandler> logger)
    {
        _productCostRepository = productCostRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Unit> Handle(SaveProductCostsCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Saving {Count} product cost entries", request.Costs.Count);

        foreach (var dto in request.Costs)
        {
            // Lookup and staging happen one entry at a time in request order; an empty batch
            // stages nothing but still reaches the save call.
            var existing = await _productCostRepository.GetBySkuAndPlatformAsync(
                dto.Sku, dto.Platform, cancellationToken);

            if (existing != null)
            {
                // The cost is always overwritten, while a null ProductName leaves the stored name
                // unchanged instead of clearing it.
                existing.UpdateCost(Money.USD(dto.CostPerUnit));
                if (dto.ProductName != null)
                    existing.UpdateProductName(dto.ProductName);
                await _productCostRepository.UpdateAsync(existing, cancellationToken);
            }
            else
            {
                // New records take ProductName as given, so it may be null here.
                var entity = MarketplaceProductCost.Create(
                    dto.Sku,
                    dto.Platform,
                    Money.USD(dto.CostPerUnit),
                    dto.ProductName);
                await _productCostRepository.AddAsync(entity, cancellationToken);
            }
        }

        // Nothing from the loop is committed until this call.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Saved {Count} product cost entries successfully", request.Costs.Count);
        return Unit.Value;
    }
}
