/*
 * Models a reusable bank statement parsing template that moves through a one-way lifecycle: Draft
 * on creation, then Testing, Approved and Published, with Deprecated reachable from any other
 * status. Field mappings and table configuration are held as JSON strings and are never parsed
 * here. Usage counters feed SuccessRate and MeetsQualityThreshold. Each public mutator calls
 * IncrementVersion from the base aggregate, except UpdateBankName when the name is unchanged.
 * TemplateVersion is a separate label supplied by the caller.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import;

/// <summary>
/// Strongly typed id wrapping a Guid; New draws a random Guid, while Empty and From pass the given
/// value straight to the constructor.
/// </summary>
public record BankStatementTemplateId : GuidStronglyTypedId
{
    public BankStatementTemplateId(Guid value) : base(value) { }
    public static BankStatementTemplateId New() => new(Guid.NewGuid());
    public static BankStatementTemplateId Empty => new(Guid.Empty);
    public static BankStatementTemplateId From(Guid value) => new(value);
}

public class BankStatementTemplate : AggregateRoot<BankStatementTemplateId>
{
    public string BankName { get; private set; } = null!;
    public string BankFingerprint { get; private set; } = null!;
    public string TemplateVersion { get; private set; } = null!;
    public TemplateStatus Status { get; private set; }
    public string? FieldMappingsJson { get; private set; }
    public string? TransactionTableConfigJson { get; private set; }
    public string? CreatedByUserId { get; private set; }
    public int ApprovalCount { get; private set; }
    public int UsageCount { get; private set; }
    public int SuccessfulUsageCount { get; private set; }

    /// <summary>
    /// Fraction of recorded uses that succeeded, between 0 and 1; for example 4 successes over 5
    /// uses gives 0.8, and it returns 0 before any use so the division never sees a zero divisor.
    /// </summary>
    public decimal SuccessRate =>
        UsageCount > 0 ? (decimal)SuccessfulUsageCount / UsageCount : 0m;

    public bool IsPublished { get; private set; }
    public BankStatementTemplateId? ParentTemplateId { get; private set; }
    public string? Notes { get; private set; }

    private BankStatementTemplate() { }

    public BankStatementTemplate(
        BankStatementTemplateId id,
        string bankName,
        string bankFingerprint,
        string version,
        string? createdByUserId = null) : base(id)
    {
        Guard.NotNullOrWhiteSpace(bankName, nameof(bankName));
        Guard.NotNullOrWhiteSpace(bankFingerprint, nameof(bankFingerprint));
        Guard.NotNullOrWhiteSpace(version, nameof(version));

        BankName = bankName;
        BankFingerprint = bankFingerprint;
        TemplateVersion = version;
        Status = TemplateStatus.Draft;
        CreatedByUserId = createdByUserId;
    }

    public static BankStatementTemplate Create(
        string bankName,
        string bankFingerprint,
        string version = "1.0.0",
        string? createdByUserId = null) =>
        new(BankStatementTemplateId.New(), bankName, bankFingerprint, version, createdByUserId);

    /// <summary>
    /// Builds a new Draft for another fingerprint of the same bank. It copies the bank name,
    /// creator and both JSON configs and links back through ParentTemplateId, while usage counts,
    /// approval count, notes and status start fresh. Guard.NotNull runs first because the parent's
    /// fields are read next.
    /// </summary>
    public static BankStatementTemplate CreateVariant(
        BankStatementTemplate parent,
        string bankFingerprint,
        string newVersion)
    {
        Guard.NotNull(parent, nameof(parent));

        // The object initializer runs after the constructor's guards, so the copied settings land
        // on an already validated Draft.
        var variant = new BankStatementTemplate(
            BankStatementTemplateId.New(),
            parent.BankName,
            bankFingerprint,
            newVersion,
            parent.CreatedByUserId)
        {
            ParentTemplateId = parent.Id,
            FieldMappingsJson = parent.FieldMappingsJson,
            TransactionTableConfigJson = parent.TransactionTableConfigJson
        };

        return variant;
    }

    /// <summary>
    /// The string is stored exactly as given, with no validation of its JSON.
    /// </summary>
    public void SetFieldMappings(string fieldMappingsJson)
    {
        FieldMappingsJson = fieldMappingsJson;
        IncrementVersion();
    }

    public void SetTransactionTableConfig(string configJson)
    {
        TransactionTableConfigJson = configJson;
        IncrementVersion();
    }

    public void IncrementApproval()
    {
        ApprovalCount++;
        IncrementVersion();
    }

    /// <summary>
    /// Each call counts one use and, when success is true, one success, so SuccessfulUsageCount
    /// never exceeds UsageCount.
    /// </summary>
    public void RecordUsage(bool success)
    {
        UsageCount++;
        if (success)
            SuccessfulUsageCount++;
        IncrementVersion();
    }

    /// <summary>
    /// The lifecycle steps must run in the order MarkForTesting, Approve, Publish, and each
    /// Guard.Require rejects a call from any other status; for example, Approve on a Draft fails.
    /// </summary>
    public void MarkForTesting()
    {
        Guard.Require(Status == TemplateStatus.Draft, "Only draft templates can be marked for testing.");
        Status = TemplateStatus.Testing;
        IncrementVersion();
    }

    public void Approve()
    {
        Guard.Require(Status == TemplateStatus.Testing, "Only templates in testing can be approved.");
        Status = TemplateStatus.Approved;
        IncrementVersion();
    }

    public void Publish()
    {
        Guard.Require(Status == TemplateStatus.Approved, "Only approved templates can be published.");
        Status = TemplateStatus.Published;
        IsPublished = true;
        IncrementVersion();
    }

    /// <summary>
    /// Allowed from Draft, Testing, Approved or Published, and only a second deprecation is
    /// rejected; IsPublished is left as it was.
    /// </summary>
    public void Deprecate()
    {
        Guard.Require(Status != TemplateStatus.Deprecated, "Template is already deprecated.");
        Status = TemplateStatus.Deprecated;
        IncrementVersion();
    }

    public void UpdateTemplateVersion(string newVersion)
    {
        Guard.NotNullOrWhiteSpace(newVersion, nameof(newVersion));
        TemplateVersion = newVersion;
        IncrementVersion();
    }

    public void SetNotes(string? notes)
    {
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Returns early when the name is already identical under ordinal, case-sensitive comparison,
    /// so a no-op rename skips IncrementVersion.
    /// </summary>
    public void UpdateBankName(string bankName)
    {
        Guard.NotNullOrWhiteSpace(bankName, nameof(bankName));
        if (BankName == bankName)
            return;
        BankName = bankName;
        IncrementVersion();
    }

    /// <summary>
    /// Approved and Published templates count as usable; Draft, Testing and Deprecated do not.
    /// </summary>
    public bool IsUsable => Status is TemplateStatus.Approved or TemplateStatus.Published;

    public bool CanBeShared => Status == TemplateStatus.Approved && !IsPublished;

    public bool IsVariant => ParentTemplateId is not null;

    /// <summary>
    /// Needs at least 5 uses and a rate of at least 0.8: 4 of 5 passes, 4 of 4 fails on the count,
    /// and 7 of 9 (about 0.78) fails on the rate.
    /// </summary>
    public bool MeetsQualityThreshold => UsageCount >= 5 && SuccessRate >= 0.8m;
}
