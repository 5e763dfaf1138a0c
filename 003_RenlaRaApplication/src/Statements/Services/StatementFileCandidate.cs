namespace RenlaRa.Application.Statements.Services;

/// <summary>
/// Immutable value object describing a candidate statement file in the Downloads folder.
/// </summary>
/// <param name="FullPath">Absolute path to the file.</param>
/// <param name="FileName">File name (with extension) used by the matcher.</param>
/// <param name="SizeBytes">Size of the file at observation time.</param>
/// <param name="Score">Match score 0-100 produced by <see cref="StatementFileMatcher"/>.</param>
/// <param name="MatchReason">Which match rule produced the score (e.g. "exact match", "date-token glob").</param>
/// <param name="DetectedAtUtc">When the file was detected (UTC).</param>
/// <param name="Sha256Hash">Content hash of the file.</param>
public sealed record StatementFileCandidate(
    string FullPath,
    string FileName,
    long SizeBytes,
    int Score,
    string MatchReason,
    DateTime DetectedAtUtc,
    string Sha256Hash);
