/*
 * Request for a portfolio summary. A null AccountId means no account filter, and TopHoldingsCount
 * defaults to five.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetPortfolioSummary;

public record GetPortfolioSummaryQuery : IRequest<PortfolioSummaryDto>
{
    public Guid? AccountId { get; init; }
    public int TopHoldingsCount { get; init; } = 5;
}
