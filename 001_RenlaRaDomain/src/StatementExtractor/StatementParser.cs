using RenlaRa.Domain.Common;
using RenlaRa.Domain.Common.Events;

namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// StatementParser aggregate root — adaptive lifecycle for bank-specific PDF extraction scripts.
/// Manages lifecycle: Draft → Testing → Production → [RolledBack].
/// </summary>
public class StatementParser : AggregateRoot<StatementParserId>
{
    public string BankName { get; private set; } = null!;
    public string BankFingerprint { get; private set; } = null!;
    public string AccountType { get; private set; } = null!;
    public ParserStatus Status { get; private set; }
    public string? ActiveScriptContent { get; private set; }
    public int ActiveVersionNumber { get; private set; }
    public double Confidence { get; private set; }
    public int UsageCount { get; private set; }
    public int SuccessCount { get; private set; }
    public string? AzureBlobUrl { get; private set; }
    public DateTime? PublishedAt { get; private set; }
    public DateTime? LastDownloadedAt { get; private set; }
    public string? Notes { get; private set; }

    private readonly List<StatementParserVersion> _versions = [];
    public IReadOnlyList<StatementParserVersion> Versions => _versions.AsReadOnly();

    private StatementParser() { } // For EF Core

    private StatementParser(
        StatementParserId id,
        string bankName,
        string bankFingerprint,
        string accountType) : base(id)
    {
        BankName = bankName;
        BankFingerprint = bankFingerprint;
        AccountType = accountType;
        Status = ParserStatus.Draft;
        ActiveVersionNumber = 0;
        Confidence = 0.0;
        UsageCount = 0;
        SuccessCount = 0;
    }

    /// <summary>
    /// Factory method — creates a new StatementParser in Draft status.
    /// </summary>
    public static StatementParser Create(
        string bankName,
        string bankFingerprint,
        string accountType)
    {
        Guard.NotNullOrWhiteSpace(bankName);
        Guard.NotNullOrWhiteSpace(bankFingerprint);
        Guard.NotNullOrWhiteSpace(accountType);
        
        return new StatementParser(StatementParserId.New(), bankName, bankFingerprint, accountType);
    }

    /// <summary>
    /// Factory method — creates a StatementParser from a download package (coordination use).
    /// </summary>
    public static StatementParser CreateFromDownload(
        string bankName,
        string bankFingerprint,
        string accountType,
        string scriptContent,
        double confidence,
        string? generatedBy,
        string azureBlobUrl)
    {
        Guard.NotNullOrWhiteSpace(bankName);
        Guard.NotNullOrWhiteSpace(bankFingerprint);
        Guard.NotNullOrWhiteSpace(accountType);
        Guard.NotNullOrWhiteSpace(scriptContent);
        Guard.NotNullOrWhiteSpace(azureBlobUrl);
        
        // The object initializer runs after the private constructor, overriding its Draft status
        // and zero counters, so a downloaded parser skips Draft and Testing.
        var parser = new StatementParser(
            StatementParserId.New(),
            bankName,
            bankFingerprint,
            accountType)
        {
            ActiveScriptContent = scriptContent,
            ActiveVersionNumber = 1,
            Confidence = confidence,
            Status = ParserStatus.Production,
            AzureBlobUrl = azureBlobUrl,
            LastDownloadedAt = DateTime.UtcNow
        };

        // Version 1 is recorded as active, matching ActiveVersionNumber = 1, so a later Rollback
        // can find it.
        var version = StatementParserVersion.Create(
            parser.Id,
            1,
            scriptContent,
            confidence,
            generatedBy,
            ParserStatus.Production);

        parser._versions.Add(version);

        return parser;
    }

    /// <summary>
    /// Updates the active script content and confidence (e.g., after regeneration).
    /// Creates a new version entry but does not change status.
    /// </summary>
    public void UpdateScript(string scriptContent, double confidence, string? generatedBy)
    {
        Guard.NotNullOrWhiteSpace(scriptContent);
        Guard.Require(confidence >= 0.0 && confidence <= 1.0, "Confidence must be between 0.0 and 1.0.");
        
        // At most one version is expected to be active; only the first one found is deactivated.
        var previousVersion = _versions.FirstOrDefault(v => v.IsActive);
        previousVersion?.Deactivate();

        // The next number is derived from the current active one, so after a rollback from 3 to 2
        // a new script becomes version 3 again, sharing that number with the rolled-back entry.
        ActiveVersionNumber++;
        ActiveScriptContent = scriptContent;
        Confidence = confidence;

        var newVersion = StatementParserVersion.Create(
            Id,
            ActiveVersionNumber,
            scriptContent,
            confidence,
            generatedBy,
            Status);

        _versions.Add(newVersion);
        IncrementVersion();
    }

    /// <summary>
    /// Marks this parser as ready for testing (Draft → Testing).
    /// </summary>
    public void MarkForTesting()
    {
        Guard.Require(Status == ParserStatus.Draft, "Only draft parsers can be marked for testing.");
        Guard.Require(ActiveScriptContent != null, "Parser must have a script before testing.");

        Status = ParserStatus.Testing;
        IncrementVersion();
    }

    /// <summary>
    /// Promotes this parser to Production status (Testing → Production).
    /// </summary>
    public void Promote()
    {
        Guard.Require(Status == ParserStatus.Testing, "Only parsers in testing can be promoted to production.");

        Status = ParserStatus.Production;
        IncrementVersion();
    }

    /// <summary>
    /// Marks this parser as published with its blob location (Production → Published).
    /// </summary>
    public void Publish(string azureBlobUrl)
    {
        Guard.Require(Status == ParserStatus.Production, "Only production parsers can be published.");
        Guard.NotNullOrWhiteSpace(azureBlobUrl);

        Status = ParserStatus.Published;
        AzureBlobUrl = azureBlobUrl;
        PublishedAt = DateTime.UtcNow;
        IncrementVersion();
    }

    /// <summary>
    /// Rolls back this parser to its previous version (Production/Published → RolledBack).
    /// </summary>
    public void Rollback(string reason)
    {
        Guard.Require(Status == ParserStatus.Production || Status == ParserStatus.Published,
            "Only production or published parsers can be rolled back.");
        Guard.NotNullOrWhiteSpace(reason);

        // The current version is marked with a reason so the search below never reactivates it.
        var currentVersion = _versions.FirstOrDefault(v => v.IsActive);
        if (currentVersion != null)
        {
            currentVersion.Deactivate();
            currentVersion.SetRollbackReason(reason);
        }

        // Picks the highest earlier version that is inactive and never rolled back; with versions
        // 1, 2, 3 active at 3, version 2 is chosen.
        var previousVersion = _versions
            .Where(v => !v.IsActive && v.RollbackReason == null && v.VersionNumber < ActiveVersionNumber)
            .OrderByDescending(v => v.VersionNumber)
            .FirstOrDefault();

        if (previousVersion != null)
        {
            previousVersion.Activate();
            ActiveScriptContent = previousVersion.ScriptContent;
            ActiveVersionNumber = previousVersion.VersionNumber;
            Confidence = previousVersion.Confidence;
        }
        else
        {
            // With no earlier candidate the parser is left with no script and version 0; a later
            // UpdateScript would then start again at 1.
            ActiveScriptContent = null;
            ActiveVersionNumber = 0;
            Confidence = 0.0;
        }

        // RolledBack is terminal in the guarded transitions shown: MarkForTesting, Promote,
        // Publish and Rollback all reject it, leaving Deprecate as the only way out.
        Status = ParserStatus.RolledBack;
        IncrementVersion();
    }

    /// <summary>
    /// Records a usage event (statement parsed with this parser).
    /// </summary>
    public void RecordUsage(bool success)
    {
        UsageCount++;
        if (success) SuccessCount++;
        IncrementVersion();
    }

    /// <summary>
    /// Updates parser metadata (bank name). Does not change status or script.
    /// </summary>
    public void UpdateBankName(string bankName)
    {
        Guard.NotNullOrWhiteSpace(bankName);
        if (BankName == bankName) return;

        BankName = bankName;
        IncrementVersion();
    }

    /// <summary>
    /// Updates parser metadata (account type). Does not change status or script.
    /// </summary>
    public void UpdateAccountType(string accountType)
    {
        Guard.NotNullOrWhiteSpace(accountType);
        if (AccountType == accountType) return;

        AccountType = accountType;
        IncrementVersion();
    }

    /// <summary>
    /// Updates notes associated with this parser.
    /// </summary>
    public void SetNotes(string? notes)
    {
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Deprecates this parser (can be used from any status except already deprecated).
    /// </summary>
    public void Deprecate()
    {
        Guard.Require(Status != ParserStatus.Deprecated, "Parser is already deprecated.");

        Status = ParserStatus.Deprecated;
        IncrementVersion();
    }

    /// <summary>
    /// Zero uses yields 0 rather than dividing by zero; 7 successes in 10 uses yields 0.7.
    /// </summary>
    public double SuccessRate => UsageCount > 0 ? (double)SuccessCount / UsageCount : 0;
    public bool IsUsable => Status == ParserStatus.Production || Status == ParserStatus.Published;
    public bool CanPublish => Status == ParserStatus.Production && ActiveScriptContent != null;
    public bool CanPromote => Status == ParserStatus.Testing;
    /// <summary>
    /// Counts all recorded versions, including ones already rolled back, so it can be true when
    /// Rollback would find no earlier version and clear the script.
    /// </summary>
    public bool CanRollback => (Status == ParserStatus.Production || Status == ParserStatus.Published) && _versions.Count > 1;
    /// <summary>
    /// Compared against the stored confidence in the 0.0 to 1.0 range, so 0.95 means 95 percent.
    /// </summary>
    public bool MeetsQualityThreshold => Confidence >= 0.95;
}
