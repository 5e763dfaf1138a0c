/*
 * Requests an ARAgingReportDto; the as-of date is optional and defaults to null.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetARAgingReport;

public record GetARAgingReportQuery(DateTime? AsOfDate = null) : IQuery<ARAgingReportDto>;
