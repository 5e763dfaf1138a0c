/*
 * Requests a Schedule C report; the handler fills in any omitted date.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetScheduleCReport;

public record GetScheduleCReportQuery(
    DateOnly? StartDate = null,
    DateOnly? EndDate = null) : IQuery<ScheduleCReportDto>;
