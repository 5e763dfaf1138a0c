/*
 * Two immutable records carry service data out of the application layer. ServiceDto holds a
 * service's full detail, and ServiceListItemDto holds a smaller row for lists. ServiceMappings
 * fills both from a domain Service.
 */
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.DTOs;

public record ServiceDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public decimal DefaultRate { get; init; }
    /// <summary>
    /// "USD" is only the initializer, because ToDto always overwrites it with the rate's own
    /// currency code.
    /// </summary>
    public string Currency { get; init; } = "USD";
    public RateType RateType { get; init; }
    public string RateTypeDisplayName { get; init; } = string.Empty;
    public string? UnitLabel { get; init; }
    /// <summary>
    /// Filled from the domain's resolved label, while UnitLabel keeps the service's raw, nullable
    /// value.
    /// </summary>
    public string EffectiveUnitLabel { get; init; } = string.Empty;
    public string FormattedRate { get; init; } = string.Empty;
    public Guid? DefaultCategoryId { get; init; }
    /// <summary>
    /// Comes from the name the caller passes, so it can be null while DefaultCategoryId is set, as
    /// when the category lookup finds nothing.
    /// </summary>
    public string? DefaultCategoryName { get; init; }
    public bool IsActive { get; init; }
    public bool IsTaxable { get; init; }
    public int SortOrder { get; init; }
    public int UsageCount { get; init; }
    public string? Code { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}

public record ServiceListItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public decimal DefaultRate { get; init; }
    public RateType RateType { get; init; }
    public string RateTypeDisplayName { get; init; } = string.Empty;
    /// <summary>
    /// ToListItemDto fills this from EffectiveUnitLabel, not from the raw UnitLabel.
    /// </summary>
    public string UnitLabel { get; init; } = string.Empty;
    public string FormattedRate { get; init; } = string.Empty;
    public string? CategoryName { get; init; }
    public bool IsActive { get; init; }
    public int UsageCount { get; init; }
    public string? Code { get; init; }
    public DateTime ModifiedAt { get; init; }
}
