using RenlaRa.Domain.Common;
using System;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Strongly-typed identifier for tax category reference.
/// </summary>
public record TaxCategoryId : GuidStronglyTypedId
{
    /// <summary>
    /// Any Guid is accepted; Empty and From build the same record type, so equality follows the
    /// wrapped value.
    /// </summary>
    public TaxCategoryId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique TaxCategoryId.
    /// </summary>
    public static TaxCategoryId New() => new(Guid.NewGuid());

    /// <summary>
    /// Empty/default TaxCategoryId.
    /// </summary>
    public static TaxCategoryId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a TaxCategoryId from an existing Guid.
    /// </summary>
    public static TaxCategoryId From(Guid value) => new(value);
}
