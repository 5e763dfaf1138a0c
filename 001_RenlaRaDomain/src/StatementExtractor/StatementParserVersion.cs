using RenlaRa.Domain.Common;
using RenlaRa.Domain.Common.Events;

namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// StatementParserVersion child entity — tracks individual versions of a parser script.
/// </summary>
public class StatementParserVersion : Entity<StatementParserVersionId>
{
    public StatementParserId ParserId { get; private set; }
    public int VersionNumber { get; private set; }
    public string ScriptContent { get; private set; } = null!;
    public double Confidence { get; private set; }
    public string? GeneratedBy { get; private set; }
    public ParserStatus StatusAtCreation { get; private set; }
    public bool IsActive { get; private set; }
    public string? RollbackReason { get; private set; }

    /// <summary>
    /// EF Core loads through this constructor, bypassing Create's guards and leaving IsActive as
    /// stored.
    /// </summary>
    private StatementParserVersion() { } // For EF Core

    private StatementParserVersion(
        StatementParserId parserId,
        int versionNumber,
        string scriptContent,
        double confidence,
        string? generatedBy,
        ParserStatus statusAtCreation)
    {
        Id = StatementParserVersionId.New();
        ParserId = parserId;
        VersionNumber = versionNumber;
        ScriptContent = scriptContent;
        Confidence = confidence;
        GeneratedBy = generatedBy;
        StatusAtCreation = statusAtCreation;
        // Every new version starts active; the owning parser must deactivate the previous one to
        // keep a single active version.
        IsActive = true;
    }

    /// <summary>
    /// Factory method — creates a new version for a StatementParser.
    /// </summary>
    public static StatementParserVersion Create(
        StatementParserId parserId,
        int versionNumber,
        string scriptContent,
        double confidence,
        string? generatedBy,
        ParserStatus statusAtCreation)
    {
        Common.Guard.NotNull(parserId);
        Common.Guard.NotNullOrWhiteSpace(scriptContent);
        // Version numbers start at 1; the parser uses 0 to mean no active version, so 0 is never
        // stored here.
        Common.Guard.Require(versionNumber > 0, "Version number must be positive.");
        // Both bounds are inclusive, so 0.0 and 1.0 are accepted.
        Common.Guard.Require(confidence >= 0.0 && confidence <= 1.0, "Confidence must be between 0.0 and 1.0.");

        return new StatementParserVersion(parserId, versionNumber, scriptContent, confidence, generatedBy, statusAtCreation);
    }

    /// <summary>
    /// Marks this version as inactive.
    /// </summary>
    public void Deactivate() => IsActive = false;

    /// <summary>
    /// Marks this version as active.
    /// </summary>
    public void Activate() => IsActive = true;

    /// <summary>
    /// Sets the rollback reason on this version.
    /// </summary>
    /// <param name="reason">Why this version was rolled back.</param>
    public void SetRollbackReason(string reason)
    {
        Common.Guard.NotNullOrWhiteSpace(reason);
        // Once set, a reason excludes this version from rollback candidates for good, as no member
        // clears it.
        RollbackReason = reason;
    }
}
