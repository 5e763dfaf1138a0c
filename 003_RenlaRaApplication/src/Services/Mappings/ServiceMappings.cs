/*
 * Extension methods flatten a domain Service into three DTO shapes. They unwrap typed ids and the
 * rate's money value into primitives. The category name can't be reached from Service, so callers
 * look it up and pass it in, and ToLookupDto carries no category at all. Display text comes
 * ready-made from the domain: ToDisplayName for the rate type, FormattedRate and
 * EffectiveUnitLabel.
 */
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Mappings;

public static class ServiceMappings
{
    /// <summary>
    /// Only copies values and does no lookups, so leaving categoryName null leaves
    /// DefaultCategoryName null.
    /// </summary>
    public static ServiceDto ToDto(this Service service, string? categoryName = null)
    {
        return new ServiceDto
        {
            Id = service.Id.Value,
            Name = service.Name,
            Description = service.Description,
            DefaultRate = service.DefaultRate.Amount,
            Currency = service.DefaultRate.Currency.Code,
            RateType = service.RateType,
            RateTypeDisplayName = service.RateType.ToDisplayName(),
            UnitLabel = service.UnitLabel,
            EffectiveUnitLabel = service.EffectiveUnitLabel,
            FormattedRate = service.FormattedRate,
            DefaultCategoryId = service.DefaultCategoryId?.Value,
            DefaultCategoryName = categoryName,
            IsActive = service.IsActive,
            IsTaxable = service.IsTaxable,
            SortOrder = service.SortOrder,
            UsageCount = service.UsageCount,
            Code = service.Code,
            CreatedAt = service.CreatedAt,
            ModifiedAt = service.ModifiedAt
        };
    }

    /// <summary>
    /// List rows leave out currency, the taxable flag, sort order and the creation time.
    /// </summary>
    public static ServiceListItemDto ToListItemDto(this Service service, string? categoryName = null)
    {
        return new ServiceListItemDto
        {
            Id = service.Id.Value,
            Name = service.Name,
            Description = service.Description,
            DefaultRate = service.DefaultRate.Amount,
            RateType = service.RateType,
            RateTypeDisplayName = service.RateType.ToDisplayName(),
            UnitLabel = service.EffectiveUnitLabel,
            FormattedRate = service.FormattedRate,
            CategoryName = categoryName,
            IsActive = service.IsActive,
            UsageCount = service.UsageCount,
            Code = service.Code,
            ModifiedAt = service.ModifiedAt
        };
    }

    /// <summary>
    /// Smallest shape, with id, name, rate, rate type and active flag, and no category or currency.
    /// </summary>
    public static ServiceLookupDto ToLookupDto(this Service service)
    {
        return new ServiceLookupDto
        {
            Id = service.Id.Value,
            Name = service.Name,
            DefaultRate = service.DefaultRate.Amount,
            RateType = service.RateType,
            FormattedRate = service.FormattedRate,
            IsActive = service.IsActive
        };
    }
}
