using MediatR;

namespace RenlaRa.Application.Investments.Queries.VerifyHoldingConsistency;

/// <summary>
/// Verifies that manual holdings' Shares match the sum of affecting transactions.
/// Returns discrepancies without modifying any data (read-only).
/// </summary>
public record VerifyHoldingConsistencyQuery : IRequest<HoldingConsistencyResultDto>
{
    /// <summary>
    /// Optional filter to verify holdings for a specific account only.
    /// If null, verifies all non-deleted manual holdings.
    /// </summary>
    public Guid? AccountId { get; init; }
}
