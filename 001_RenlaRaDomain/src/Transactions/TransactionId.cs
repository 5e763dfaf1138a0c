using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed identifier for a Transaction entity.
/// </summary>
public record TransactionId : GuidStronglyTypedId
{
    public TransactionId(Guid value) : base(value) { }

    /// <summary>
    /// Each call yields a fresh random Guid, so two New() ids never compare equal in practice.
    /// </summary>
    public static TransactionId New() => new(Guid.NewGuid());

    /// <summary>
    /// Hides the base Empty so callers get a TransactionId rather than the base type; each call
    /// builds a new instance, and record equality makes any two of them compare equal.
    /// </summary>
    public new static TransactionId Empty => new(Guid.Empty);
    public static TransactionId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for a Category entity.
/// </summary>
public record CategoryId : GuidStronglyTypedId
{
    public CategoryId(Guid value) : base(value) { }

    public static CategoryId New() => new(Guid.NewGuid());

    /// <summary>
    /// Shadows the base Empty with the typed record; being a record, equality is by value, so any
    /// Empty matches any other Empty of this type.
    /// </summary>
    public new static CategoryId Empty => new(Guid.Empty);
    public static CategoryId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for a Tag entity.
/// </summary>
public record TagId : GuidStronglyTypedId
{
    public TagId(Guid value) : base(value) { }

    public static TagId New() => new(Guid.NewGuid());

    /// <summary>
    /// Returns a new TagId wrapping Guid.Empty on every access, typed as TagId rather than the base
    /// id.
    /// </summary>
    public new static TagId Empty => new(Guid.Empty);
    public static TagId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for a Payee entity.
/// </summary>
public record PayeeId : GuidStronglyTypedId
{
    public PayeeId(Guid value) : base(value) { }

    public static PayeeId New() => new(Guid.NewGuid());

    public new static PayeeId Empty => new(Guid.Empty);
    public static PayeeId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed identifier for a RecurringTransaction entity.
/// </summary>
public record RecurringTransactionId : GuidStronglyTypedId
{
    public RecurringTransactionId(Guid value) : base(value) { }

    public static RecurringTransactionId New() => new(Guid.NewGuid());

    public new static RecurringTransactionId Empty => new(Guid.Empty);
    public static RecurringTransactionId From(Guid value) => new(value);
}
