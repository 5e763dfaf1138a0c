/*
 * Immutable record of one linked bank account, whose init-only properties are set only when the
 * object is created.
 */
namespace RenlaRa.Application.Banking.DTOs;

public record LinkedBankAccountDto
{
    public Guid Id { get; init; }
    public Guid ConnectionId { get; init; }
    /// <summary>
    /// Defaults to null despite the non-nullable type if left unset when the object is created.
    /// </summary>
    public string ExternalAccountId { get; init; } = null!;
    public string Name { get; init; } = null!;
    public string? Mask { get; init; }
    public string? AccountType { get; init; }
    public string? Subtype { get; init; }
    public Guid? InternalAccountId { get; init; }
    public bool IsEnabled { get; init; }
    public DateTime? LastSyncDate { get; init; }
    public decimal? CurrentBalance { get; init; }
}
