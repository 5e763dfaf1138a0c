using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting;

/// <summary>
/// Strongly-typed identifier for Budget aggregate.
/// </summary>
public record BudgetId : GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new instance of the BudgetId record.
    /// </summary>
    public BudgetId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique budget identifier.
    /// </summary>
    public static BudgetId New() => new(Guid.NewGuid());

    /// <summary>
    /// Represents an empty/default budget identifier.
    /// </summary>
    public static new BudgetId Empty => new(Guid.Empty);
}

/// <summary>
/// Strongly-typed identifier for BudgetCategory entity.
/// </summary>
public record BudgetCategoryId : GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new instance of the BudgetCategoryId record.
    /// </summary>
    public BudgetCategoryId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique budget category identifier.
    /// </summary>
    public static BudgetCategoryId New() => new(Guid.NewGuid());

    /// <summary>
    /// Represents an empty/default budget category identifier.
    /// </summary>
    public static new BudgetCategoryId Empty => new(Guid.Empty);
}
