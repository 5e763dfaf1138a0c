using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Amazon match result DTO.
/// </summary>
public record AmazonMatchResult
{
    /// <summary>Match found.</summary>
    public bool MatchFound { get; init; }
    /// <summary>Best match.</summary>
    public MatchCandidateDto? BestMatch { get; init; }
    /// <summary>Candidates.</summary>
    public IReadOnlyList<MatchCandidateDto> Candidates { get; init; } = Array.Empty<MatchCandidateDto>();
    /// <summary>No match reason.</summary>
    public string? NoMatchReason { get; init; }
}
