/*
 * Carries one payee's id, display and normalized names, usage and transaction counts, and optional
 * default category id and name as an init-only record.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.DTOs;

public record PayeeDuplicateItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = null!;
    public string NormalizedName { get; init; } = null!;
    public int UsageCount { get; init; }
    public int TransactionCount { get; init; }
    public string? DefaultCategoryName { get; init; }
    public Guid? DefaultCategoryId { get; init; }
}
