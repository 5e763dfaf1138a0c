/*
 * Serves one security's stored prices, optionally bounded by from and to dates, as newest-first
 * DTOs plus summary stats. The handler first checks that the security exists, then loads its
 * records from the price-history repository, maps them and derives the stats from the sorted list.
 * A missing security comes back as an Error string in the result rather than as an exception.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetPriceHistory;

public record GetPriceHistoryQuery : IRequest<GetPriceHistoryResult>
{
    public required SecurityId SecurityId { get; init; }
    /// <summary>
    /// Both date bounds go to the repository exactly as given, null included.
    /// </summary>
    public DateTime? FromDate { get; init; }
    public DateTime? ToDate { get; init; }
}

public record GetPriceHistoryResult
{
    /// <summary>
    /// Defaults to an empty array, so Records is never null, even on an error result.
    /// </summary>
    public IReadOnlyList<PriceHistoryDto> Records { get; init; } = Array.Empty<PriceHistoryDto>();
    public PriceHistoryStatsDto? Stats { get; init; }
    public string? Error { get; init; }

    /// <summary>
    /// Success depends only on Error, so an error result has empty Records and null Stats.
    /// </summary>
    public bool Success => Error is null;
}

public class GetPriceHistoryQueryHandler : IRequestHandler<GetPriceHistoryQuery, GetPriceHistoryResult>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;

    public GetPriceHistoryQueryHandler(
        ISecurityRepository securityRepository,
        IPriceHistoryRepository priceHistoryRepository)
    {
        _securityRepository = securityRepository;
        _priceHistoryRepository = priceHistoryRepository;
    }

    /// <summary>
    /// Records are sorted by PriceDate, newest first, so the first item is the latest and the last
    /// item is the earliest. For example, dates of 3, 1 and 2 Jan sort to 3, 2, 1, giving
    /// LatestDate 3 Jan, EarliestDate 1 Jan and LatestClosePrice from 3 Jan. With no records, stats
    /// are still returned, with a count of 0 and null dates and price.
    /// </summary>
    public async Task<GetPriceHistoryResult> Handle(GetPriceHistoryQuery request, CancellationToken cancellationToken)
    {
        // Verify security exists
        var security = await _securityRepository.GetByIdAsync(request.SecurityId, cancellationToken);
        if (security is null)
        {
            // Returns before the price-history repository is ever queried.
            return new GetPriceHistoryResult { Error = $"Security with ID '{request.SecurityId.Value}' not found." };
        }

        // Get price history
        var records = await _priceHistoryRepository.GetBySecurityAsync(
            request.SecurityId,
            request.FromDate,
            request.ToDate,
            cancellationToken);

        // Convert to DTOs
        var recordDtos = records
            .OrderByDescending(ph => ph.PriceDate)
            .Select(ph => new PriceHistoryDto
            {
                Id = ph.Id.Value,
                SecurityId = ph.SecurityId.Value,
                PriceDate = ph.PriceDate,
                ClosePrice = ph.ClosePrice.Amount,
                OpenPrice = ph.OpenPrice?.Amount,
                HighPrice = ph.HighPrice?.Amount,
                LowPrice = ph.LowPrice?.Amount,
                Volume = ph.Volume,
                Source = ph.Source
            })
            .ToList();

        // Calculate stats
        var stats = new PriceHistoryStatsDto
        {
            SecurityId = security.Id.Value,
            Symbol = security.Symbol,
            RecordCount = recordDtos.Count,
            EarliestDate = recordDtos.LastOrDefault()?.PriceDate,
            LatestDate = recordDtos.FirstOrDefault()?.PriceDate,
            LatestClosePrice = recordDtos.FirstOrDefault()?.ClosePrice
        };

        return new GetPriceHistoryResult
        {
            Records = recordDtos,
            Stats = stats
        };
    }
}
