/*
 * Flattens a BankStatementTemplate domain entity into an immutable read model, unwrapping its
 * strongly typed ids into plain Guids and exposing status-driven workflow permissions as computed
 * flags. FromEntity is the single mapping path, which both template query handlers call per
 * entity.
 */
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.DTOs;

// ── Read DTO ──────────────────────────────────────────────────────────────────

public record BankStatementTemplateDto
{
    /// <summary>
    /// Holds the raw Guid taken from the entity id wrapper, not the wrapper itself.
    /// </summary>
    public Guid   Id                         { get; init; }
    public string BankName                   { get; init; } = string.Empty;
    public string BankFingerprint            { get; init; } = string.Empty;
    public string TemplateVersion            { get; init; } = string.Empty;
    public TemplateStatus Status             { get; init; }
    /// <summary>
    /// Both configs travel as raw JSON strings, copied unparsed from the entity.
    /// </summary>
    public string FieldMappingsJson          { get; init; } = string.Empty;
    public string TransactionTableConfigJson { get; init; } = string.Empty;
    public int    UsageCount                 { get; init; }
    public int    SuccessfulUsageCount       { get; init; }
    /// <summary>
    /// Copied from the entity as is, not recomputed from the two usage counts.
    /// </summary>
    public decimal SuccessRate               { get; init; }
    public bool   IsPublished                { get; init; }
    public int    ApprovalCount              { get; init; }
    public string? Notes                     { get; init; }
    public DateTime CreatedAt                { get; init; }
    public DateTime ModifiedAt               { get; init; }
    /// <summary>
    /// Null when the entity has no parent; the null-conditional in FromEntity keeps it null instead
    /// of throwing.
    /// </summary>
    public Guid?  ParentTemplateId           { get; init; }

    // Convenience flags for frontend
    public bool CanMarkForTesting => Status.CanMarkForTesting();
    /// <summary>
    /// Each flag is evaluated from Status on every read, so none can disagree with Status.
    /// </summary>
    public bool CanApprove        => Status.CanApprove();
    public bool CanPublish        => Status.CanPublish();
    public bool CanDeprecate      => Status.CanDeprecate();

    /// <summary>
    /// Every stored property is assigned here, so a new field must be added to this initializer or
    /// it keeps its default.
    /// </summary>
    public static BankStatementTemplateDto FromEntity(BankStatementTemplate entity) => new()
    {
        Id                         = entity.Id.Value,
        BankName                   = entity.BankName,
        BankFingerprint            = entity.BankFingerprint,
        TemplateVersion            = entity.TemplateVersion,
        Status                     = entity.Status,
        FieldMappingsJson          = entity.FieldMappingsJson,
        TransactionTableConfigJson = entity.TransactionTableConfigJson,
        UsageCount                 = entity.UsageCount,
        SuccessfulUsageCount       = entity.SuccessfulUsageCount,
        SuccessRate                = entity.SuccessRate,
        IsPublished                = entity.IsPublished,
        ApprovalCount              = entity.ApprovalCount,
        Notes                      = entity.Notes,
        CreatedAt                  = entity.CreatedAt,
        ModifiedAt                 = entity.ModifiedAt,
        ParentTemplateId           = entity.ParentTemplateId?.Value
    };
}
