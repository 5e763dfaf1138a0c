using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.DTOs;

/// <summary>
/// Yearly 1099 report; each vendor sits in one of three lists, and the summary counts below read
/// only RequiringVendors.
/// </summary>
public record Vendor1099ReportDto
{
    public int TaxYear { get; init; }
    public decimal Threshold { get; init; } = 600m;

    // Vendors that need a 1099
    public IReadOnlyList<Vendor1099ReportItemDto> RequiringVendors { get; init; } = [];

    // Eligible vendors whose payments stay under the threshold
    public IReadOnlyList<Vendor1099ReportItemDto> UnderThresholdVendors { get; init; } = [];

    // Vendors explicitly not eligible
    public IReadOnlyList<Vendor1099ReportItemDto> NotEligibleVendors { get; init; } = [];

    // Summary
    public int TotalRequiring => RequiringVendors.Count;
    /// <summary>
    /// Summary values are recomputed from RequiringVendors on every read, so an empty list gives
    /// zero counts and a zero total.
    /// </summary>
    public int ReadyCount => RequiringVendors.Count(v => v.IsReady);
    public int MissingTaxIdCount => RequiringVendors.Count(v => !v.HasTaxId);
    public decimal TotalRequiringAmount => RequiringVendors.Sum(v => v.TotalPayments);
}
