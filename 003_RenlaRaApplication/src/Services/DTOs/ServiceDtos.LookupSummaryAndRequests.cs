using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.DTOs;

/// <summary>
/// Lightweight service record for dropdowns/autocomplete.
/// </summary>
public record ServiceLookupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public decimal DefaultRate { get; init; }
    public RateType RateType { get; init; }
    public string FormattedRate { get; init; } = string.Empty;
    public bool IsActive { get; init; }
}

/// <summary>
/// Summary statistics for the service catalog.
/// </summary>
public record ServiceSummaryDto
{
    public int TotalServices { get; init; }
    public int ActiveServices { get; init; }
    public int InactiveServices { get; init; }
    public int HourlyServices { get; init; }
    public int FixedServices { get; init; }
    public int PerUnitServices { get; init; }
    public int TotalUsage { get; init; }
    /// <summary>
    /// Defaults to an empty list rather than null, so consumers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<ServiceLookupDto> MostUsedServices { get; init; }
        = Array.Empty<ServiceLookupDto>();
}

/// <summary>
/// Request to create a new service.
/// </summary>
public record CreateServiceRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public decimal Rate { get; init; }
    public RateType RateType { get; init; }
    public string? UnitLabel { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public string? Code { get; init; }
    /// <summary>
    /// Omitting this on create yields a taxable service, whereas omitting it on update yields
    /// false, so partial update payloads clear the tax flag.
    /// </summary>
    public bool IsTaxable { get; init; } = true;
    public int SortOrder { get; init; } = 0;
}

/// <summary>
/// Request to update an existing service definition.
/// </summary>
public record UpdateServiceRequest
{
    /// <summary>
    /// Identifies the service to update; the default empty Guid matches no generated identifier.
    /// </summary>
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public decimal Rate { get; init; }
    public RateType RateType { get; init; }
    public string? UnitLabel { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public string? Code { get; init; }
    public bool IsTaxable { get; init; }
    /// <summary>
    /// Only updates carry an active flag; create requests have none to set.
    /// </summary>
    public bool IsActive { get; init; }
    public int SortOrder { get; init; }
}

/// <summary>
/// Request to duplicate an existing service with a new name.
/// </summary>
public record DuplicateServiceRequest
{
    public Guid SourceServiceId { get; init; }
    /// <summary>
    /// The null-forgiving default only quiets the compiler: the value stays null unless the caller
    /// supplies a name.
    /// </summary>
    public string NewName { get; init; } = null!;
}
