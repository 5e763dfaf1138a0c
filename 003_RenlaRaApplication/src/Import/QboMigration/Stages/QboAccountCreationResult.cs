using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Stages;

public record QboAccountCreationResult
{
    /// <summary>
    /// maps a QBO account name to the RenlaRa account Guid
    /// </summary>
    public Dictionary<string, Guid> AccountIdMap { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<CreatedAccountDto> AccountsCreated { get; init; } = Array.Empty<CreatedAccountDto>();
}
