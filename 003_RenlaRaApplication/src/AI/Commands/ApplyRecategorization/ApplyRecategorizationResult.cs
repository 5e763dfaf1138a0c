/*
 * Returns the run id, the transactions changed, and the skipped payee groups.
 */
namespace RenlaRa.Application.AI.Commands.ApplyRecategorization;

public record ApplyRecategorizationResult(
    Guid RunId,
    int AppliedCount,
    int SkippedCount,
    List<string> SkippedPayees);
