/*
 * Describes a statement fetch profile: the page URL, optional link and date selectors with a date
 * format, the times of the last successful and failed fetches with a failure reason, and an active
 * flag.
 */
namespace RenlaRa.Application.Statements.DTOs;

public record StatementFetchProfileDto
{
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    public string StatementsPageUrl { get; init; } = string.Empty;
    public string? StatementLinkSelector { get; init; }
    public string? DateTextSelector { get; init; }
    public string? DateFormat { get; init; }
    public DateTime? LastSuccessfulFetch { get; init; }
    public DateTime? LastFailedFetch { get; init; }
    public string? FailureReason { get; init; }
    public string? Notes { get; init; }
    public bool IsActive { get; init; }
}
