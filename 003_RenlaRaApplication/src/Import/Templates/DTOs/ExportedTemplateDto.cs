namespace RenlaRa.Application.Import.Templates.DTOs;

/// <summary>
/// Lightweight, shareable representation of a template as JSON.
/// Strips all user-specific identity fields (Id, ParentTemplateId, CreatedAt
/// is kept as metadata only, UserId, IsPublished, ApprovalCount).
/// Suitable for community sharing — paste it anywhere, import it anywhere.
/// </summary>
public record ExportedTemplateDto
{
    /// <summary>Schema version of this export format. Used for forward compatibility.</summary>
    public int    FormatVersion             { get; init; } = 1;

    /// <summary>
    /// Bank identity and version travel with the export so an importer can match it to the right
    /// statements.
    /// </summary>
    public string BankName                   { get; init; } = string.Empty;
    public string BankFingerprint            { get; init; } = string.Empty;
    public string TemplateVersion            { get; init; } = string.Empty;

    /// <summary>
    /// Serialized ColumnMappingDto or BoundingBoxMappingDto (as a raw JSON string).
    /// Nested as a string to avoid head/column schema conflicts on deserialization.
    /// </summary>
    public string FieldMappingsJson          { get; init; } = string.Empty;

    /// <summary>
    /// Serialized TransactionTableConfig (as a raw JSON string).
    /// </summary>
    public string TransactionTableConfigJson { get; init; } = string.Empty;

    /// <summary>
    /// Notes are exported unchanged, so any text in them is shared along with the template.
    /// </summary>
    public string? Notes                     { get; init; }
    /// <summary>
    /// Kept only as metadata about the source template and carries no identity.
    /// </summary>
    public DateTime CreatedAt                { get; init; }

    /// <summary>
    /// Built from the read DTO, so Id, ParentTemplateId, status, usage figures, IsPublished and
    /// ApprovalCount are all dropped from the export.
    /// </summary>
    public static ExportedTemplateDto FromTemplateDto(BankStatementTemplateDto template) => new()
    {
        FormatVersion             = 1,
        BankName                  = template.BankName,
        BankFingerprint           = template.BankFingerprint,
        TemplateVersion           = template.TemplateVersion,
        FieldMappingsJson         = template.FieldMappingsJson,
        TransactionTableConfigJson= template.TransactionTableConfigJson,
        Notes                     = template.Notes,
        CreatedAt                 = template.CreatedAt
    };
}
