using System;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// UsageType defaults to Either (personal and business); ParentName null marks a top-level category.
/// </summary>
public record CategorySeedInfo(
    string Name,
    string? ParentName,
    CategoryType Type,
    CategoryUsageType UsageType = CategoryUsageType.Either
);
