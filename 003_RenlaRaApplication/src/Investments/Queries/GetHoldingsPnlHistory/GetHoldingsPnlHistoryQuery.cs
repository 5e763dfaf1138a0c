/*
 * Carries an optional account filter and date range for a MediatR request whose handler returns
 * holdings profit-and-loss history.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetHoldingsPnlHistory;

public record GetHoldingsPnlHistoryQuery : IRequest<HoldingPnlHistoryResult>
{
    public System.Guid? AccountId { get; init; }
    public System.DateTime? FromDate { get; init; }
    public System.DateTime? ToDate { get; init; }
}
