using MediatR;
using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Get a single capture by ID with its invoice
/// </summary>
public record GetAmazonCaptureQuery : IRequest<AmazonCaptureWithInvoiceDto?>
{
    public Guid CaptureId { get; init; }
}

/// <summary>
/// Get transaction candidates for a capture or invoice
/// </summary>
public record GetMatchCandidatesQuery : IRequest<AmazonMatchResult>
{
    public Guid CaptureId { get; init; }
}

/// <summary>
/// Get pending captures awaiting match
/// </summary>
public record GetUnmatchedCapturesQuery : IRequest<IReadOnlyList<AmazonCaptureDto>>;

/// <summary>
/// Get count of captures by status (for dashboard/badge)
/// </summary>
public record GetCaptureStatusCountsQuery : IRequest<CaptureStatusCountsDto>;

/// <summary>
/// Capture DTO with invoice
/// </summary>
public record AmazonCaptureWithInvoiceDto : AmazonCaptureDto
{
    public AmazonInvoiceDto? Invoice { get; init; }
}

/// <summary>
/// Amazon capture status summary statistics
/// </summary>
public record CaptureStatusCountsDto
{
    public int Captured { get; init; }
    public int Matched { get; init; }
    public int SplitCreated { get; init; }
    public int ManualReview { get; init; }
    public int Dismissed { get; init; }
    /// <summary>
    /// Total covers only these five statuses; a capture in any other status is left out of both
    /// sums.
    /// </summary>
    public int Total => Captured + Matched + SplitCreated + ManualReview + Dismissed;
    /// <summary>
    /// Captured and ManualReview are the two states still waiting on the user; e.g. 4 captured and
    /// 1 in review gives 5.
    /// </summary>
    public int NeedingAction => Captured + ManualReview;
}
