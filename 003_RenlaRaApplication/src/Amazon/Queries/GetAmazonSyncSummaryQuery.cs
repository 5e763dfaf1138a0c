using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Query for synchronizing Amazon orders and returning sync summary.
/// </summary>
public record GetAmazonSyncSummaryQuery : IRequest<AmazonSyncSummaryDto>;
