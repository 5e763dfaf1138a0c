using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.GetVendor1099Report;

/// <summary>
/// Query to get 1099 vendor report for a specific year.
/// </summary>
/// <param name="TaxYear">The tax year to report on.</param>
public record GetVendor1099ReportQuery(int TaxYear) : IQuery<Vendor1099ReportDto>;
