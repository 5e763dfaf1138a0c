using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Queries.GetServiceSummary;

/// <summary>
/// Query to get summary statistics for services.
/// </summary>
public record GetServiceSummaryQuery()
    : IRequest<ServiceSummaryDto>;
