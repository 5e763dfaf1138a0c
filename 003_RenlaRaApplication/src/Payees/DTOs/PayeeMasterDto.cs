/*
 * Defines two payee read models. PayeeMasterDto holds the full set of fields and timestamps.
 * PayeeSuggestionDto is a slimmer subset of id, name, defaults and usage count.
 */
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Payees.DTOs;

public record PayeeMasterDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = null!;
    public string NormalizedName { get; init; } = null!;
    public Guid? DefaultCategoryId { get; init; }
    public string? DefaultCategoryName { get; init; }
    public string? DefaultCategoryFullPath { get; init; }
    /// <summary>
    /// The business type is carried as a string here, unlike the BusinessType enum in
    /// UpdatePayeeMasterRequest.
    /// </summary>
    public string? DefaultBusinessType { get; init; }
    public bool IsHidden { get; init; }
    public int UsageCount { get; init; }
    public DateTime? LastUsedAt { get; init; }
    public DateTime CreatedAt { get; init; }
}

public record PayeeSuggestionDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = null!;
    public Guid? DefaultCategoryId { get; init; }
    public string? DefaultCategoryName { get; init; }
    public string? DefaultBusinessType { get; init; }
    public int UsageCount { get; init; }
}
