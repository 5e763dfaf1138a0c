/*
 * Immutable record of vendor counts, total year-to-date payments and the 1099 threshold they are
 * judged against.
 */
namespace RenlaRa.Application.Vendors.DTOs;

public record VendorSummaryDto
{
    public int TotalVendors { get; init; }
    public int ActiveVendors { get; init; }
    public int InactiveVendors { get; init; }
    public int Eligible1099Vendors { get; init; }
    public int Requiring1099Vendors { get; init; }
    public int MissingTaxIdVendors { get; init; }
    public decimal TotalYtdPayments { get; init; }
    /// <summary>
    /// Holds 600 unless an initializer or a with-expression sets another value.
    /// </summary>
    public decimal Threshold1099 { get; init; } = 600m;
}
