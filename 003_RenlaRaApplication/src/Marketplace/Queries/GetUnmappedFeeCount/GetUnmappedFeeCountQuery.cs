using RenlaRa.Application.Common;

namespace RenlaRa.Application.Marketplace.Queries.GetUnmappedFeeCount;

/// <summary>Queries the count of all unmapped settlement lines across all settlements.</summary>
public record GetUnmappedFeeCountQuery : IQuery<int>;
