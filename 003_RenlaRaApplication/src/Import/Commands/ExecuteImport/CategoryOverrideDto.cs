namespace RenlaRa.Application.Import.Commands.ExecuteImport;

/// <summary>
/// Carries per-row import corrections: chosen or new category with optional parent, plus optional
/// date, amount, payee and description edits.
/// </summary>
public record CategoryOverrideDto(
    Guid? CategoryId,
    string CategoryName,
    bool IsNewCategory = false,
    string? ParentCategoryName = null,
    DateOnly? CorrectedDate = null,
    decimal? CorrectedAmount = null,
    string? FriendlyName = null,
    string? RawPayee = null,
    string? EditedDescription = null);
