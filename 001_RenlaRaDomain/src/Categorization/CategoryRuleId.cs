using RenlaRa.Domain.Common;
using System;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Strongly-typed identifier for CategoryRule.
/// </summary>
public record CategoryRuleId : GuidStronglyTypedId
{
    /// <summary>
    /// Any Guid is accepted, including Guid.Empty.
    /// </summary>
    public CategoryRuleId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique CategoryRuleId.
    /// </summary>
    public static CategoryRuleId New() => new(Guid.NewGuid());

    /// <summary>
    /// Empty/default CategoryRuleId.
    /// </summary>
    public static CategoryRuleId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a CategoryRuleId from an existing Guid.
    /// </summary>
    public static CategoryRuleId From(Guid value) => new(value);
}
