/*
 * Pairs a duplicate decision with an optional candidate id. Only Excluded sets the id; Cancelled
 * and Accepted leave it null.
 */
using System;

namespace RenlaRa.Desktop.Dialogs;

public record DuplicateDetectionResult(DuplicateDecision Decision, Guid? SelectedCandidateId = null)
{
    public static DuplicateDetectionResult Cancelled => new(DuplicateDecision.Cancel);
    public static DuplicateDetectionResult Accepted => new(DuplicateDecision.AcceptAnyway);
    public static DuplicateDetectionResult Excluded(Guid? candidateId) => new(DuplicateDecision.ExcludeAsDuplicate, candidateId);
}
