namespace RenlaRa.Domain.Invoicing;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed ID for Invoice entities.
/// </summary>
public record InvoiceId : GuidStronglyTypedId
{
    public InvoiceId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Each call yields a fresh random Guid; use the constructor to rehydrate an existing id.
    /// </summary>
    public static InvoiceId New() => new(Guid.NewGuid());
    
    public static InvoiceId Empty => new(Guid.Empty);
}
